// Stand-in for the native mesh engine UnityADP: mesh handles, geometry operations and the ADP_Mesh* exports.
#include "adp.h"
#include <algorithm>
#include <array>
#include <cmath>
#include <cstring>
#include <map>
#include <mutex>
#include <unordered_map>
#include <unordered_set>

// ---- handles: one document mesh per handle, counted once per returned value (Release runs on the GC thread)
struct Entry { MeshPtr mesh; int refs; };
static std::mutex gLock;
static std::map<uint32_t, Entry> gMeshes;
static uint32_t gNext = 1;

uint32_t addMesh(MeshPtr m)
{
	std::lock_guard<std::mutex> l(gLock);
	uint32_t h = gNext++;
	if (gNext == 0) gNext = 1;
	gMeshes[h] = Entry{m, 1};
	return h;
}

MeshPtr getMesh(uint32_t h)
{
	std::lock_guard<std::mutex> l(gLock);
	auto it = gMeshes.find(h);
	return it == gMeshes.end() ? MeshPtr() : it->second.mesh;
}

uint32_t addRef(uint32_t h)
{
	std::lock_guard<std::mutex> l(gLock);
	auto it = gMeshes.find(h);
	if (it == gMeshes.end()) return 0;
	it->second.refs++;
	return h;
}

// ---- operations
uint32_t addVertex(Mesh& m, uint32_t a, uint32_t b, float t)
{
	for (int k = 0; k < 3; k++) m.pos.push_back(m.pos[3 * a + k] + (m.pos[3 * b + k] - m.pos[3 * a + k]) * t);
	if (!m.col.empty()) for (int k = 0; k < 3; k++) m.col.push_back(m.col[3 * a + k] + (m.col[3 * b + k] - m.col[3 * a + k]) * t);
	if (!m.uv.empty()) for (int k = 0; k < 2; k++) m.uv.push_back(m.uv[2 * a + k] + (m.uv[2 * b + k] - m.uv[2 * a + k]) * t);
	return (uint32_t)m.nv() - 1;
}

uint32_t addAverage(Mesh& o, const Mesh& m, const std::vector<uint32_t>& vs)
{
	double p[3] = {0, 0, 0}, c[3] = {0, 0, 0}, u[2] = {0, 0};
	for (uint32_t v : vs) {
		for (int k = 0; k < 3; k++) p[k] += m.pos[3 * v + k];
		if (!m.col.empty()) for (int k = 0; k < 3; k++) c[k] += m.col[3 * v + k];
		if (!m.uv.empty()) for (int k = 0; k < 2; k++) u[k] += m.uv[2 * v + k];
	}
	double n = vs.empty() ? 1 : (double)vs.size();
	bool hc = !m.col.empty(), hu = !m.uv.empty();
	for (int k = 0; k < 3; k++) o.pos.push_back((float)(p[k] / n));
	if (hc) for (int k = 0; k < 3; k++) o.col.push_back((float)(c[k] / n));
	if (hu) for (int k = 0; k < 2; k++) o.uv.push_back((float)(u[k] / n));
	return (uint32_t)o.nv() - 1;
}

void pack(Mesh& m)
{
	std::vector<uint32_t> map(m.nv(), UINT32_MAX);
	Mesh o;
	o.tex = m.tex;
	o.ttex = m.ttex;
	for (uint32_t v : m.tri) {
		if (map[v] == UINT32_MAX) {
			map[v] = (uint32_t)o.nv();
			o.pos.insert(o.pos.end(), &m.pos[3 * v], &m.pos[3 * v] + 3);
			if (!m.col.empty()) o.col.insert(o.col.end(), &m.col[3 * v], &m.col[3 * v] + 3);
			if (!m.uv.empty()) o.uv.insert(o.uv.end(), &m.uv[2 * v], &m.uv[2 * v] + 2);
		}
		o.tri.push_back(map[v]);
	}
	m = std::move(o);
}

void keepTriangles(Mesh& m, const std::function<bool(size_t)>& keep)
{
	std::vector<uint32_t> tri;
	std::vector<int> tt;
	for (size_t t = 0; t < m.nt(); t++) {
		if (!keep(t)) continue;
		tri.insert(tri.end(), &m.tri[3 * t], &m.tri[3 * t] + 3);
		tt.push_back(m.ttex[t]);
	}
	m.tri.swap(tri);
	m.ttex.swap(tt);
	pack(m);
}

void boundingBox(const Mesh& m, float* b)
{
	for (int k = 0; k < 6; k++) b[k] = 0;
	for (size_t v = 0; v < m.nv(); v++)
		for (int k = 0; k < 3; k++) {
			float x = m.pos[3 * v + k];
			if (v == 0 || x < b[k]) b[k] = x;
			if (v == 0 || x > b[k + 3]) b[k + 3] = x;
		}
}

struct Key3Hash {
	size_t operator()(const std::array<uint32_t, 3>& k) const { return (k[0] * 73856093u) ^ (k[1] * 19349663u) ^ (k[2] * 83492791u); }
};

std::vector<uint32_t> weld(const Mesh& m)
{
	std::unordered_map<std::array<uint32_t, 3>, uint32_t, Key3Hash> first;
	std::vector<uint32_t> w(m.nv());
	for (size_t v = 0; v < m.nv(); v++) {
		std::array<uint32_t, 3> k;
		for (int i = 0; i < 3; i++) {
			float x = m.pos[3 * v + i] + 0.0f;	// -0 == +0
			std::memcpy(&k[i], &x, 4);
		}
		w[v] = first.emplace(k, (uint32_t)v).first->second;
	}
	return w;
}

// Vertex clustering on a grid of res cells along the longest side; textured vertices also
// cluster by texture coordinate so that seams stay apart. Cluster = average of its vertices.
static Mesh cluster(const Mesh& m, int res)
{
	struct H { size_t operator()(const std::array<int, 5>& k) const { size_t h = 0; for (int x : k) h = h * 1000003u + (uint32_t)x; return h; } };
	float b[6];
	boundingBox(m, b);
	float ext = std::max(b[3] - b[0], std::max(b[4] - b[1], b[5] - b[2]));
	float cell = ext > 0 ? ext / res : 1;
	std::unordered_map<std::array<int, 5>, uint32_t, H> cells;
	std::vector<uint32_t> map(m.nv());
	std::vector<std::vector<uint32_t>> members;
	for (size_t v = 0; v < m.nv(); v++) {
		std::array<int, 5> k = {0, 0, 0, 0, 0};
		for (int i = 0; i < 3; i++) k[i] = (int)std::floor((m.pos[3 * v + i] - b[i]) / cell);
		if (!m.uv.empty()) for (int i = 0; i < 2; i++) k[3 + i] = (int)std::floor(m.uv[2 * v + i] * res);
		auto r = cells.emplace(k, (uint32_t)members.size());
		if (r.second) members.emplace_back();
		members[r.first->second].push_back((uint32_t)v);
		map[v] = r.first->second;
	}
	Mesh o;
	o.tex = m.tex;
	for (auto& g : members) addAverage(o, m, g);
	std::unordered_set<std::array<uint32_t, 3>, Key3Hash> seen;
	for (size_t t = 0; t < m.nt(); t++) {
		std::array<uint32_t, 3> c = {map[m.tri[3 * t]], map[m.tri[3 * t + 1]], map[m.tri[3 * t + 2]]};
		if (c[0] == c[1] || c[1] == c[2] || c[0] == c[2]) continue;
		std::array<uint32_t, 3> s = c;
		std::sort(s.begin(), s.end());
		if (!seen.insert(s).second) continue;
		o.tri.insert(o.tri.end(), c.begin(), c.end());
		o.ttex.push_back(m.ttex[t]);
	}
	return o;
}

// Reduces the mesh until it has at most maxTris triangles and maxVerts vertices (0 = no limit):
// the finest clustering grid that meets both.
void decimate(Mesh& m, size_t maxTris, size_t maxVerts)
{
	auto fits = [&](const Mesh& x) { return (!maxTris || x.nt() <= maxTris) && (!maxVerts || x.nv() <= maxVerts); };
	if (fits(m)) return;
	int lo = 1, hi = 1 << 16;
	Mesh best = cluster(m, lo);
	while (lo < hi) {
		int mid = (lo + hi + 1) / 2;
		Mesh c = cluster(m, mid);
		if (fits(c)) { lo = mid; best = std::move(c); }
		else hi = mid - 1;
	}
	m = std::move(best);
	pack(m);
}

static void rotate(Mesh& m, const float r[9])
{
	for (size_t v = 0; v < m.nv(); v++) {
		float* p = &m.pos[3 * v];
		float x = p[0], y = p[1], z = p[2];
		for (int i = 0; i < 3; i++) p[i] = r[3 * i] * x + r[3 * i + 1] * y + r[3 * i + 2] * z;
	}
}

// ---- exports
#define WITH_MESH(h, fallback) MeshPtr mp = getMesh(h); if (!mp) return fallback; Mesh& m = *mp;

EXPORT uint32_t ADP_Mesh_GetNumVertices(uint32_t h) { WITH_MESH(h, 0) return (uint32_t)m.nv(); }
EXPORT uint32_t ADP_Mesh_GetNumTriangles(uint32_t h) { WITH_MESH(h, 0) return (uint32_t)m.nt(); }
EXPORT uint32_t ADP_Mesh_HasVertexColors(uint32_t h) { WITH_MESH(h, 0) return !m.col.empty(); }
EXPORT uint32_t ADP_Mesh_HasTexture(uint32_t h) { WITH_MESH(h, 0) return !m.tex.empty(); }
EXPORT uint32_t ADP_Mesh_GetNumTextures(uint32_t h) { WITH_MESH(h, 0) return (uint32_t)m.tex.size(); }

// dims[0] = width, dims[1] = height
EXPORT void ADP_Mesh_GetTextureDimensions(uint32_t h, int32_t t, int32_t* dims)
{
	WITH_MESH(h, ) if (t < 0 || t >= (int)m.tex.size() || !dims) return;
	dims[0] = m.tex[t]->w;
	dims[1] = m.tex[t]->h;
}

// RGBA floats 0..1, rows bottom first (the order of Texture2D.SetPixels, matching OBJ texture coordinates)
EXPORT void ADP_Mesh_GetTextureData(uint32_t h, int32_t t, float* texels)
{
	WITH_MESH(h, ) if (t < 0 || t >= (int)m.tex.size() || !texels) return;
	const Texture& x = *m.tex[t];
	for (int y = 0; y < x.h; y++)
		for (int i = 0; i < x.w * 4; i++) texels[(size_t)y * x.w * 4 + i] = x.rgba[(size_t)(x.h - 1 - y) * x.w * 4 + i] / 255.0f;
}

// per vertex 3 floats and colours as 4 floats (RGBA 0..1, only when HasVertexColors); 3 uint32 per triangle
EXPORT void ADP_Mesh_GetGeometry(uint32_t h, float* vertices, uint32_t* triangles, float* colors)
{
	WITH_MESH(h, )
	if (vertices) std::copy(m.pos.begin(), m.pos.end(), vertices);
	if (triangles) std::copy(m.tri.begin(), m.tri.end(), triangles);
	if (colors && !m.col.empty())
		for (size_t v = 0; v < m.nv(); v++) for (int k = 0; k < 4; k++) colors[4 * v + k] = k < 3 ? m.col[3 * v + k] : 1;
}

// The triangles of texture t with their own vertices (at most GetNumVertices/GetNumTriangles).
EXPORT void ADP_Mesh_GetGeometryWithTexCoords(uint32_t h, int32_t t, float* vertices, float* uvs, uint32_t* triangles, uint32_t* numVertices, uint32_t* numTriangles)
{
	uint32_t nv = 0, nt = 0;
	MeshPtr mp = getMesh(h);
	if (mp) {
		Mesh& m = *mp;
		std::vector<uint32_t> map(m.nv(), UINT32_MAX);
		for (size_t i = 0; i < m.nt(); i++) {
			if (m.ttex[i] != t) continue;
			for (int k = 0; k < 3; k++) {
				uint32_t v = m.tri[3 * i + k];
				if (map[v] == UINT32_MAX) {
					map[v] = nv;
					if (vertices) std::copy(&m.pos[3 * v], &m.pos[3 * v] + 3, vertices + 3 * nv);
					if (uvs) for (int j = 0; j < 2; j++) uvs[2 * nv + j] = m.uv.empty() ? 0 : m.uv[2 * v + j];
					nv++;
				}
				if (triangles) triangles[3 * nt + k] = map[v];
			}
			nt++;
		}
	}
	if (numVertices) *numVertices = nv;
	if (numTriangles) *numTriangles = nt;
}

EXPORT void ADP_Mesh_GetBoundingBox(uint32_t h, float* b)
{
	WITH_MESH(h, ) if (b) boundingBox(m, b);
}

EXPORT void ADP_Mesh_Release(uint32_t h)
{
	std::lock_guard<std::mutex> l(gLock);
	auto it = gMeshes.find(h);
	if (it != gMeshes.end() && --it->second.refs <= 0) gMeshes.erase(it);
}

EXPORT uint32_t ADP_MeshDuplicate(uint32_t h) { WITH_MESH(h, 0) return addMesh(std::make_shared<Mesh>(m)); }

EXPORT void ADP_MeshSave(uint32_t h, const char16_t* path, int32_t units)
{
	WITH_MESH(h, ) saveMesh(m, toUtf8(path), unitScale(units));
}

EXPORT uint32_t ADP_MeshLoad(const char16_t* path, int32_t vertexLimit, int32_t units)
{
	MeshPtr m = std::make_shared<Mesh>();
	if (!loadObj(toUtf8(path), *m, 1 / unitScale(units))) return 0;
	if (vertexLimit > 0) decimate(*m, 0, (size_t)vertexLimit);
	return addMesh(m);
}

// v' = t + q * (s . v): scale, then rotate by the unit quaternion q = (x, y, z, w), then translate; in place.
EXPORT void ADP_Mesh_Transform(uint32_t h, float* t, float* q, float* s)
{
	WITH_MESH(h, )
	if (s) for (size_t v = 0; v < m.nv(); v++) for (int k = 0; k < 3; k++) m.pos[3 * v + k] *= s[k];
	if (q) {
		float x = q[0], y = q[1], z = q[2], w = q[3];
		float r[9] = {
			1 - 2 * (y * y + z * z), 2 * (x * y - z * w), 2 * (x * z + y * w),
			2 * (x * y + z * w), 1 - 2 * (x * x + z * z), 2 * (y * z - x * w),
			2 * (x * z - y * w), 2 * (y * z + x * w), 1 - 2 * (x * x + y * y)};
		rotate(m, r);
	}
	if (t) for (size_t v = 0; v < m.nv(); v++) for (int k = 0; k < 3; k++) m.pos[3 * v + k] += t[k];
}

// DecimateForPrint works in place; it returns the handle (0 = failed), which the caller does not wrap again.
EXPORT uint32_t ADP_MeshDecimateForPrint(uint32_t h) { WITH_MESH(h, 0) decimate(m, 100000, 0); return h; }

// Stand-in for the native mesh engine UnityADP: edit jobs (crop, erase, fill, trim, solidify, surface),
// colour adjustment and undo. Every edit changes the mesh behind the caller's handle in place.
#include "adp.h"
#include <algorithm>
#include <cmath>
#include <cstring>
#include <unordered_map>

// ---- undo: steps [0, gUndoPos) are done
struct Step { MeshPtr target; Mesh before, after; };
static std::vector<Step> gUndo;
static size_t gUndoPos = 0;

static void pushUndo(const MeshPtr& target, const Mesh& before, const Mesh& after)
{
	gUndo.resize(gUndoPos);
	gUndo.push_back(Step{target, before, after});
	if (gUndo.size() > 20) gUndo.erase(gUndo.begin());
	gUndoPos = gUndo.size();
}

EXPORT uint32_t ADP_UndoCanUndo() { return gUndoPos > 0; }
EXPORT uint32_t ADP_UndoCanRedo() { return gUndoPos < gUndo.size(); }
EXPORT void ADP_UndoUndo() { if (gUndoPos > 0) { Step& s = gUndo[--gUndoPos]; *s.target = s.before; } }
EXPORT void ADP_UndoRedo() { if (gUndoPos < gUndo.size()) { Step& s = gUndo[gUndoPos++]; *s.target = s.after; } }
EXPORT void ADP_UndoPurge() { gUndo.clear(); gUndoPos = 0; }

// ---- jobs: the work runs in Start on a copy; IsCompleted reports it, Finish puts the result
// behind the input handle (one undo step where asked) and returns that handle once more.
struct Job { bool done = false, undo = false; uint32_t h = 0; MeshPtr target; std::shared_ptr<Mesh> result; };

static uint32_t startJob(Job& j, uint32_t h, bool undo, const std::function<void(Mesh&)>& work)
{
	j = Job();
	j.done = true;
	j.undo = undo;
	j.h = h;
	j.target = getMesh(h);
	if (!j.target) return 0;
	j.result = std::make_shared<Mesh>(*j.target);
	work(*j.result);
	return 1;
}

static uint32_t finishJob(Job& j)
{
	if (j.target && j.result) {
		if (j.undo) pushUndo(j.target, *j.target, *j.result);
		*j.target = std::move(*j.result);
	}
	uint32_t h = addRef(j.h);
	j = Job();
	return h;
}

// ---- screen: eye = transform * v (native coordinates), clip = projection * eye, both row-major
// ([4r+c] = m_rc); pixel x from the left, y from the top (rows of the masks and the crop values).
struct View {
	float P[16], X[16];
	int W, H;
	View(const float* p, const float* x, uint32_t w, uint32_t h) : W((int)w), H((int)h) { std::memcpy(P, p, 64); std::memcpy(X, x, 64); }
	bool project(const float* v, float* px) const
	{
		float e[4], c[4];
		for (int r = 0; r < 4; r++) e[r] = X[4 * r] * v[0] + X[4 * r + 1] * v[1] + X[4 * r + 2] * v[2] + X[4 * r + 3];
		for (int r = 0; r < 4; r++) c[r] = P[4 * r] * e[0] + P[4 * r + 1] * e[1] + P[4 * r + 2] * e[2] + P[4 * r + 3] * e[3];
		if (c[3] <= 1e-12f) return false;
		px[0] = (c[0] / c[3] + 1) * 0.5f * W;
		px[1] = (1 - c[1] / c[3]) * 0.5f * H;
		return true;
	}
};

struct Mask {
	std::vector<uint8_t> m;
	int W, H, x0, y0, x1, y1;	// bounds of the painted pixels
	Mask(const uint8_t* d, int w, int h) : m(d, d + (size_t)w * h), W(w), H(h), x0(w), y0(h), x1(-1), y1(-1)
	{
		for (int y = 0; y < h; y++)
			for (int x = 0; x < w; x++)
				if (m[(size_t)y * w + x]) { x0 = std::min(x0, x); x1 = std::max(x1, x); y0 = std::min(y0, y); y1 = std::max(y1, y); }
	}
	bool at(float x, float y) const
	{
		int ix = (int)std::floor(x), iy = (int)std::floor(y);
		return ix >= 0 && iy >= 0 && ix < W && iy < H && m[(size_t)iy * W + ix];
	}
	// any painted pixel centre inside the triangle, or a corner or the centroid on a painted pixel
	bool hits(const float* a, const float* b, const float* c) const
	{
		if (x1 < 0) return false;
		if (at(a[0], a[1]) || at(b[0], b[1]) || at(c[0], c[1]) || at((a[0] + b[0] + c[0]) / 3, (a[1] + b[1] + c[1]) / 3)) return true;
		int bx0 = std::max(x0, (int)std::floor(std::min({a[0], b[0], c[0]}))), bx1 = std::min(x1, (int)std::ceil(std::max({a[0], b[0], c[0]})));
		int by0 = std::max(y0, (int)std::floor(std::min({a[1], b[1], c[1]}))), by1 = std::min(y1, (int)std::ceil(std::max({a[1], b[1], c[1]})));
		float area = (b[0] - a[0]) * (c[1] - a[1]) - (b[1] - a[1]) * (c[0] - a[0]);
		if (bx0 > bx1 || by0 > by1 || area == 0) return false;
		for (int y = by0; y <= by1; y++)
			for (int x = bx0; x <= bx1; x++) {
				if (!m[(size_t)y * W + x]) continue;
				float px = x + 0.5f, py = y + 0.5f;
				float w0 = ((b[0] - px) * (c[1] - py) - (b[1] - py) * (c[0] - px)) / area;
				float w1 = ((c[0] - px) * (a[1] - py) - (c[1] - py) * (a[0] - px)) / area;
				if (w0 >= 0 && w1 >= 0 && w0 + w1 <= 1) return true;
			}
		return false;
	}
};

// triangles (not behind the camera) that touch the painted pixels
static std::vector<bool> trianglesInMask(const Mesh& m, const View& v, const Mask& k)
{
	std::vector<float> px(m.nv() * 2);
	std::vector<bool> ok(m.nv()), hit(m.nt());
	for (size_t i = 0; i < m.nv(); i++) ok[i] = v.project(&m.pos[3 * i], &px[2 * i]);
	for (size_t t = 0; t < m.nt(); t++) {
		const uint32_t* c = &m.tri[3 * t];
		hit[t] = ok[c[0]] && ok[c[1]] && ok[c[2]] && k.hits(&px[2 * c[0]], &px[2 * c[1]], &px[2 * c[2]]);
	}
	return hit;
}

// ---- Crop: keep the triangles whose centroid projects inside the rectangle (pixels, top ≤ bottom).
static Job gCrop;
EXPORT uint32_t ADP_CropMesh_Start(uint32_t h, float* proj, float* xform, uint32_t W, uint32_t H, uint32_t left, uint32_t right, uint32_t top, uint32_t bottom)
{
	View v(proj, xform, W, H);
	return startJob(gCrop, h, true, [&](Mesh& m) {
		keepTriangles(m, [&](size_t t) {
			float c[3] = {0, 0, 0}, p[2];
			for (int k = 0; k < 9; k++) c[k % 3] += m.pos[3 * m.tri[3 * t + k / 3] + k % 3] / 3;
			return v.project(c, p) && p[0] >= left && p[0] <= right && p[1] >= top && p[1] <= bottom;
		});
	});
}
EXPORT uint32_t ADP_CropMesh_IsCompleted() { return gCrop.done; }
EXPORT uint32_t ADP_CropMesh_Finish() { return finishJob(gCrop); }

// ---- holes: boundary edges (used by one triangle, on welded positions) chained into loops; each
// loop the caller wants is closed by a fan around a new centre vertex (a triangle for 3 edges).
void fillHoles(Mesh& m, const std::function<bool(const std::vector<uint32_t>&)>& want)
{
	struct HalfEdge { uint32_t a, b, va, vb; int tex; };
	std::vector<uint32_t> w = weld(m);
	std::unordered_map<uint64_t, int> count;
	for (size_t i = 0; i < m.tri.size(); i++) {
		uint32_t a = w[m.tri[i]], b = w[m.tri[i % 3 == 2 ? i - 2 : i + 1]];
		if (a != b) count[edgeKey(a, b)]++;
	}
	std::vector<HalfEdge> he;
	std::unordered_multimap<uint32_t, size_t> from;
	for (size_t i = 0; i < m.tri.size(); i++) {
		uint32_t va = m.tri[i], vb = m.tri[i % 3 == 2 ? i - 2 : i + 1];
		if (w[va] == w[vb] || count[edgeKey(w[va], w[vb])] != 1) continue;
		from.emplace(w[va], he.size());
		he.push_back(HalfEdge{w[va], w[vb], va, vb, m.ttex[i / 3]});
	}
	std::vector<bool> used(he.size());
	for (size_t s = 0; s < he.size(); s++) {
		if (used[s]) continue;
		std::vector<size_t> loop = {s};
		used[s] = true;
		for (uint32_t cur = he[s].b; cur != he[s].a;) {
			size_t next = SIZE_MAX;
			for (auto r = from.equal_range(cur); r.first != r.second; ++r.first)
				if (!used[r.first->second]) { next = r.first->second; break; }
			if (next == SIZE_MAX) break;
			used[next] = true;
			loop.push_back(next);
			cur = he[next].b;
		}
		std::vector<uint32_t> vs;
		for (size_t e : loop) vs.push_back(he[e].va);
		if (loop.size() < 2 || !want(vs)) continue;
		bool closed = he[loop.back()].b == he[s].a;
		if (closed && loop.size() == 3) {
			uint32_t t[3] = {vs[0], vs[2], vs[1]};
			m.tri.insert(m.tri.end(), t, t + 3);
			m.ttex.push_back(he[s].tex);
			continue;
		}
		uint32_t c = addAverage(m, m, vs);
		for (size_t e : loop) {
			uint32_t t[3] = {he[e].vb, he[e].va, c};
			m.tri.insert(m.tri.end(), t, t + 3);
			m.ttex.push_back(he[s].tex);
		}
	}
}

// ---- Erase and Fill: sessions of strokes
struct Session { MeshPtr target; std::shared_ptr<Mesh> snapshot; };

static void startSession(Session& s, uint32_t h)
{
	s.target = getMesh(h);
	s.snapshot = s.target ? std::make_shared<Mesh>(*s.target) : nullptr;
}
static void completeSession(Session& s)
{
	if (s.target && s.snapshot) pushUndo(s.target, *s.snapshot, *s.target);
	s = Session();
}
static void cancelSession(Session& s)	// no-op without a session (also right after Complete)
{
	if (s.target && s.snapshot) *s.target = *s.snapshot;
	s = Session();
}

static uint32_t testMask(uint32_t h, const float* proj, const float* xform, uint32_t W, uint32_t H, const uint8_t* mask)
{
	MeshPtr m = getMesh(h);
	if (!m || !proj || !xform || !mask) return 0;
	std::vector<bool> hit = trianglesInMask(*m, View(proj, xform, W, H), Mask(mask, (int)W, (int)H));
	return std::find(hit.begin(), hit.end(), true) != hit.end();
}

// Erase removes every triangle under the painted pixels, at any depth (the projection's depth row,
// whose m22 the caller negates for Start only, plays no part).
static Job gErase;
static Session gEraseSession;
EXPORT void ADP_EraseMesh_StartSession(uint32_t h) { startSession(gEraseSession, h); }
EXPORT void ADP_EraseMesh_CompleteSession() { completeSession(gEraseSession); }
EXPORT void ADP_EraseMesh_CancelSession() { cancelSession(gEraseSession); }
EXPORT uint32_t ADP_EraseMesh_Start(uint32_t h, float* proj, float* xform, uint32_t W, uint32_t H, uint8_t* mask)
{
	View v(proj, xform, W, H);
	Mask k(mask, (int)W, (int)H);
	return startJob(gErase, h, false, [&](Mesh& m) {
		std::vector<bool> hit = trianglesInMask(m, v, k);
		keepTriangles(m, [&](size_t t) { return !hit[t]; });
	});
}
EXPORT uint32_t ADP_EraseMesh_IsCompleted() { return gErase.done; }
EXPORT uint32_t ADP_EraseMesh_Finish() { return finishJob(gErase); }
EXPORT uint32_t ADP_EraseMesh_TestMask(uint32_t h, float* proj, float* xform, uint32_t W, uint32_t H, uint8_t* mask) { return testMask(h, proj, xform, W, H, mask); }

// Fill closes the holes with a boundary vertex, or the boundary's centre, on a painted pixel.
static Job gFill;
static Session gFillSession;
EXPORT void ADP_FillMesh_StartSession(uint32_t h) { startSession(gFillSession, h); }
EXPORT void ADP_FillMesh_CompleteSession() { completeSession(gFillSession); }
EXPORT void ADP_FillMesh_CancelSession() { cancelSession(gFillSession); }
EXPORT uint32_t ADP_FillMesh_Start(uint32_t h, float* proj, float* xform, uint32_t W, uint32_t H, uint8_t* mask)
{
	View v(proj, xform, W, H);
	Mask k(mask, (int)W, (int)H);
	return startJob(gFill, h, false, [&](Mesh& m) {
		fillHoles(m, [&](const std::vector<uint32_t>& vs) {
			float c[3] = {0, 0, 0}, p[2];
			for (uint32_t i : vs) {
				if (v.project(&m.pos[3 * i], p) && k.at(p[0], p[1])) return true;
				for (int j = 0; j < 3; j++) c[j] += m.pos[3 * i + j] / vs.size();
			}
			return v.project(c, p) && k.at(p[0], p[1]);
		});
	});
}
EXPORT uint32_t ADP_FillMesh_IsCompleted() { return gFill.done; }
EXPORT uint32_t ADP_FillMesh_Finish() { return finishJob(gFill); }
EXPORT uint32_t ADP_FillMesh_TestMask(uint32_t h, float* proj, float* xform, uint32_t W, uint32_t H, uint8_t* mask) { return testMask(h, proj, xform, W, H, mask); }

// ---- Trim: cut along the plane through start and end that contains the view direction, splitting
// the triangles it crosses. The side kept is the one with the larger surface area: the C# swaps
// start and end whenever the start handle is grabbed, so the line's direction carries no meaning.
static double clipSide(Mesh& m, const std::vector<float>& d, float sign, Mesh* out)
{
	std::unordered_map<uint64_t, uint32_t> cut;
	auto less = [&](uint32_t a, uint32_t b) { return std::lexicographical_compare(&m.pos[3 * a], &m.pos[3 * a] + 3, &m.pos[3 * b], &m.pos[3 * b] + 3) || (std::equal(&m.pos[3 * a], &m.pos[3 * a] + 3, &m.pos[3 * b]) && a < b); };
	double area = 0;
	size_t nt = m.nt();
	for (size_t t = 0; t < nt; t++) {
		uint32_t c[3] = {m.tri[3 * t], m.tri[3 * t + 1], m.tri[3 * t + 2]};
		struct P { uint32_t a, b; float t; } poly[4];
		int n = 0;
		for (int k = 0; k < 3; k++) {
			uint32_t a = c[k], b = c[(k + 1) % 3];
			bool ia = sign * d[a] >= 0, ib = sign * d[b] >= 0;
			if (ia) poly[n++] = P{a, a, 0};
			if (ia != ib) {
				if (less(b, a)) std::swap(a, b);	// same order for both sides of a seam
				poly[n++] = P{a, b, d[a] / (d[a] - d[b])};
			}
		}
		if (n < 3) continue;
		float q[4][3];
		for (int i = 0; i < n; i++)
			for (int k = 0; k < 3; k++) q[i][k] = m.pos[3 * poly[i].a + k] + (m.pos[3 * poly[i].b + k] - m.pos[3 * poly[i].a + k]) * poly[i].t;
		for (int i = 2; i < n; i++) {
			float u[3], v[3];
			for (int k = 0; k < 3; k++) { u[k] = q[i - 1][k] - q[0][k]; v[k] = q[i][k] - q[0][k]; }
			area += 0.5 * std::sqrt(std::pow(u[1] * v[2] - u[2] * v[1], 2) + std::pow(u[2] * v[0] - u[0] * v[2], 2) + std::pow(u[0] * v[1] - u[1] * v[0], 2));
		}
		if (!out) continue;
		uint32_t idx[4];
		for (int i = 0; i < n; i++) {
			if (poly[i].a == poly[i].b) { idx[i] = poly[i].a; continue; }
			auto r = cut.emplace((uint64_t)poly[i].a << 32 | poly[i].b, 0);
			if (r.second) r.first->second = addVertex(m, poly[i].a, poly[i].b, poly[i].t);
			idx[i] = r.first->second;
		}
		for (int i = 2; i < n; i++) {
			uint32_t tri[3] = {idx[0], idx[i - 1], idx[i]};
			out->tri.insert(out->tri.end(), tri, tri + 3);
			out->ttex.push_back(m.ttex[t]);
		}
	}
	return area;
}

static Job gTrim;
EXPORT uint32_t ADP_TrimMesh_Start(uint32_t h, float* start, float* end, float* camDir)
{
	float s[3], n[3], u[3], e[3];
	for (int k = 0; k < 3; k++) { s[k] = start[k]; u[k] = end[k] - start[k]; e[k] = camDir[k]; }
	n[0] = u[1] * e[2] - u[2] * e[1]; n[1] = u[2] * e[0] - u[0] * e[2]; n[2] = u[0] * e[1] - u[1] * e[0];
	float len = std::sqrt(n[0] * n[0] + n[1] * n[1] + n[2] * n[2]);
	return startJob(gTrim, h, true, [&](Mesh& m) {
		if (len < 1e-12f) return;
		std::vector<float> d(m.nv());
		for (size_t v = 0; v < m.nv(); v++) d[v] = ((m.pos[3 * v] - s[0]) * n[0] + (m.pos[3 * v + 1] - s[1]) * n[1] + (m.pos[3 * v + 2] - s[2]) * n[2]) / len;
		float sign = clipSide(m, d, 1, nullptr) >= clipSide(m, d, -1, nullptr) ? 1 : -1;
		Mesh out;
		clipSide(m, d, sign, &out);
		m.tri.swap(out.tri);
		m.ttex.swap(out.ttex);
		pack(m);
	});
}
EXPORT uint32_t ADP_TrimMesh_IsCompleted() { return gTrim.done; }
EXPORT uint32_t ADP_TrimMesh_Finish() { return finishJob(gTrim); }

// ---- Solidify: close every hole.
static Job gSolidify;
EXPORT uint32_t ADP_Solidify_Start(uint32_t h)
{
	return startJob(gSolidify, h, true, [](Mesh& m) { fillHoles(m, [](const std::vector<uint32_t>&) { return true; }); });
}
EXPORT uint32_t ADP_Solidify_IsCompleted() { return gSolidify.done; }
EXPORT uint32_t ADP_Solidify_Finish() { return finishJob(gSolidify); }

// ---- Surface: smooth the surface (Taubin: Laplacian steps of +0.5 and -0.53, which keep the volume;
// welded positions, boundary vertices stay).
static Job gSurface;
EXPORT uint32_t ADP_Surface_Start(uint32_t h)
{
	return startJob(gSurface, h, true, [](Mesh& m) {
		std::vector<uint32_t> w = weld(m);
		std::vector<std::vector<uint32_t>> nb(m.nv());
		std::unordered_map<uint64_t, int> count;
		for (size_t i = 0; i < m.tri.size(); i++) {
			uint32_t a = w[m.tri[i]], b = w[m.tri[i % 3 == 2 ? i - 2 : i + 1]];
			if (a == b) continue;
			nb[a].push_back(b);
			nb[b].push_back(a);
			count[edgeKey(a, b)]++;
		}
		std::vector<bool> fixed(m.nv());
		for (auto& e : count) if (e.second == 1) fixed[e.first >> 32] = fixed[(uint32_t)e.first] = true;
		for (auto& l : nb) { std::sort(l.begin(), l.end()); l.erase(std::unique(l.begin(), l.end()), l.end()); }
		std::vector<float> p = m.pos, q(p.size());
		for (int it = 0; it < 6; it++) {
			float f = it % 2 ? -0.53f : 0.5f;
			q = p;
			for (size_t v = 0; v < m.nv(); v++) {
				if (w[v] != v || fixed[v] || nb[v].empty()) continue;
				for (int k = 0; k < 3; k++) {
					float avg = 0;
					for (uint32_t o : nb[v]) avg += p[3 * o + k];
					q[3 * v + k] = p[3 * v + k] + f * (avg / nb[v].size() - p[3 * v + k]);
				}
			}
			p.swap(q);
		}
		for (size_t v = 0; v < m.nv(); v++) for (int k = 0; k < 3; k++) m.pos[3 * v + k] = p[3 * w[v] + k];
	});
}
EXPORT uint32_t ADP_Surface_IsCompleted() { return gSurface.done; }
EXPORT uint32_t ADP_Surface_Finish() { return finishJob(gSurface); }

// ---- Colour: brightness and contrast (-1..1, 0 = none) computed from the snapshot, in place:
// c' = (c - 0.5) * (1 + contrast) + 0.5 + brightness / 2, on vertex colours and texels.
static MeshPtr gColorTarget;
static std::shared_ptr<Mesh> gColorSnapshot;
static float gBrightness = 0, gContrast = 0;

static float adjust(float c) { return std::min(1.0f, std::max(0.0f, (c - 0.5f) * (1 + gContrast) + 0.5f + gBrightness * 0.5f)); }

static void applyColor()
{
	if (!gColorTarget || !gColorSnapshot) return;
	Mesh& m = *gColorTarget;
	const Mesh& s = *gColorSnapshot;
	if (m.col.size() == s.col.size()) for (size_t i = 0; i < s.col.size(); i++) m.col[i] = adjust(s.col[i]);
	for (size_t i = 0; i < m.tex.size() && i < s.tex.size(); i++) {
		if (gBrightness == 0 && gContrast == 0) { m.tex[i] = s.tex[i]; continue; }
		auto t = std::make_shared<Texture>(*s.tex[i]);
		for (size_t j = 0; j < t->rgba.size(); j++)
			if (j % 4 != 3) t->rgba[j] = (uint8_t)std::lround(adjust(t->rgba[j] / 255.0f) * 255);
		m.tex[i] = t;
	}
}

EXPORT void ADP_Fusion_StartColorAdjustment(uint32_t h)
{
	gColorTarget = getMesh(h);
	gColorSnapshot = gColorTarget ? std::make_shared<Mesh>(*gColorTarget) : nullptr;
	gBrightness = gContrast = 0;
}
EXPORT void ADP_Fusion_SetBrightness(float v) { gBrightness = v; applyColor(); }
EXPORT void ADP_Fusion_SetContrast(float v) { gContrast = v; applyColor(); }
EXPORT void ADP_Fusion_CompleteColorAdjustment()
{
	if (gColorTarget && gColorSnapshot) pushUndo(gColorTarget, *gColorSnapshot, *gColorTarget);
	gColorTarget = nullptr;
	gColorSnapshot = nullptr;
}
EXPORT void ADP_Fusion_CancelColorAdjustment()	// no-op after Complete
{
	if (gColorTarget && gColorSnapshot) *gColorTarget = *gColorSnapshot;
	gColorTarget = nullptr;
	gColorSnapshot = nullptr;
}

// Stand-in for the native mesh engine UnityADP: mesh files (OBJ with MTL and PNG textures; STL, PLY, VRML 2 out).
#include "adp.h"
#include <algorithm>
#include <cmath>
#include <cstdio>
#include <cstring>
#include <fstream>
#include <map>
#include <sstream>
#include <unordered_map>
#ifdef HAVE_ZLIB
#include <zlib.h>
#endif

// Units code of the callers: 1 for every normal save and load (the engine's own unit, metres),
// 4 for the export asked on the command line (--output=, for a modelling program): read as
// millimetres. The file holds the coordinates times this factor.
float unitScale(int units) { return units == 4 ? 1000.0f : 1.0f; }

std::string toUtf8(const char16_t* s)
{
	std::string o;
	for (; s && *s; s++) {
		uint32_t c = *s;
		if (c >= 0xD800 && c < 0xDC00 && s[1] >= 0xDC00 && s[1] < 0xE000) c = 0x10000 + ((c - 0xD800) << 10) + (*++s - 0xDC00);
		if (c == '\\') c = '/';
		if (c < 0x80) o += (char)c;
		else if (c < 0x800) { o += (char)(0xC0 | c >> 6); o += (char)(0x80 | (c & 63)); }
		else if (c < 0x10000) { o += (char)(0xE0 | c >> 12); o += (char)(0x80 | (c >> 6 & 63)); o += (char)(0x80 | (c & 63)); }
		else { o += (char)(0xF0 | c >> 18); o += (char)(0x80 | (c >> 12 & 63)); o += (char)(0x80 | (c >> 6 & 63)); o += (char)(0x80 | (c & 63)); }
	}
	return o;
}

static std::string dirOf(const std::string& p) { size_t i = p.rfind('/'); return i == std::string::npos ? "" : p.substr(0, i + 1); }
static std::string baseOf(const std::string& p) { size_t i = p.rfind('/'); return i == std::string::npos ? p : p.substr(i + 1); }
static std::string stemOf(const std::string& p) { std::string b = baseOf(p); size_t i = b.rfind('.'); return i == std::string::npos ? b : b.substr(0, i); }

// ---- PNG
static uint32_t crc(const uint8_t* p, size_t n, uint32_t c = 0xFFFFFFFFu)
{
	for (size_t i = 0; i < n; i++) {
		c ^= p[i];
		for (int k = 0; k < 8; k++) c = c & 1 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
	}
	return c;
}
static uint32_t be32(const uint8_t* p) { return (uint32_t)p[0] << 24 | p[1] << 16 | p[2] << 8 | p[3]; }

// PNG, 8 or 16 bits, not interlaced, decoded with zlib; anything else (or no zlib) is white at its size.
static TexPtr loadTexture(const std::string& path)
{
	auto t = std::make_shared<Texture>();
	t->name = baseOf(path);
	std::ifstream f(path, std::ios::binary);
	std::vector<uint8_t> d((std::istreambuf_iterator<char>(f)), std::istreambuf_iterator<char>());
	std::vector<uint8_t> idat, pal, trns;
	int depth = 0, type = 0, lace = 0;
	if (d.size() > 8 && !std::memcmp(d.data(), "\x89PNG", 4)) {
		for (size_t i = 8; i + 12 <= d.size();) {
			uint32_t n = be32(&d[i]);
			if (i + 12 + n > d.size()) break;
			const uint8_t* c = &d[i + 8];
			if (!std::memcmp(&d[i + 4], "IHDR", 4)) { t->w = be32(c); t->h = be32(c + 4); depth = c[8]; type = c[9]; lace = c[12]; }
			else if (!std::memcmp(&d[i + 4], "PLTE", 4)) pal.assign(c, c + n);
			else if (!std::memcmp(&d[i + 4], "tRNS", 4)) trns.assign(c, c + n);
			else if (!std::memcmp(&d[i + 4], "IDAT", 4)) idat.insert(idat.end(), c, c + n);
			i += 12 + n;
		}
	}
	if (t->w <= 0 || t->h <= 0 || t->w > 16384 || t->h > 16384) t->w = t->h = 1;
	t->rgba.assign((size_t)t->w * t->h * 4, 255);
#ifdef HAVE_ZLIB
	static const int chans[7] = {1, 0, 3, 1, 2, 0, 4};
	if ((depth == 8 || (depth == 16 && type != 3)) && type <= 6 && chans[type] && !lace) {
		int bpp = chans[type] * depth / 8;
		size_t stride = (size_t)t->w * bpp;
		std::vector<uint8_t> raw(t->h * (stride + 1));
		uLongf n = raw.size();
		if (uncompress(raw.data(), &n, idat.data(), idat.size()) != Z_OK || n != raw.size()) return t;
		std::vector<uint8_t> prev(stride, 0), row(stride);
		for (int y = 0; y < t->h; y++) {
			uint8_t ft = raw[y * (stride + 1)];
			const uint8_t* s = &raw[y * (stride + 1) + 1];
			for (size_t x = 0; x < stride; x++) {
				int a = x >= (size_t)bpp ? row[x - bpp] : 0, b = prev[x], c = x >= (size_t)bpp ? prev[x - bpp] : 0, p = a + b - c;
				int pa = abs(p - a), pb = abs(p - b), pc = abs(p - c);
				int pred = ft == 1 ? a : ft == 2 ? b : ft == 3 ? (a + b) / 2 : ft == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
				row[x] = (uint8_t)(s[x] + pred);
			}
			for (int x = 0; x < t->w; x++) {
				uint8_t* o = &t->rgba[((size_t)y * t->w + x) * 4];
				const uint8_t* px = &row[(size_t)x * bpp];
				int step = depth / 8;	// 16 bits: the high byte
				if (type == 3) {
					size_t i = px[0];
					for (int k = 0; k < 3; k++) o[k] = 3 * i + k < pal.size() ? pal[3 * i + k] : 0;
					o[3] = i < trns.size() ? trns[i] : 255;
				}
				else if (type == 0 || type == 4) { o[0] = o[1] = o[2] = px[0]; if (type == 4) o[3] = px[step]; }
				else { for (int k = 0; k < 3; k++) o[k] = px[k * step]; if (type == 6) o[3] = px[3 * step]; }
			}
			prev = row;
		}
	}
#endif
	return t;
}

static void putChunk(std::ofstream& f, const char* type, const std::vector<uint8_t>& data)
{
	uint8_t n[4] = {(uint8_t)(data.size() >> 24), (uint8_t)(data.size() >> 16), (uint8_t)(data.size() >> 8), (uint8_t)data.size()};
	f.write((const char*)n, 4);
	f.write(type, 4);
	f.write((const char*)data.data(), data.size());
	uint32_t c = ~crc(data.data(), data.size(), crc((const uint8_t*)type, 4));
	uint8_t cb[4] = {(uint8_t)(c >> 24), (uint8_t)(c >> 16), (uint8_t)(c >> 8), (uint8_t)c};
	f.write((const char*)cb, 4);
}

static void savePng(const std::string& path, const Texture& t)
{
	std::vector<uint8_t> raw;
	for (int y = 0; y < t.h; y++) {
		raw.push_back(0);
		raw.insert(raw.end(), &t.rgba[(size_t)y * t.w * 4], &t.rgba[(size_t)y * t.w * 4] + t.w * 4);
	}
	std::vector<uint8_t> z;
#ifdef HAVE_ZLIB
	uLongf n = compressBound(raw.size());
	z.resize(n);
	compress2(z.data(), &n, raw.data(), raw.size(), 6);
	z.resize(n);
#else
	z = {0x78, 0x01};	// stored deflate blocks
	uint32_t a = 1, b = 0;
	for (uint8_t c : raw) { a = (a + c) % 65521; b = (b + a) % 65521; }
	for (size_t i = 0; i == 0 || i < raw.size(); i += 65535) {
		size_t n = std::min<size_t>(65535, raw.size() - i);
		z.push_back(i + n >= raw.size());
		uint8_t hd[4] = {(uint8_t)n, (uint8_t)(n >> 8), (uint8_t)~n, (uint8_t)(~n >> 8)};
		z.insert(z.end(), hd, hd + 4);
		z.insert(z.end(), raw.begin() + i, raw.begin() + i + n);
	}
	uint32_t ad = b << 16 | a;
	for (int k = 3; k >= 0; k--) z.push_back((uint8_t)(ad >> (8 * k)));
#endif
	std::ofstream f(path, std::ios::binary);
	f.write("\x89PNG\r\n\x1a\n", 8);
	std::vector<uint8_t> ih = {(uint8_t)(t.w >> 24), (uint8_t)(t.w >> 16), (uint8_t)(t.w >> 8), (uint8_t)t.w,
		(uint8_t)(t.h >> 24), (uint8_t)(t.h >> 16), (uint8_t)(t.h >> 8), (uint8_t)t.h, 8, 6, 0, 0, 0};
	putChunk(f, "IHDR", ih);
	putChunk(f, "IDAT", z);
	putChunk(f, "IEND", {});
}

// ---- OBJ in
static void loadMtl(const std::string& path, std::map<std::string, int>& mats, Mesh& m)
{
	std::ifstream f(path);
	std::string line, cur;
	while (std::getline(f, line)) {
		if (!line.empty() && line.back() == '\r') line.pop_back();
		std::istringstream s(line);
		std::string k, last, w;
		s >> k;
		while (s >> w) last = w;	// the file name is the last word (options come first)
		if (k == "newmtl") cur = last;
		else if (k == "map_Kd" && !last.empty()) {
			mats[cur] = (int)m.tex.size();
			m.tex.push_back(loadTexture(dirOf(path) + last));
		}
	}
}

// v x y z [r g b], vt u v, f with v, v/vt, v//vn or v/vt/vn (polygons fan-triangulated), mtllib, usemtl.
bool loadObj(const std::string& path, Mesh& m, float scale)
{
	std::ifstream f(path);
	if (!f) return false;
	std::vector<float> V, C, T;
	bool hasCol = false, hasUv = false;
	std::map<std::string, int> mats;
	std::unordered_map<uint64_t, uint32_t> verts;
	int cur = -1;
	std::string line;
	while (std::getline(f, line)) {
		if (!line.empty() && line.back() == '\r') line.pop_back();
		std::istringstream s(line);
		std::string k;
		s >> k;
		if (k == "v") {
			std::vector<float> a;
			float x;
			while (s >> x) a.push_back(x);
			a.resize(std::max<size_t>(a.size(), 3), 0);
			for (int i = 0; i < 3; i++) V.push_back(a[i] * scale);
			for (int i = 0; i < 3; i++) C.push_back(a.size() >= 6 ? a[3 + i] : 1);
			hasCol |= a.size() >= 6;
		}
		else if (k == "vt") {
			float u = 0, v = 0;
			s >> u >> v;
			T.push_back(u);
			T.push_back(v);
		}
		else if (k == "f") {
			std::vector<uint32_t> poly;
			std::string w;
			while (s >> w) {
				long vi = strtol(w.c_str(), nullptr, 10), ti = 0;
				size_t sl = w.find('/');
				if (sl != std::string::npos) ti = strtol(w.c_str() + sl + 1, nullptr, 10);
				if (vi < 0) vi += (long)V.size() / 3 + 1;
				if (ti < 0) ti += (long)T.size() / 2 + 1;
				if (vi < 1 || vi > (long)V.size() / 3) return false;
				if (ti < 1 || ti > (long)T.size() / 2) ti = 0;
				auto r = verts.emplace((uint64_t)vi << 32 | ti, (uint32_t)m.nv());
				if (r.second) {
					m.pos.insert(m.pos.end(), &V[3 * vi - 3], &V[3 * vi]);
					m.col.insert(m.col.end(), &C[3 * vi - 3], &C[3 * vi]);
					m.uv.push_back(ti ? T[2 * ti - 2] : 0);
					m.uv.push_back(ti ? T[2 * ti - 1] : 0);
					hasUv |= ti != 0;
				}
				poly.push_back(r.first->second);
			}
			for (size_t i = 2; i < poly.size(); i++) {
				uint32_t t[3] = {poly[0], poly[i - 1], poly[i]};
				m.tri.insert(m.tri.end(), t, t + 3);
				m.ttex.push_back(cur);
			}
		}
		else if (k == "mtllib") {
			std::string name;
			std::getline(s >> std::ws, name);
			loadMtl(dirOf(path) + name, mats, m);
		}
		else if (k == "usemtl") {
			std::string name;
			s >> name;
			cur = mats.count(name) ? mats[name] : -1;
		}
	}
	if (!hasCol) m.col.clear();
	else if (std::any_of(m.col.begin(), m.col.end(), [](float c) { return c > 1; }))
		for (float& c : m.col) c /= 255;
	if (!hasUv) m.uv.clear();
	return true;
}

// ---- out
static bool saveObj(const Mesh& m, const std::string& path, float scale)
{
	std::string stem = stemOf(path), dir = dirOf(path);
	std::ofstream f(path);
	if (!f) return false;
	std::vector<std::string> files;
	if (!m.tex.empty()) {
		std::ofstream mtl(dir + stem + ".mtl");
		for (size_t i = 0; i < m.tex.size(); i++) {
			files.push_back(stem + "Image" + std::to_string(i + 1) + ".png");
			mtl << "newmtl material_" << i << "\nKa 1 1 1\nKd 1 1 1\nKs 0 0 0\nmap_Kd " << files[i] << "\n\n";
			savePng(dir + files[i], *m.tex[i]);
		}
		f << "mtllib " << stem << ".mtl\n";
	}
	for (size_t v = 0; v < m.nv(); v++) {
		f << "v " << m.pos[3 * v] * scale << ' ' << m.pos[3 * v + 1] * scale << ' ' << m.pos[3 * v + 2] * scale;
		if (!m.col.empty()) f << ' ' << m.col[3 * v] << ' ' << m.col[3 * v + 1] << ' ' << m.col[3 * v + 2];
		f << '\n';
	}
	for (size_t v = 0; v < m.uv.size() / 2; v++) f << "vt " << m.uv[2 * v] << ' ' << m.uv[2 * v + 1] << '\n';
	for (int g = -1; g < (int)m.tex.size(); g++) {
		if (g >= 0) f << "usemtl material_" << g << '\n';
		for (size_t t = 0; t < m.nt(); t++) {
			if (m.ttex[t] != g) continue;
			f << 'f';
			for (int k = 0; k < 3; k++) {
				uint32_t i = m.tri[3 * t + k] + 1;
				f << ' ' << i;
				if (!m.uv.empty()) f << '/' << i;
			}
			f << '\n';
		}
	}
	return true;
}

static bool saveStl(const Mesh& m, const std::string& path, float scale)
{
	std::ofstream f(path, std::ios::binary);
	if (!f) return false;
	char head[80] = "binary STL";
	f.write(head, 80);
	uint32_t n = (uint32_t)m.nt();
	f.write((const char*)&n, 4);
	for (size_t t = 0; t < m.nt(); t++) {
		float p[9], r[12];
		for (int k = 0; k < 9; k++) p[k] = m.pos[3 * m.tri[3 * t + k / 3] + k % 3] * scale;
		float a[3] = {p[3] - p[0], p[4] - p[1], p[5] - p[2]}, b[3] = {p[6] - p[0], p[7] - p[1], p[8] - p[2]};
		float nx = a[1] * b[2] - a[2] * b[1], ny = a[2] * b[0] - a[0] * b[2], nz = a[0] * b[1] - a[1] * b[0];
		float l = std::sqrt(nx * nx + ny * ny + nz * nz);
		if (l == 0) l = 1;
		r[0] = nx / l; r[1] = ny / l; r[2] = nz / l;
		std::copy(p, p + 9, r + 3);
		f.write((const char*)r, 48);
		f.write("\0\0", 2);
	}
	return true;
}

static bool savePly(const Mesh& m, const std::string& path, float scale)
{
	std::ofstream f(path);
	if (!f) return false;
	bool c = !m.col.empty();
	f << "ply\nformat ascii 1.0\nelement vertex " << m.nv() << "\nproperty float x\nproperty float y\nproperty float z\n";
	if (c) f << "property uchar red\nproperty uchar green\nproperty uchar blue\n";
	f << "element face " << m.nt() << "\nproperty list uchar int vertex_indices\nend_header\n";
	for (size_t v = 0; v < m.nv(); v++) {
		f << m.pos[3 * v] * scale << ' ' << m.pos[3 * v + 1] * scale << ' ' << m.pos[3 * v + 2] * scale;
		if (c) for (int k = 0; k < 3; k++) f << ' ' << (int)std::lround(std::min(1.0f, std::max(0.0f, m.col[3 * v + k])) * 255);
		f << '\n';
	}
	for (size_t t = 0; t < m.nt(); t++) f << "3 " << m.tri[3 * t] << ' ' << m.tri[3 * t + 1] << ' ' << m.tri[3 * t + 2] << '\n';
	return true;
}

// VRML 2: one Shape per texture (and one for the untextured triangles), texture images beside it.
static bool saveWrl(const Mesh& m, const std::string& path, float scale)
{
	std::ofstream f(path);
	if (!f) return false;
	f << "#VRML V2.0 utf8\n";
	for (int g = -1; g < (int)m.tex.size(); g++) {
		if (std::find(m.ttex.begin(), m.ttex.end(), g) == m.ttex.end()) continue;
		f << "Shape {\n appearance Appearance {\n  material Material { diffuseColor 1 1 1 }\n";
		if (g >= 0) {
			std::string file = stemOf(path) + "Image" + std::to_string(g + 1) + ".png";
			savePng(dirOf(path) + file, *m.tex[g]);
			f << "  texture ImageTexture { url \"" << file << "\" }\n";
		}
		f << " }\n geometry IndexedFaceSet {\n  solid FALSE\n  coord Coordinate { point [\n";
		for (size_t v = 0; v < m.nv(); v++) f << "   " << m.pos[3 * v] * scale << ' ' << m.pos[3 * v + 1] * scale << ' ' << m.pos[3 * v + 2] * scale << ",\n";
		f << "  ] }\n";
		if (!m.col.empty()) {
			f << "  colorPerVertex TRUE\n  color Color { color [\n";
			for (size_t v = 0; v < m.nv(); v++) f << "   " << m.col[3 * v] << ' ' << m.col[3 * v + 1] << ' ' << m.col[3 * v + 2] << ",\n";
			f << "  ] }\n";
		}
		if (g >= 0 && !m.uv.empty()) {
			f << "  texCoord TextureCoordinate { point [\n";
			for (size_t v = 0; v < m.nv(); v++) f << "   " << m.uv[2 * v] << ' ' << m.uv[2 * v + 1] << ",\n";
			f << "  ] }\n";
		}
		f << "  coordIndex [\n";
		for (size_t t = 0; t < m.nt(); t++)
			if (m.ttex[t] == g) f << "   " << m.tri[3 * t] << ", " << m.tri[3 * t + 1] << ", " << m.tri[3 * t + 2] << ", -1,\n";
		f << "  ]\n }\n}\n";
	}
	return true;
}

// The format follows the extension: .stl, .ply, .wrl, anything else OBJ.
bool saveMesh(const Mesh& m, const std::string& path, float scale)
{
	std::string ext = path.substr(path.rfind('.') == std::string::npos ? path.size() : path.rfind('.'));
	std::transform(ext.begin(), ext.end(), ext.begin(), ::tolower);
	if (ext == ".stl") return saveStl(m, path, scale);
	if (ext == ".ply") return savePly(m, path, scale);
	if (ext == ".wrl") return saveWrl(m, path, scale);
	return saveObj(m, path, scale);
}

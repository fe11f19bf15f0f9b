// Stand-in for the native mesh engine UnityADP: mesh files (OBJ with MTL and PNG textures; STL, PLY, VRML 2 out).
#include "adp.h"
#include <algorithm>
#include <cmath>
#include <cstdio>
#include <cstring>
#include <fstream>
#include <map>
#include <sstream>
#include <png.h>
#include <unordered_map>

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

// ---- PNG, through libpng
// Any PNG, as RGBA8 (16-bit samples read as sRGB, as 8-bit ones); a file that cannot be read is white, 1x1.
static TexPtr loadTexture(const std::string& path)
{
	auto t = std::make_shared<Texture>();
	t->name = baseOf(path);
	t->rgba.assign(4, 255);
	png_image img;
	std::memset(&img, 0, sizeof img);
	img.version = PNG_IMAGE_VERSION;
	if (png_image_begin_read_from_file(&img, path.c_str()) && img.width <= 16384 && img.height <= 16384) {
		img.format = PNG_FORMAT_RGBA;
		img.flags |= PNG_IMAGE_FLAG_16BIT_sRGB;
		std::vector<uint8_t> px(PNG_IMAGE_SIZE(img));
		if (png_image_finish_read(&img, nullptr, px.data(), 0, nullptr)) {
			t->w = (int)img.width;
			t->h = (int)img.height;
			t->rgba.swap(px);
		}
	}
	png_image_free(&img);
	return t;
}

static void savePng(const std::string& path, const Texture& t)
{
	png_image img;
	std::memset(&img, 0, sizeof img);
	img.version = PNG_IMAGE_VERSION;
	img.width = (png_uint_32)t.w;
	img.height = (png_uint_32)t.h;
	img.format = PNG_FORMAT_RGBA;
	png_image_write_to_file(&img, path.c_str(), 0, t.rgba.data(), 0, nullptr);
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

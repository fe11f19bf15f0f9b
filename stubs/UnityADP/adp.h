// Stand-in for the native mesh and scanning engine UnityADP (libUnityADP.so): shared declarations.
// Meshes are Z-up, in metres; vertices are split where texture coordinates differ (as in Unity).
#pragma once
#include <cstdint>
#include <functional>
#include <memory>
#include <string>
#include <vector>

#define EXPORT extern "C" __attribute__((visibility("default")))

struct Texture {
	std::string name;
	int w = 1, h = 1;
	std::vector<uint8_t> rgba;	// RGBA8, rows top first (file order)
};
typedef std::shared_ptr<const Texture> TexPtr;

struct Mesh {
	std::vector<float> pos, col, uv;	// 3, 3 (or none), 2 (or none) per vertex
	std::vector<uint32_t> tri;			// 3 per triangle
	std::vector<int> ttex;				// texture per triangle, -1 = none; always one per triangle
	std::vector<TexPtr> tex;
	size_t nv() const { return pos.size() / 3; }
	size_t nt() const { return tri.size() / 3; }
};
typedef std::shared_ptr<Mesh> MeshPtr;

// handles (mesh.cpp): reference counted per returned value, thread-safe
uint32_t addMesh(MeshPtr m);
MeshPtr getMesh(uint32_t h);
uint32_t addRef(uint32_t h);

// mesh operations (mesh.cpp)
uint32_t addVertex(Mesh& m, uint32_t a, uint32_t b, float t);	// a + (b-a)*t
uint32_t addAverage(Mesh& o, const Mesh& m, const std::vector<uint32_t>& vs);	// appends to o
void keepTriangles(Mesh& m, const std::function<bool(size_t)>& keep);	// then packs
void pack(Mesh& m);
void boundingBox(const Mesh& m, float* b);
std::vector<uint32_t> weld(const Mesh& m);	// first vertex with the same position
void decimate(Mesh& m, size_t maxTris, size_t maxVerts);
inline uint64_t edgeKey(uint32_t a, uint32_t b) { return a < b ? (uint64_t)a << 32 | b : (uint64_t)b << 32 | a; }

// files (io.cpp)
std::string toUtf8(const char16_t* s);
bool loadObj(const std::string& path, Mesh& m, float scale);
bool saveMesh(const Mesh& m, const std::string& path, float scale);
float unitScale(int units);

// editing (edit.cpp)
void fillHoles(Mesh& m, const std::function<bool(const std::vector<uint32_t>&)>& want);

// Stand-in for the scanning engine of UnityADP (ADP_Fusion2_*, UnityADP_*): a plain
// depth camera driven by the settings ADP_CAMERA, ADP_CAMERA_SERIAL, ADP_CAMERA_OBJ and ADP_CAMERA_STATE.
#include "adp.h"
#include <cstdlib>
#include <cstring>
#include <sys/stat.h>

static std::string env(const char* name) { const char* v = getenv(name); return v ? v : ""; }
static std::string camera() { return env("ADP_CAMERA"); }	// read at each call: a test may change it
static bool connected() { return !camera().empty(); }
static bool state(const char* s) { return connected() && env("ADP_CAMERA_STATE") == s; }

static const char16_t* keep(std::u16string& buf, const std::string& s)
{
	buf.clear();
	for (unsigned char c : s) buf += (char16_t)c;	// ASCII names
	return buf.c_str();
}

struct Device {
	bool streaming = false, scanning = false, paused = false;
	int record = 0, vertical = 0, autofocus = 0, voxel = 0, target = 0, objectSize = 0, portrait = 0;
	int trackAssist = 0, brightness = 0, color = 0, textureMode = 0;
	float box[8] = {0, 0, 0, 0, 0, 0, 0, 0}, distance = 0, offset[3] = {1, 1, 1};
	std::string working, common, recordDir;
	bool meshDone = false;
	uint32_t mesh = 0;
	int meshPolls = 0;
};
static Device dev;

// The type the caller asks for is the reported one, except IVCAM, which ScanApplication starts as "PXC".
static int initialize(const char16_t* type)
{
	std::string t = toUtf8(type), c = camera();
	dev.streaming = !c.empty() && (t == c || (c == "IVCAM" && t == "PXC"));
	dev.scanning = dev.paused = false;
	return dev.streaming;
}

// frames: 320x240 RGBA, the background opaque grey, the reconstruction (ref) clear
static const int FW = 320, FH = 240;
static int nextFrame() { return connected() && dev.streaming; }
static void frame(uint8_t* p, uint8_t grey, uint8_t alpha)
{
	if (!p) return;
	for (int i = 0; i < FW * FH; i++) { p[4 * i] = p[4 * i + 1] = p[4 * i + 2] = grey; p[4 * i + 3] = alpha; }
}

#define FRAMES(P, GREY, ALPHA) \
	EXPORT int P##_GetNextFrame() { return nextFrame(); } \
	EXPORT int P##_GetFrameWidth() { return FW; } \
	EXPORT int P##_GetFrameHeight() { return FH; } \
	EXPORT double P##_GetTransmission() { return 1.0; } \
	EXPORT void P##_GetFrameData(uint8_t* p) { frame(p, GREY, ALPHA); }
#define BOUNDS(P) \
	EXPORT double P##_GetFrameBoundsXMin() { return 0; } \
	EXPORT double P##_GetFrameBoundsYMin() { return 0; } \
	EXPORT double P##_GetFrameBoundsXMax() { return 1; } \
	EXPORT double P##_GetFrameBoundsYMax() { return 1; }

FRAMES(ADP_Fusion2_Background, 128, 255) BOUNDS(ADP_Fusion2_Background)
FRAMES(ADP_Fusion2_Ref, 0, 0) BOUNDS(ADP_Fusion2_Ref)

EXPORT void ADP_Fusion2_Shutdown() { dev.streaming = dev.scanning = dev.paused = false; }
EXPORT void ADP_Fusion2_SetCommonFolder(const char16_t* f) { dev.common = toUtf8(f); }
EXPORT void ADP_Fusion2_SetRecordFolder(const char16_t* f) { dev.recordDir = toUtf8(f); }
EXPORT void ADP_Fusion2_SetWorkingFolder(const char16_t* f) { dev.working = toUtf8(f); }
EXPORT void ADP_Fusion2_Tick() {}
EXPORT void ADP_Fusion2_RecordColorFrames(int enable) { dev.record = enable; }
EXPORT void ADP_Fusion2_Stop() { dev.streaming = false; }
EXPORT int ADP_Fusion2_IsConnected() { return connected(); }
EXPORT int ADP_Fusion2_IsScanning() { return connected() && dev.scanning && !dev.paused; }
EXPORT int ADP_Fusion2_IsTracking() { return connected() && !state("lost"); }
EXPORT int ADP_Fusion2_StartScanning() { if (!nextFrame()) return 0; dev.scanning = true; dev.paused = false; return 1; }
EXPORT void ADP_Fusion2_PauseScanning() { if (dev.scanning) dev.paused = true; }
EXPORT void ADP_Fusion2_ResumeScanning() { dev.paused = false; }
EXPORT void ADP_Fusion2_CancelScanning() { dev.scanning = dev.paused = false; }
EXPORT void ADP_Fusion2_ResetFaceCoverage() {}
EXPORT int ADP_Fusion2_GetHasFocus() { return connected(); }
EXPORT int ADP_Fusion2_GetDriverValid() { return connected(); }
EXPORT int ADP_Fusion2_HasDriverVersion(int, int, int, int, int, int, int, int) { return connected(); }
EXPORT int ADP_Fusion2_GetPortrait() { return dev.portrait; }
EXPORT void ADP_Fusion2_SetPortrait(int v) { dev.portrait = v; }
EXPORT void ADP_Fusion2_SetBoxWidth(float w, float min) { dev.box[0] = w; dev.box[1] = min; }
EXPORT void ADP_Fusion2_SetBoxHeight(float h, float min) { dev.box[2] = h; dev.box[3] = min; }
EXPORT void ADP_Fusion2_SetBoxDepth(float d, float min) { dev.box[4] = d; dev.box[5] = min; }
EXPORT void ADP_Fusion2_SetBoxDistance(float d) { dev.distance = d; }
EXPORT void ADP_Fusion2_SetBoxOffsetScale(float w, float h, float d) { dev.offset[0] = w; dev.offset[1] = h; dev.offset[2] = d; }
EXPORT void ADP_Fusion2_SetVerticalAlignment(int v) { dev.vertical = v; }
EXPORT void ADP_Fusion2_SetAutofocus(int v) { dev.autofocus = v; }
EXPORT void ADP_Fusion2_SetVoxelResolution(int v) { dev.voxel = v; }
EXPORT void ADP_Fusion2_SetTimedTextureMode() { dev.textureMode = 0; }
EXPORT void ADP_Fusion2_SetGeomTextureMode() { dev.textureMode = 1; }

// The scan's mesh is the ADP_CAMERA_OBJ file (metres), reduced to the vertex limit; 0 without one.
// Building it takes 750 polls of IsCompleted (25 s at 30 frames a second), as a real build takes its time.
EXPORT uint32_t ADP_Fusion2_CreateMesh_Start(int vertexLimit, int singleTexture)
{
	dev.scanning = dev.paused = false;
	auto m = std::make_shared<Mesh>();
	dev.meshDone = true;
	dev.meshPolls = 0;
	dev.mesh = 0;
	if (!loadObj(env("ADP_CAMERA_OBJ"), *m, 1) || m->nt() == 0) return 0;
	if (vertexLimit > 0) decimate(*m, 0, (size_t)vertexLimit);
	dev.mesh = addMesh(m);
	return 1;
}
EXPORT uint32_t ADP_Fusion2_CreateMesh_IsCompleted() { return dev.meshDone && ++dev.meshPolls >= 750; }
EXPORT uint32_t ADP_Fusion2_CreateMesh_Finish() { uint32_t h = dev.mesh; dev.mesh = 0; dev.meshDone = false; return h; }

static std::u16string gScanner, gSerial;
EXPORT int ADP_Fusion2_Initialize(const char16_t* type) { return initialize(type); }
EXPORT void ADP_Fusion2_Start() { dev.streaming = connected(); }
EXPORT const char16_t* ADP_Fusion2_GetScanner() { return keep(gScanner, camera()); }
EXPORT const char16_t* ADP_Fusion2_GetSerialNumber()
{
	std::string s = env("ADP_CAMERA_SERIAL");
	return keep(gSerial, !connected() ? "" : s.empty() ? "0000000000" : s);
}
EXPORT int ADP_Fusion2_GetCanScan() { return connected(); }
EXPORT int ADP_Fusion2_GetRequestStop() { return state("holdstill"); }
EXPORT int ADP_Fusion2_GetIsScanningTooFast() { return state("toofast"); }
EXPORT int ADP_Fusion2_GetTrackAssistActive() { return dev.trackAssist && state("lost"); }
EXPORT void ADP_Fusion2_SetTarget(int v) { dev.target = v; }
EXPORT void ADP_Fusion2_SetObjectSize(int v) { dev.objectSize = v; }
EXPORT int ADP_Fusion2_GetTrackAssist() { return dev.trackAssist; }
EXPORT void ADP_Fusion2_SetTrackAssist(int v) { dev.trackAssist = v; }
EXPORT int ADP_Fusion2_GetBrightnessCorrection() { return dev.brightness; }
EXPORT void ADP_Fusion2_SetBrightnessCorrection(int v) { dev.brightness = v; }
EXPORT int ADP_Fusion2_GetColor() { return dev.color; }
EXPORT void ADP_Fusion2_SetColor(int v) { dev.color = v; }

// ---- library start (Android path): 1 when the folder exists; the caller has created it and
// copied the engine's files into it, and ignores the answer.
static std::string gError;
EXPORT int UnityADP_Initialize(const char16_t* folder)
{
	struct stat st;
	std::string f = toUtf8(folder);
	bool ok = stat(f.c_str(), &st) == 0 && S_ISDIR(st.st_mode);
	gError = ok ? "" : "folder not found: " + f;
	return ok;
}
EXPORT const char* UnityADP_GetError() { return gError.c_str(); }

/*
 * Wraps the native UnityADP library's C-style scanning API as static methods that C# callers can
 * use directly. The wrappers mostly forward their arguments, turning C# bools into 0/1 ints on the
 * way in and any nonzero int result into true on the way out. The class has no fields, so all
 * scanner, stream, face and mesh state lives on the native side and is shared by every call made
 * through it. Frame pixels, face points and face direction come back through caller-owned managed
 * arrays, which are pinned with GCHandle so their addresses can be passed to the native functions
 * that fill them in place.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;

namespace Syrevex {
public class ADPFusion {

	/// <summary>
	/// Native entry points bound with the Cdecl convention, grouped as lifecycle, folder setup,
	/// scan control, per-stream frame access for Background, Ref and Color, face tracking, mesh
	/// creation, focus, scan-box settings and driver checks. Int results use the C convention that
	/// zero means false.
	/// </summary>
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_Initialize();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_Shutdown();

	/// <summary>
	/// CharSet.Unicode makes the marshaller pass each managed string as a null-terminated UTF-16
	/// buffer that lasts for the duration of the call.
	/// </summary>
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	private static extern void ADP_Fusion_SetCommonFolder(string commonFolder);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	private static extern void ADP_Fusion_SetRecordFolder(string recordFolder);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	private static extern void ADP_Fusion_SetWorkingFolder(string workingFolder);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	private static extern int ADP_Fusion_Start(string scannerName);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_Tick();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_RecordColorFrames(int enable);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_Stop();

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_IsConnected();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_IsScanning();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_IsTracking();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_IsPaused();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_StartScanning();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_PauseScanning();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_ResumeScanning();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_CancelScanning();

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_Background_GetNextFrame();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_Background_GetFrameWidth();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_Background_GetFrameHeight();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion_Background_GetTransmission();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion_Background_GetFrameBoundsXMin();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion_Background_GetFrameBoundsYMin();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion_Background_GetFrameBoundsXMax();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion_Background_GetFrameBoundsYMax();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_Background_GetFrameData(IntPtr frameData);

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_Ref_GetNextFrame();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_Ref_GetFrameWidth();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_Ref_GetFrameHeight();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion_Ref_GetTransmission();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion_Ref_GetFrameBoundsXMin();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion_Ref_GetFrameBoundsYMin();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion_Ref_GetFrameBoundsXMax();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion_Ref_GetFrameBoundsYMax();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_Ref_GetFrameData(IntPtr frameData);

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_Color_GetNextFrame();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_Color_GetFrameWidth();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_Color_GetFrameHeight();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion_Color_GetTransmission();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_Color_GetFrameData(IntPtr frameData);

	/// <summary>
	/// These native functions receive bare pointers and no lengths, so nothing checks array sizes.
	/// Each array handed to the wrappers below must be large enough for what the native side
	/// writes, which the parameter names give as Float3.
	/// </summary>
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_GetFacePoints(
		IntPtr leftEyeFloat3, IntPtr rightEyeFloat3,
		IntPtr mouthFloat3, IntPtr noseFloat3, IntPtr chinFloat3);

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_GetWorldFacePoints(
		IntPtr leftEyeFloat3, IntPtr rightEyeFloat3, IntPtr mouthFloat3,
		IntPtr noseFloat3, IntPtr chinFloat3);

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_GetFaceDirection(IntPtr directionFloat3);

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_ResetFaceCoverage();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_GetFaceCoverage();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern float ADP_Fusion_GetFaceRegionCoverage(int region);

	/// <summary>
	/// The bool parameter uses default P/Invoke marshalling, a 4-byte Win32 BOOL. The results are
	/// unsigned, and only zero versus nonzero is tested by the wrappers.
	/// </summary>
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern UInt32 ADP_Fusion_CreateMesh_Start(
		int vertexLimit, bool useSingleImageTextureMapping);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern UInt32 ADP_Fusion_CreateMesh_IsCompleted();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern UInt32 ADP_Fusion_CreateMesh_Finish();

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_EnableFaceAutoFocus(int faceFocus);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_GetFaceAutoFocus();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_GetHasFocus();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_SetDrawFocus(int draw);
	/// <summary>
	/// Passing the ints by ref gives the native function the addresses of the caller's own
	/// variables, so it can write all four edges directly.
	/// </summary>
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_GetFocusRegion(
		ref int left, ref int right, ref int top, ref int bottom);

	/// <summary>
	/// Both functions return a raw pointer to a UTF-16 string. CharSet does not convert an IntPtr
	/// return, so conversion happens later through InteropUtility, and this class never frees the
	/// pointer.
	/// </summary>
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	private static extern IntPtr ADP_Fusion_GetError();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	private static extern IntPtr ADP_Fusion_GetScanningMode();

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_SetBoxWidth(float boxWidth, float minBoxWidth);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_SetBoxHeight(float boxHeight, float minBoxHeight);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_SetBoxDepth(float boxDepth, float minBoxDepth);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_SetBoxDistance(float distance);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_SetBoxOffsetScale(
		float widthScale, float heightScale, float depthScale);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_SetVerticalAlignment(int enabled);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_SetAutofocus(int focusType);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_SetVoxelResolution(int resolution);

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_SetTimedTextureMode();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_SetGeomTextureMode();

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_HasDriverVersion(
		int sdkMajor, int sdkMinor, int sdkSub, int sdkBuild,
		int dcmMajor, int dcmMinor, int dcmSub, int dcmBuild);

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion_GetPortrait();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_SetPortrait(int value);

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion_GetDriverValid();

	/// <summary>
	/// These are write-only properties: assigning forwards the path straight to the native setter,
	/// and the value cannot be read back from managed code.
	/// </summary>
	public static string CommonFolder { set { ADP_Fusion_SetCommonFolder(value); } }
	public static string RecordFolder { set { ADP_Fusion_SetRecordFolder(value); } }
	public static string WorkingFolder { set { ADP_Fusion_SetWorkingFolder(value); } }

	public static void Initialize() {
		ADP_Fusion_Initialize();
	}

	public static void Shutdown() {
		ADP_Fusion_Shutdown();
	}

	/// <summary>
	/// Returns the native int result unchanged rather than converting it to bool, so callers must
	/// interpret the code themselves.
	/// </summary>
	public static int Start(string scannerType) {
		return ADP_Fusion_Start(scannerType);
	}

	public static void Tick() {
		ADP_Fusion_Tick();
	}

	public static void RecordColorFrames(bool enable) {
		// The native side takes an int flag, so true becomes 1 and false becomes 0.
		int integralEnable = (enable) ? 1 : 0;
		ADP_Fusion_RecordColorFrames(integralEnable);
	}

	public static void Stop() {
		ADP_Fusion_Stop();
	}

	/// <summary>
	/// Like the other Is* queries, this treats any nonzero native result as true, not only 1.
	/// </summary>
	public static bool IsConnected() {
		return ADP_Fusion_IsConnected() == 0 ? false : true;
	}

	public static bool IsScanning() {
		return ADP_Fusion_IsScanning() == 0 ? false : true;
	}

	public static bool IsTracking() {
		return ADP_Fusion_IsTracking() == 0 ? false : true;
	}

	public static bool IsPaused() {
		return ADP_Fusion_IsPaused() == 0 ? false : true;
	}

	public static bool StartScanning() {
		return ADP_Fusion_StartScanning() == 0 ? false : true;
	}

	public static void CancelScanning() {
		ADP_Fusion_CancelScanning();
	}

	public static void PauseScanning() {
		ADP_Fusion_PauseScanning();
	}

	public static void ResumeScanning() {
		ADP_Fusion_ResumeScanning();
	}

	/// <summary>
	/// The vertex limit is passed through unchecked. A nonzero native result becomes true and zero
	/// becomes false.
	/// </summary>
	public static bool CreateMesh_Start(int vertexLimit, bool useSingleImageTextureMapping) {
		return ADP_Fusion_CreateMesh_Start(vertexLimit, useSingleImageTextureMapping) == 0 ? false : true;
	}

	/// <summary>
	/// Reports whether the mesh build begun by CreateMesh_Start has completed, using the same
	/// nonzero-is-true test.
	/// </summary>
	public static bool CreateMesh_IsCompleted() {
		return ADP_Fusion_CreateMesh_IsCompleted() == 0 ? false : true;
	}

	/// <summary>
	/// Zero from the native side means no mesh and gives null, so callers must check for null. Any
	/// other value is handed to a new ADPMesh.
	/// </summary>
	public static ADPMesh CreateMesh_Finish() {
		UInt32 mesh = ADP_Fusion_CreateMesh_Finish();
		return (mesh == 0) ? null : new ADPMesh(mesh);
	}

	/// <summary>
	/// Selects a stream by frameID and asks it for a new frame. It returns true and fills the size,
	/// transmission and bounds only when one is available. For example, GetFrameInfo(0, ...) reads
	/// the Background stream, while 1, 2 or even -5 all read the Ref stream.
	/// </summary>
	public static bool GetFrameInfo(
		int frameID,
		out int frameWidth, out int frameHeight, out double transmission,
		out double xMin, out double yMin, out double xMax, out double yMax) {

		// Every out parameter is zeroed first, so each path assigns them as C# requires. When the
		// method returns false, callers see width and height 0 and all bounds 0.0.
		bool haveFrameInfo = false;
		frameWidth = 0;
		frameHeight = 0;
		transmission = 0.0;
		xMin = 0.0;
		yMin = 0.0;
		xMax = 0.0;
		yMax = 0.0;

		// Only the exact value 0 selects Background; every other frameID falls into the Ref
		// branch.
		if (frameID == 0) {
			haveFrameInfo = ADP_Fusion_Background_GetNextFrame() == 0 ? false : true;

			// The per-frame getters are called only after GetNextFrame returned nonzero, so a
			// false result leaves all outputs at their zeroed defaults.
			if (haveFrameInfo) {
				frameWidth = ADP_Fusion_Background_GetFrameWidth();
				frameHeight = ADP_Fusion_Background_GetFrameHeight();
				transmission = ADP_Fusion_Background_GetTransmission();
				xMin = ADP_Fusion_Background_GetFrameBoundsXMin();
				yMin = ADP_Fusion_Background_GetFrameBoundsYMin();
				xMax = ADP_Fusion_Background_GetFrameBoundsXMax();
				yMax = ADP_Fusion_Background_GetFrameBoundsYMax();
			}
		} else {
			haveFrameInfo = ADP_Fusion_Ref_GetNextFrame() == 0 ? false : true;

			if (haveFrameInfo) {
				frameWidth = ADP_Fusion_Ref_GetFrameWidth();
				frameHeight = ADP_Fusion_Ref_GetFrameHeight();
				transmission = ADP_Fusion_Ref_GetTransmission();
				xMin = ADP_Fusion_Ref_GetFrameBoundsXMin();
				yMin = ADP_Fusion_Ref_GetFrameBoundsYMin();
				xMax = ADP_Fusion_Ref_GetFrameBoundsXMax();
				yMax = ADP_Fusion_Ref_GetFrameBoundsYMax();
			}
		}

		return haveFrameInfo;
	}

	/// <summary>
	/// Pinning stops the garbage collector from moving the array while native code writes into it.
	/// Only a pointer is passed, so the caller must size frameData from the width and height
	/// reported by GetFrameInfo for the same frameID. The same zero-versus-other rule picks the
	/// stream.
	/// </summary>
	public static void GetFrameData(int frameID, byte[] frameData) {
		GCHandle frameDataHandle = GCHandle.Alloc(frameData, GCHandleType.Pinned);

		if (frameID == 0) {
			ADP_Fusion_Background_GetFrameData(frameDataHandle.AddrOfPinnedObject());
		} else {
			ADP_Fusion_Ref_GetFrameData(frameDataHandle.AddrOfPinnedObject());
		}

		// Releasing the pin lets the array be moved and collected again. A handle left allocated
		// would keep it fixed in memory indefinitely.
		if (frameDataHandle.IsAllocated) {
			frameDataHandle.Free();
		}
	}

	/// <summary>
	/// Follows the same pattern as GetFrameInfo for the single Color stream, with no frameID and no
	/// bounds. Outputs stay zero when GetNextFrame reports no frame.
	/// </summary>
	public static bool GetColorFrameInfo(
		out int frameWidth, out int frameHeight, out double transmission) {

		frameWidth = 0;
		frameHeight = 0;
		transmission = 0.0;

		bool haveFrameInfo = ADP_Fusion_Color_GetNextFrame() == 0 ? false : true;

		if (haveFrameInfo) {
			frameWidth = ADP_Fusion_Color_GetFrameWidth();
			frameHeight = ADP_Fusion_Color_GetFrameHeight();
			transmission = ADP_Fusion_Color_GetTransmission();
		}

		return haveFrameInfo;
	}

	/// <summary>
	/// The caller must size the buffer from the dimensions returned by GetColorFrameInfo, because
	/// the native function receives only the pinned address.
	/// </summary>
	public static void GetColorFrameData(byte[] frameData) {
		GCHandle frameDataHandle = GCHandle.Alloc(frameData, GCHandleType.Pinned);
		ADP_Fusion_Color_GetFrameData(frameDataHandle.AddrOfPinnedObject());

		if (frameDataHandle.IsAllocated) {
			frameDataHandle.Free();
		}
	}

	public static void EnableFaceAutoFocus(bool enableFaceFocus) {
		// Converts the bool to the 1/0 int the native setter expects.
		int faceFocus = (enableFaceFocus) ? 1 : 0;
		ADP_Fusion_EnableFaceAutoFocus(faceFocus);
	}

	public static bool GetFaceAutoFocus() {
		return ADP_Fusion_GetFaceAutoFocus() == 0 ? false : true;
	}

	public static bool GetHasFocus() {
		return ADP_Fusion_GetHasFocus() == 0 ? false : true;
	}

	public static void SetDrawFocus(bool draw) {
		int integralDraw = (draw) ? 1 : 0;
		ADP_Fusion_SetDrawFocus(integralDraw);
	}

	/// <summary>
	/// The four edges are written into the caller's variables in place. Only the returned bool says
	/// whether the region was obtained.
	/// </summary>
	public static bool GetFocusRegion(ref int left, ref int right, ref int top, ref int bottom) {
		return ADP_Fusion_GetFocusRegion(ref left, ref right, ref top, ref bottom) == 0 ? false : true;
	}

	/// <summary>
	/// Pins all five caller arrays, calls the native function only if every pin succeeded, then
	/// releases each pin individually. The result is true only when the native call ran and
	/// returned nonzero.
	/// </summary>
	public static bool GetFacePoints(
		float[] leftEyePoint, float[] rightEyePoint, float[] mouthFacePoint,
		float[] nosePoint, float[] chinPoint) {

		bool haveFacePoints = false;

		GCHandle leftEyeHandle = GCHandle.Alloc(leftEyePoint, GCHandleType.Pinned);
		GCHandle rightEyeHandle = GCHandle.Alloc(rightEyePoint, GCHandleType.Pinned);
		GCHandle mouthHandle = GCHandle.Alloc(mouthFacePoint, GCHandleType.Pinned);
		GCHandle noseHandle = GCHandle.Alloc(nosePoint, GCHandleType.Pinned);
		GCHandle chinHandle = GCHandle.Alloc(chinPoint, GCHandleType.Pinned);

		// If any handle is unallocated, the native call is skipped and the method returns false,
		// leaving the arrays untouched.
		if (leftEyeHandle.IsAllocated && rightEyeHandle.IsAllocated && mouthHandle.IsAllocated &&
			noseHandle.IsAllocated && chinHandle.IsAllocated) {
			haveFacePoints =
				ADP_Fusion_GetFacePoints(leftEyeHandle.AddrOfPinnedObject(), rightEyeHandle.AddrOfPinnedObject(),
										 mouthHandle.AddrOfPinnedObject(), noseHandle.AddrOfPinnedObject(),
										 chinHandle.AddrOfPinnedObject()) == 0 ? false : true;
		}

		// Each handle is checked and freed on its own, so every pin that was taken is released
		// whichever ones succeeded.
		if (leftEyeHandle.IsAllocated) {
			leftEyeHandle.Free();
		}

		if (rightEyeHandle.IsAllocated) {
			rightEyeHandle.Free();
		}

		if (mouthHandle.IsAllocated) {
			mouthHandle.Free();
		}

		if (noseHandle.IsAllocated) {
			noseHandle.Free();
		}

		if (chinHandle.IsAllocated) {
			chinHandle.Free();
		}

		return haveFacePoints;
	}

	/// <summary>
	/// Handles the arrays exactly as GetFacePoints does, but calls the native world-space variant.
	/// The same five arrays of at least three floats each are required.
	/// </summary>
	public static bool GetWorldFacePoints(
		float[] leftEyePoint, float[] rightEyePoint, float[] mouthFacePoint,
		float[] nosePoint, float[] chinPoint) {

		bool haveFacePoints = false;

		GCHandle leftEyeHandle = GCHandle.Alloc(leftEyePoint, GCHandleType.Pinned);
		GCHandle rightEyeHandle = GCHandle.Alloc(rightEyePoint, GCHandleType.Pinned);
		GCHandle mouthHandle = GCHandle.Alloc(mouthFacePoint, GCHandleType.Pinned);
		GCHandle noseHandle = GCHandle.Alloc(nosePoint, GCHandleType.Pinned);
		GCHandle chinHandle = GCHandle.Alloc(chinPoint, GCHandleType.Pinned);

		if (leftEyeHandle.IsAllocated && rightEyeHandle.IsAllocated && mouthHandle.IsAllocated &&
			noseHandle.IsAllocated && chinHandle.IsAllocated) {
			haveFacePoints =
				ADP_Fusion_GetWorldFacePoints(leftEyeHandle.AddrOfPinnedObject(), rightEyeHandle.AddrOfPinnedObject(),
										 mouthHandle.AddrOfPinnedObject(), noseHandle.AddrOfPinnedObject(),
										 chinHandle.AddrOfPinnedObject()) == 0 ? false : true;
		}

		if (leftEyeHandle.IsAllocated) {
			leftEyeHandle.Free();
		}

		if (rightEyeHandle.IsAllocated) {
			rightEyeHandle.Free();
		}

		if (mouthHandle.IsAllocated) {
			mouthHandle.Free();
		}

		if (noseHandle.IsAllocated) {
			noseHandle.Free();
		}

		if (chinHandle.IsAllocated) {
			chinHandle.Free();
		}

		return haveFacePoints;
	}

	/// <summary>
	/// Pins the single direction array and returns true only when the native call ran and reported
	/// success.
	/// </summary>
	public static bool GetFaceDirection(float[] direction) {
		bool haveDirection = false;

		GCHandle directionHandle = GCHandle.Alloc(direction, GCHandleType.Pinned);

		// The handle is freed inside this branch because only an allocated handle holds a pin to
		// release.
		if (directionHandle.IsAllocated) {
			haveDirection = ADP_Fusion_GetFaceDirection(directionHandle.AddrOfPinnedObject()) == 0 ? false : true;
			directionHandle.Free();
		}

		return haveDirection;
	}

	public static void ResetFaceCoverage() {
		ADP_Fusion_ResetFaceCoverage();
	}

	/// <summary>
	/// Returns the native coverage value as a raw int, with no conversion or range check.
	/// </summary>
	public static int GetFaceCoverage () {
		return ADP_Fusion_GetFaceCoverage();
	}

	/// <summary>
	/// The region index is forwarded as given, with no bounds check in managed code.
	/// </summary>
	public static float GetFaceRegionCoverage(int region) {
		return ADP_Fusion_GetFaceRegionCoverage(region);
	}

	/// <summary>
	/// Converts the native UTF-16 error pointer into a managed string through InteropUtility.
	/// </summary>
	public static string GetError() {
		return InteropUtility.FromNativeUnicodeToString(ADP_Fusion_GetError());
	}

	/// <summary>
	/// Converts the native UTF-16 scanning-mode pointer the same way as GetError.
	/// </summary>
	public static string GetScanningMode() {
		return InteropUtility.FromNativeUnicodeToString(ADP_Fusion_GetScanningMode());
	}

	/// <summary>
	/// Each box setter forwards a size together with its minimum. Managed code applies no
	/// validation, including no check that the minimum stays below the size.
	/// </summary>
	public static void SetBoxWidth(float boxWidth, float minBoxWidth) {
		ADP_Fusion_SetBoxWidth(boxWidth, minBoxWidth);
	}

	public static void SetBoxHeight(float boxHeight, float minBoxHeight) {
		ADP_Fusion_SetBoxHeight(boxHeight, minBoxHeight);
	}

	public static void SetBoxDepth(float boxDepth, float minBoxDepth) {
		ADP_Fusion_SetBoxDepth(boxDepth, minBoxDepth);
	}

	/// <summary>
	/// The distance is forwarded unchanged; any range handling is left to the native side.
	/// </summary>
	public static void SetBoxDistance(float distance) {
		ADP_Fusion_SetBoxDistance(distance);
	}

	/// <summary>
	/// Forwards three per-axis scale factors in width, height, depth order to match the native
	/// signature.
	/// </summary>
	public static void SetBoxOffsetScale(float widthScale, float heightScale, float depthScale) {
		ADP_Fusion_SetBoxOffsetScale(widthScale, heightScale, depthScale);
	}

	public static void SetVerticalAlignment(bool enabled) {
		// Converts the bool to the 1/0 int flag expected by the native setter.
		int integralEnabled = (enabled) ? 1 : 0;
		ADP_Fusion_SetVerticalAlignment(integralEnabled);
	}

	/// <summary>
	/// Members take the implicit values 0 through 3 in declaration order, which the switch below
	/// sends explicitly.
	/// </summary>
	public enum AutoFocus {
		AutoFocus_None,
		AutoFocus_OnPlane,
		AutoFocus_Face,
		AutoFocus_Last
	}

	/// <summary>
	/// Maps each named member to its int code for the native call. A value outside the four
	/// members, such as (AutoFocus)7, matches no case, so no native call is made at all.
	/// </summary>
	public static void SetAutofocus(AutoFocus focusType) {
		switch (focusType) {
			case AutoFocus.AutoFocus_None:
				ADP_Fusion_SetAutofocus(0);
				break;

			case AutoFocus.AutoFocus_OnPlane:
				ADP_Fusion_SetAutofocus(1);
				break;

			case AutoFocus.AutoFocus_Face:
				ADP_Fusion_SetAutofocus(2);
				break;

			case AutoFocus.AutoFocus_Last:
				ADP_Fusion_SetAutofocus(3);
				break;
		}
	}

	/// <summary>
	/// The resolution int is forwarded unchanged, with no range check in managed code.
	/// </summary>
	public static void SetVoxelResolution(int resolution) {
		ADP_Fusion_SetVoxelResolution(resolution);
	}

	/// <summary>
	/// Takes no arguments: each texture-mode method simply selects its mode on the native side with
	/// one call.
	/// </summary>
	public static void SetTimedTextureMode() {
		ADP_Fusion_SetTimedTextureMode();
	}

	public static void SetGeomTextureMode() {
		ADP_Fusion_SetGeomTextureMode();
	}

	/// <summary>
	/// Passes two four-part version numbers, sdk and dcm, straight through. Any nonzero native
	/// result counts as true.
	/// </summary>
	public static bool HasDriverVersion(
		int sdkMajor, int sdkMinor, int sdkSub, int sdkBuild,
		int dcmMajor, int dcmMinor, int dcmSub, int dcmBuild
		) {

		return (0 != ADP_Fusion_HasDriverVersion(
				sdkMajor, sdkMinor, sdkSub, sdkBuild,
				dcmMajor, dcmMinor, dcmSub, dcmBuild));
	}

	public static bool GetPortrait() {
		return false;
	}

	public static void SetPortrait(bool value) {
	}

	public static bool GetDriverValid() {
		return true;
	}
}
}

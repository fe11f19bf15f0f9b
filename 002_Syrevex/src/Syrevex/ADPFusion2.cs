/*
 * Exposes a native scanning library to C# as static methods, each forwarding to Cdecl entry points
 * in UnityADP. Native ints become bools (any nonzero is true), bools become 1 or 0, enums become
 * their int values, and native string pointers become managed strings. The class keeps no fields,
 * so every value a getter returns comes straight from the native side, never from a managed cache.
 * GetFrameInfo is the one method that chains several native calls: it fetches a frame from one of
 * two sources, then reads that frame's size, transmission and bounds.
 */
using System;
using System.Runtime.InteropServices;

namespace Syrevex {
public static class ADPFusion2 {

	/// <summary>
	/// SetTarget sends these values as plain ints (TargetObject 0, TargetHead 1, TargetBody 2), so
	/// reordering or inserting members changes what the native side receives.
	/// </summary>
	public enum Target {
		TargetObject = 0,
		TargetHead,
		TargetBody
	}

	/// <summary>
	/// Passed to SetObjectSize as ints 0 to 3 in declaration order; the order of members is part of
	/// the native contract.
	/// </summary>
	public enum ObjectSize {
		ObjectSizeSmall = 0,
		ObjectSizeMedium,
		ObjectSizeLarge,
		ObjectSizeExtraLarge
	}

	/// <summary>
	/// SetVoxelResolution sends these as ints 0 to 3, from ResolutionLow to ResolutionVeryHigh;
	/// keep the order unchanged.
	/// </summary>
	public enum Resolution {
		ResolutionLow = 0,
		ResolutionMedium,
		ResolutionHigh,
		ResolutionVeryHigh
	}

	/// <summary>
	/// CharSet.Unicode marshals the scanner type as a UTF-16 string; Initialize turns the int
	/// result into a bool.
	/// </summary>
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	private static extern int ADP_Fusion2_Initialize(string scannerType);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_Start();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_Stop();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_Shutdown();

	/// <summary>
	/// The three folder setters marshal their path as UTF-16 and are reached only through the
	/// write-only properties below.
	/// </summary>
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	private static extern void ADP_Fusion2_SetWorkingFolder(string workingFolder);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	private static extern void ADP_Fusion2_SetCommonFolder(string commonFolder);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	private static extern void ADP_Fusion2_SetRecordFolder(string recordFolder);

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_IsConnected();
	/// <summary>
	/// Both string getters return a raw pointer that the public wrappers convert with
	/// InteropUtility.FromNativeUnicodeToString.
	/// </summary>
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	private static extern IntPtr ADP_Fusion2_GetScanner();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Unicode)]
	private static extern IntPtr ADP_Fusion2_GetSerialNumber();

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_Tick();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_RecordColorFrames(int enable);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_StartScanning();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_ResetFaceCoverage();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_PauseScanning();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_ResumeScanning();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_CancelScanning();

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_IsTracking();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_IsScanning();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_GetHasFocus();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_GetDriverValid();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_GetCanScan();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_GetRequestStop();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_GetIsScanningTooFast();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_GetTrackAssistActive();

	/// <summary>
	/// All three mesh calls return UInt32. Start and IsCompleted are tested against zero, and
	/// Finish's result is used as a mesh handle, with zero meaning there is none.
	/// </summary>
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern UInt32 ADP_Fusion2_CreateMesh_Start(int vertexLimit, int useSingleImageTextureMapping);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern UInt32 ADP_Fusion2_CreateMesh_IsCompleted();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern UInt32 ADP_Fusion2_CreateMesh_Finish();

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetBoxWidth(float boxWidth, float minBoxWidth);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetBoxHeight(float boxHeight, float minBoxHeight);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetBoxDepth(float boxDepth, float minBoxDepth);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetBoxDistance(float distance);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetBoxOffsetScale(
		float widthScale, float heightScale, float depthScale);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetVerticalAlignment(int enabled);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetTimedTextureMode();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetGeomTextureMode();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetAutofocus(int enabled);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetVoxelResolution(int resolution);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetTarget(int target);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetObjectSize(int objectSize);

	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_GetPortrait();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetPortrait(int value);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_GetTrackAssist();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetTrackAssist(int value);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_GetBrightnessCorrection();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetBrightnessCorrection(int value);
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_GetColor();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern void ADP_Fusion2_SetColor(int value);

	/// <summary>
	/// Eight version parts, four for the sdk and four for the dcm, passed in exactly this order.
	/// </summary>
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_HasDriverVersion(
		int sdkMajor, int sdkMinor, int sdkSub, int sdkBuild,
		int dcmMajor, int dcmMinor, int dcmSub, int dcmBuild);

	/// <summary>
	/// This group is read by GetFrameInfo only when frameID is 0.
	/// </summary>
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_Background_GetNextFrame();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_Background_GetFrameWidth();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_Background_GetFrameHeight();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion2_Background_GetTransmission();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion2_Background_GetFrameBoundsXMin();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion2_Background_GetFrameBoundsYMin();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion2_Background_GetFrameBoundsXMax();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion2_Background_GetFrameBoundsYMax();

	/// <summary>
	/// This group is read by GetFrameInfo for any frameID other than 0.
	/// </summary>
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_Ref_GetNextFrame();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_Ref_GetFrameWidth();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern int ADP_Fusion2_Ref_GetFrameHeight();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion2_Ref_GetTransmission();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion2_Ref_GetFrameBoundsXMin();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion2_Ref_GetFrameBoundsYMin();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion2_Ref_GetFrameBoundsXMax();
	[DllImport("UnityADP", CallingConvention = CallingConvention.Cdecl)]
	private static extern double ADP_Fusion2_Ref_GetFrameBoundsYMax();

	/// <summary>
	/// These properties are write-only: each assignment forwards the path to the native side at
	/// once, and nothing is stored here that a getter could return.
	/// </summary>
	public static string CommonFolder { set { ADP_Fusion2_SetCommonFolder(value); } }
	public static string RecordFolder { set { ADP_Fusion2_SetRecordFolder(value); } }
	public static string WorkingFolder { set { ADP_Fusion2_SetWorkingFolder(value); } }

	// Initializes the engine for the scanner type and starts streaming.
	public static bool Initialize(string scannerType) {
		// Zero from the native call gives false, and any other value gives true; the same mapping
		// is used by every bool getter below.
		return ADP_Fusion2_Initialize(scannerType) == 0 ? false : true;
	}

	// Restarts streaming after Stop with the type given to Initialize.
	public static void Start() {
		ADP_Fusion2_Start();
	}

	public static void Stop() {
		ADP_Fusion2_Stop();
	}

	public static void Shutdown() {
		ADP_Fusion2_Shutdown();
	}

	public static bool IsConnected() {
		return ADP_Fusion2_IsConnected() == 0 ? false : true;
	}

	// The attached camera type, "" when there is none; works before Initialize.
	public static string GetScanner() {
		// The native pointer is converted by InteropUtility; nothing here frees it or keeps it.
		return InteropUtility.FromNativeUnicodeToString(ADP_Fusion2_GetScanner());
	}

	public static string GetSerialNumber() {
		return InteropUtility.FromNativeUnicodeToString(ADP_Fusion2_GetSerialNumber());
	}

	public static void Tick() {
		ADP_Fusion2_Tick();
	}

	public static void RecordColorFrames(bool enable) {
		// Native flags are ints, so true sends 1 and false sends 0; every bool setter below
		// converts in the same way.
		int integralEnable = (enable) ? 1 : 0;
		ADP_Fusion2_RecordColorFrames(integralEnable);
	}

	public static bool StartScanning() {
		return ADP_Fusion2_StartScanning() == 0 ? false : true;
	}

	public static void ResetFaceCoverage() {
		ADP_Fusion2_ResetFaceCoverage();
	}

	public static void PauseScanning() {
		ADP_Fusion2_PauseScanning();
	}

	public static void ResumeScanning() {
		ADP_Fusion2_ResumeScanning();
	}

	public static void CancelScanning() {
		ADP_Fusion2_CancelScanning();
	}

	public static bool IsTracking() {
		return ADP_Fusion2_IsTracking() == 0 ? false : true;
	}

	public static bool IsScanning() {
		return ADP_Fusion2_IsScanning() == 0 ? false : true;
	}

	public static bool GetHasFocus() {
		return ADP_Fusion2_GetHasFocus() == 0 ? false : true;
	}

	public static bool GetDriverValid() {
		return ADP_Fusion2_GetDriverValid() == 0 ? false : true;
	}

	public static bool GetCanScan() {
		return ADP_Fusion2_GetCanScan() == 0 ? false : true;
	}

	public static bool GetRequestStop() {
		return ADP_Fusion2_GetRequestStop() == 0 ? false : true;
	}

	public static bool GetIsScanningTooFast() {
		return ADP_Fusion2_GetIsScanningTooFast() == 0 ? false : true;
	}

	public static bool GetTrackAssistActive() {
		return ADP_Fusion2_GetTrackAssistActive() == 0 ? false : true;
	}

	/// <summary>
	/// vertexLimit is passed through unchanged, with no check for zero or negative values at this
	/// level.
	/// </summary>
	public static bool CreateMesh_Start(int vertexLimit, bool useSingleImageTextureMapping) {
		int integralSingle = (useSingleImageTextureMapping) ? 1 : 0;
		return ADP_Fusion2_CreateMesh_Start(vertexLimit, integralSingle) == 0 ? false : true;
	}

	public static bool CreateMesh_IsCompleted() {
		return ADP_Fusion2_CreateMesh_IsCompleted() == 0 ? false : true;
	}

	public static ADPMesh CreateMesh_Finish() {
		UInt32 mesh = ADP_Fusion2_CreateMesh_Finish();
		// A zero handle becomes null, so callers must test the result; any other value, for
		// example 7, is wrapped as new ADPMesh(7).
		return (mesh == 0) ? null : new ADPMesh(mesh);
	}

	/// <summary>
	/// The size and its minimum pass through unchanged, and nothing here checks that boxWidth is at
	/// least minBoxWidth; the same holds for the height and depth setters.
	/// </summary>
	public static void SetBoxWidth(float boxWidth, float minBoxWidth) {
		ADP_Fusion2_SetBoxWidth(boxWidth, minBoxWidth);
	}

	public static void SetBoxHeight(float boxHeight, float minBoxHeight) {
		ADP_Fusion2_SetBoxHeight(boxHeight, minBoxHeight);
	}

	public static void SetBoxDepth(float boxDepth, float minBoxDepth) {
		ADP_Fusion2_SetBoxDepth(boxDepth, minBoxDepth);
	}

	public static void SetBoxDistance(float distance) {
		ADP_Fusion2_SetBoxDistance(distance);
	}

	/// <summary>
	/// The three scales go to the native side in the order width, height, depth.
	/// </summary>
	public static void SetBoxOffsetScale(float widthScale, float heightScale, float depthScale) {
		ADP_Fusion2_SetBoxOffsetScale(widthScale, heightScale, depthScale);
	}

	public static void SetVerticalAlignment(bool enabled) {
		int integralEnabled = (enabled) ? 1 : 0;
		ADP_Fusion2_SetVerticalAlignment(integralEnabled);
	}

	public static void SetTimedTextureMode() {
		ADP_Fusion2_SetTimedTextureMode();
	}

	public static void SetGeomTextureMode() {
		ADP_Fusion2_SetGeomTextureMode();
	}

	public static void SetAutofocus(bool enabled) {
		int integralEnabled = (enabled) ? 1 : 0;
		ADP_Fusion2_SetAutofocus(integralEnabled);
	}

	/// <summary>
	/// The enum is cast to its int value, so ResolutionHigh sends 2.
	/// </summary>
	public static void SetVoxelResolution(Resolution resolution) {
		ADP_Fusion2_SetVoxelResolution((int)resolution);
	}

	/// <summary>
	/// TargetHead, for example, is sent as 1.
	/// </summary>
	public static void SetTarget(Target target) {
		ADP_Fusion2_SetTarget((int)target);
	}

	/// <summary>
	/// ObjectSizeExtraLarge, for example, is sent as 3.
	/// </summary>
	public static void SetObjectSize(ObjectSize objectSize) {
		ADP_Fusion2_SetObjectSize((int)objectSize);
	}

	/// <summary>
	/// Each get/set pair below reads and writes a native flag directly. A Get after a Set returns
	/// whatever the native side reports, not a value remembered here.
	/// </summary>
	public static bool GetPortrait() {
		return ADP_Fusion2_GetPortrait() == 0 ? false : true;
	}

	public static void SetPortrait(bool value) {
		ADP_Fusion2_SetPortrait((value) ? 1 : 0);
	}

	public static bool GetTrackAssist() {
		return ADP_Fusion2_GetTrackAssist() == 0 ? false : true;
	}

	public static void SetTrackAssist(bool value) {
		ADP_Fusion2_SetTrackAssist((value) ? 1 : 0);
	}

	public static bool GetBrightnessCorrection() {
		return ADP_Fusion2_GetBrightnessCorrection() == 0 ? false : true;
	}

	public static void SetBrightnessCorrection(bool value) {
		ADP_Fusion2_SetBrightnessCorrection((value) ? 1 : 0);
	}

	public static bool GetColor() {
		return ADP_Fusion2_GetColor() == 0 ? false : true;
	}

	public static void SetColor(bool value) {
		ADP_Fusion2_SetColor((value) ? 1 : 0);
	}

	public static bool HasDriverVersion(
		int sdkMajor, int sdkMinor, int sdkSub, int sdkBuild,
		int dcmMajor, int dcmMinor, int dcmSub, int dcmBuild
		) {

		// The comparison is written as 0 != result but maps results to bools the same way as the
		// other getters.
		return (0 != ADP_Fusion2_HasDriverVersion(
				sdkMajor, sdkMinor, sdkSub, sdkBuild,
				dcmMajor, dcmMinor, dcmSub, dcmBuild));
	}

	/// <summary>
	/// frameID selects the source: 0 selects the Background set, and any other value, negative ones
	/// included, selects the Ref set.
	/// </summary>
	public static bool GetFrameInfo(
		int frameID,
		out int frameWidth, out int frameHeight, out double transmission,
		out double xMin, out double yMin, out double xMax, out double yMax) {

		// Every out parameter is zeroed first. This satisfies definite assignment, and when no
		// frame is available the caller gets all zeros, such as width 0 and height 0.
		bool haveFrameInfo = false;
		frameWidth = 0;
		frameHeight = 0;
		transmission = 0.0;
		xMin = 0.0;
		yMin = 0.0;
		xMax = 0.0;
		yMax = 0.0;

		if (frameID == 0) {
			// GetNextFrame is called before any of the Background getters, and the getters run
			// only when it reports a frame.
			haveFrameInfo = ADP_Fusion2_Background_GetNextFrame() == 0 ? false : true;

			if (haveFrameInfo) {
				frameWidth = ADP_Fusion2_Background_GetFrameWidth();
				frameHeight = ADP_Fusion2_Background_GetFrameHeight();
				transmission = ADP_Fusion2_Background_GetTransmission();
				xMin = ADP_Fusion2_Background_GetFrameBoundsXMin();
				yMin = ADP_Fusion2_Background_GetFrameBoundsYMin();
				xMax = ADP_Fusion2_Background_GetFrameBoundsXMax();
				yMax = ADP_Fusion2_Background_GetFrameBoundsYMax();
			}
		} else {
			// This branch is reached for frameID values such as 1 or -1, with the same
			// fetch-then-read order as the Background branch.
			haveFrameInfo = ADP_Fusion2_Ref_GetNextFrame() == 0 ? false : true;

			if (haveFrameInfo) {
				frameWidth = ADP_Fusion2_Ref_GetFrameWidth();
				frameHeight = ADP_Fusion2_Ref_GetFrameHeight();
				transmission = ADP_Fusion2_Ref_GetTransmission();
				xMin = ADP_Fusion2_Ref_GetFrameBoundsXMin();
				yMin = ADP_Fusion2_Ref_GetFrameBoundsYMin();
				xMax = ADP_Fusion2_Ref_GetFrameBoundsXMax();
				yMax = ADP_Fusion2_Ref_GetFrameBoundsYMax();
			}
		}

		// The result is true only when the chosen source's GetNextFrame returned nonzero.
		return haveFrameInfo;
	}
}
}

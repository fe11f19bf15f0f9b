/*
 * Wraps the native ADPFusion2 scanning engine for a Unity scene and pairs it with two
 * ScanRenderer2 views. StartFusion2Service points the engine's folders under persistentDataPath,
 * initializes it for a device type and builds two linked frame objects with frame ids 0 and 1.
 * Update is meant to be called every frame: it ticks the engine while the frames are not hidden
 * and no mesh is being built, polls an asynchronous mesh build, and asks each active renderer to
 * refresh its scan data. Scan-control methods record a ScanStates value next to the matching
 * engine call. Most other members pass straight through to ADPFusion2.
 */
using System;
using UnityEngine;
using System.Net.Sockets;
using System.IO;


namespace Syrevex
{
	public class Fusion2Service
	{
		public delegate void OnProcessedMeshEvent(ADPMesh mesh);

		/// <summary>
		/// Written by the scan-control methods; OFFLINE is the starting value and is set again by
		/// Update whenever the engine reports no connection.
		/// </summary>
		private enum ScanStates
		{
			PREVIEW = 0,
			SCANNING,
			PAUSED,
			COUNT_DOWN,
			MODEL_BUILDING,
			OFFLINE
		}

		ScanRenderer2 scanRendererBackground;
		ScanRenderer2 scanRendererRef;
		/// <summary>
		/// Counts the Update calls in which the background renderer's UpdateScanData returned true.
		/// </summary>
		int backgroundFrameCount = 0;
		/// <summary>
		/// Only ever set to true, in the first Update where the frames are not hidden; after that
		/// the background renderer's Show is not called again from Update.
		/// </summary>
		bool isShowingScan = false;
		bool isFusionStarted = false;
		bool scannerHibernating = false;

		string scannerType = string.Empty;

		public GameObject scannerBackgroundFrame;
		public GameObject scannerRefFrame;

		/// <summary>
		/// Seconds, measured with Time.realtimeSinceStartup, that StartScan keeps retrying
		/// ADPFusion2.StartScanning before giving up.
		/// </summary>
		public float scanStartTimeoutTime = 5.0f;

		private ADPFusion2.Target mTarget;
		private ADPFusion2.ObjectSize mObjectSize;
		/// <summary>
		/// Starts true so Update does not tick the engine before StartFusion2Service succeeds.
		/// </summary>
		private bool scannerIsHidden = true;
		private ScanStates scannerState = ScanStates.OFFLINE;
		private bool captureFrame = false;
		private byte[] capturedFrame;

		public bool ScannerStarted 
		{
			get { return isFusionStarted; }
		}

		public bool ScannerConnected
		{
			get { return ADPFusion2.IsConnected(); }
		}

		public Fusion2Service()
		{
		}

		/// <summary>
		/// Returns the result of ADPFusion2.Initialize. On failure no frame objects are created and
		/// isFusionStarted stays false, so Update does nothing.
		/// </summary>
		public bool StartFusion2Service(GameObject uiRoot, string deviceType)
		{
			bool isSuccess = false;
			scannerType = deviceType;

			// determine ADP write locations
			string workFolderPath = string.Empty;
			workFolderPath = Application.persistentDataPath + "/ScanData/";
			ADPFusion2.WorkingFolder = workFolderPath;
			ADPFusion2.CommonFolder = workFolderPath;
			ADPFusion2.RecordFolder = Path.Combine(workFolderPath, "Scans");

			// initialize scanning engine
			isSuccess = ADPFusion2.Initialize(scannerType);

			if (isSuccess)
			{
				scannerState = ScanStates.PREVIEW;

				Vector3 frameLocalPos = new Vector3(0, 0, 0);
				// The -1 y scale mirrors both frame objects vertically.
				Vector3 frameLocalScale = new Vector3(1, -1, 1);

				scannerBackgroundFrame = new GameObject("ScannerBackgroundFrame");
				scannerBackgroundFrame.layer = LayerMask.NameToLayer("UI");
				scanRendererBackground = scannerBackgroundFrame.AddComponent<ScanRenderer2>();
				scanRendererBackground.sortLayer = "Default";
				// The background renderer gets the lower sorting order of the two.
				scanRendererBackground.sortingOrder = -1;
				scannerBackgroundFrame.transform.localScale = frameLocalScale;
				scannerBackgroundFrame.transform.localPosition = frameLocalPos;
				scanRendererBackground.frameID = 0;

				scannerRefFrame = new GameObject("ScannerRefFrame");
				scannerRefFrame.layer = LayerMask.NameToLayer("UI");
				scanRendererRef = scannerRefFrame.AddComponent<ScanRenderer2>();
				scanRendererRef.sortLayer = "Default";
				scanRendererRef.sortingOrder = 0;
				scannerRefFrame.transform.localScale = frameLocalScale;
				scannerRefFrame.transform.localPosition = frameLocalPos;
				scanRendererRef.frameID = 1;

				// The frames start inactive while scannerIsHidden is cleared, so Update ticks the
				// engine but skips both renderers until Show or StartScan activates them.
				scannerBackgroundFrame.SetActive(false);
				scannerRefFrame.SetActive(false);

				// Each renderer is handed the other one, so the pair is linked in both directions.
				scanRendererBackground.SetOtherScanRenderer(scanRendererRef);
				scanRendererRef.SetOtherScanRenderer(scanRendererBackground);
				scannerIsHidden = false;

				isFusionStarted = true;
				isSuccess = true;
			}

			return isSuccess;
		}

		public string GetSerialNumber() 
		{
			return ADPFusion2.GetSerialNumber();
		}

		public string GetScanner()
		{
			return ADPFusion2.GetScanner();
		}

		/// <summary>
		/// The null checks let this run before StartFusion2Service has created the renderers.
		/// </summary>
		public void FlipScannerImages(bool value) {
			if (null != scanRendererBackground) {
				scanRendererBackground.FlipImage(value);
			}

			if (null != scanRendererRef) {
				scanRendererRef.FlipImage(value);
			}
		}

		public void ForceScanImageRectUpdate() {
			if (null != scanRendererRef) {
				scanRendererRef.ForceScanImageRectUpdate();
			}

			if (null != scanRendererBackground) {
				scanRendererBackground.ForceScanImageRectUpdate();
			}
		}

		public void ShutdownScanner()
		{
			UnityEngine.Object.Destroy(scannerBackgroundFrame);
			UnityEngine.Object.Destroy(scannerRefFrame);
			ADPFusion2.Shutdown();
		}

		public void Show()
		{
			// Only the background object is null-checked; both objects are created together in
			// StartFusion2Service.
			if (null != scannerBackgroundFrame)
			{
				scannerBackgroundFrame.SetActive(true);
				scannerBackgroundFrame.GetComponent<ScanRenderer2>().Show();
				scannerRefFrame.SetActive(true);
				scannerRefFrame.GetComponent<ScanRenderer2>().Show();

				scannerIsHidden = false;

				// Runs one Update right away so the renderers refresh without waiting for the next
				// frame.
				Update();
			}
		}

		public void Hide()
		{
			if (null != scannerBackgroundFrame)
			{
				scannerBackgroundFrame.SetActive(false);
				scannerBackgroundFrame.GetComponent<ScanRenderer2>().Hide();
				scannerRefFrame.SetActive(false);
				scannerRefFrame.GetComponent<ScanRenderer2>().Hide();

				scannerIsHidden = true;
			}
		}

		public bool HasDriverVersion(int sdkMajor, int sdkMinor, int sdkSub, int sdkBuild, int dcmMajor, int dcmMinor, int dcmSub, int dcmBuild)
		{
			return ADPFusion2.HasDriverVersion(sdkMajor, sdkMinor, sdkSub, sdkBuild, dcmMajor, dcmMinor, dcmSub, dcmBuild);
		}

		/// <summary>
		/// Blocks the caller until scanning starts or the timeout passes. If it never starts,
		/// scannerState is left unchanged and the ref renderer's Show is not called, even though
		/// its object is already active.
		/// </summary>
		public void StartScan()
		{
			
			float startTime = Time.realtimeSinceStartup;

			scannerBackgroundFrame.SetActive(true);
			scannerBackgroundFrame.GetComponent<ScanRenderer2>().Show();
			scannerRefFrame.SetActive(true);

			scannerIsHidden = false;

			ADPFusion2.RecordColorFrames(true);

			//Start frame
			captureFrame = true;	

			bool isSuccess = false;
			// Busy-waits without yielding, so with the default timeout a failed start stalls the
			// caller for about 5 seconds.
			while (!isSuccess) {
				//Exit loop if it could not start scanning
				if (Time.realtimeSinceStartup-startTime > scanStartTimeoutTime)
				{
					break;
				}

				isSuccess = ADPFusion2.StartScanning();
			}

			if (isSuccess) {
				ADPFusion2.ResetFaceCoverage();
				scannerRefFrame.GetComponent<ScanRenderer2>().Show();
				scannerState = ScanStates.SCANNING;
			}
		}

		public void PauseScan()
		{
			scannerState = ScanStates.PAUSED;
			ADPFusion2.PauseScanning();
		}

		public void ResumeScan()
		{
			scannerState = ScanStates.SCANNING;
			ADPFusion2.ResumeScanning();
		}

		public void CancelScan()
		{
			scannerState = ScanStates.PREVIEW;
			ADPFusion2.CancelScanning();
		}

		public bool IsTracking()
		{
			return ADPFusion2.IsTracking();
		}

		public bool IsScanning()
		{
			return ADPFusion2.IsScanning();
		}

		public bool CanScan()
		{
			bool canScan = false;
			canScan = ADPFusion2.GetCanScan();
			if (!canScan)
			{
				Debug.Log("WARNING:: GetCanScan returned false");
			}
			else
			{
				Debug.Log("INFO:: GetCanScan returned true");
			}
			return canScan;
		}

		public bool HasFocus()
		{
			bool hasFocus = false;
			hasFocus = ADPFusion2.GetHasFocus();
			if (!hasFocus)
			{
				Debug.Log("WARNING:: GetHasFocus returned false");
			}
			else
			{
				Debug.Log("INFO:: GetHasFocus returned true");
			}
			return hasFocus;
		}

		//Mesh processing
		public void BeginProcessMesh(OnProcessedMeshEvent callbackFunction)
		{
			scannerState = ScanStates.MODEL_BUILDING;
			MeshProcessedCallBackFunction = callbackFunction;
			if (!processingMesh)
			{
				ADPFusion2.CreateMesh_Start(50000, false);
				processingMesh = true;
			}
		}

		/// <summary>
		/// Polls the engine. Once the build completes it clears processingMesh, keeps the mesh and
		/// hands it to the stored callback.
		/// </summary>
		public void CheckProcessingMesh()
		{
			if (ADPFusion2.CreateMesh_IsCompleted())
			{
				processingMesh = false;
				mesh = ADPFusion2.CreateMesh_Finish();
				MeshProcessedCallBackFunction(mesh);
			}
		}

		public bool IsProcessingMesh()
		{
			return processingMesh;
		}


		//Scan limits
		public void SetBoxWidth(float boxWidth, float minBoxWidth)
		{
			ADPFusion2.SetBoxWidth(boxWidth, minBoxWidth);
		}

		public void SetBoxHeight(float boxHeight, float minBoxHeight)
		{
			ADPFusion2.SetBoxHeight(boxHeight, minBoxHeight);
		}

		public void SetBoxDepth(float boxDepth, float minBoxDepth)
		{
			ADPFusion2.SetBoxDepth(boxDepth, minBoxDepth);
		}

		public void SetBoxDistance(float distance)
		{
			ADPFusion2.SetBoxDistance(distance);
		}

		public void SetBoxOffsetScale(float widthScale, float heightScale, float depthScale)
		{
			ADPFusion2.SetBoxOffsetScale(widthScale, heightScale, depthScale);
		}

		//Scan settings
		public void SetVerticalAlignment(bool enabled)
		{
			ADPFusion2.SetVerticalAlignment(enabled);
		}

		public void SetAutofocus(bool autofocus)
		{
			ADPFusion2.SetAutofocus(autofocus);
		}

		public void SetTimedTextureMode()
		{
			ADPFusion2.SetTimedTextureMode();
		}

		public void SetGeomTextureMode()
		{
			ADPFusion2.SetGeomTextureMode();
		}

		public void SetVoxelResolution(ADPFusion2.Resolution resolution)
		{
			ADPFusion2.SetVoxelResolution(resolution);
		}

		/// <summary>
		/// The steps run in a fixed order: connection check, engine tick, mesh polling, first-time
		/// Show of the background, then the ref renderer refresh before the background refresh.
		/// Ticking is skipped while a mesh is being built.
		/// </summary>
		public void Update()
		{
			if (!ADPFusion2.IsConnected())
			{
				scannerState = ScanStates.OFFLINE;
			}

			if (isFusionStarted)
			{
				if (!scannerIsHidden && !processingMesh)
				{
					ADPFusion2.Tick();
				}

				if (processingMesh)
				{
					CheckProcessingMesh();
				}

				if (!isShowingScan && !scannerIsHidden)
				{
					isShowingScan = true;
					scannerBackgroundFrame.GetComponent<ScanRenderer2>().Show();
				}
				if (scannerRefFrame.activeSelf)
				{
					scanRendererRef.UpdateScanData();
				}
				if (scannerBackgroundFrame.activeSelf)
				{
					bool hasUpdated = scanRendererBackground.UpdateScanData();

					if (hasUpdated)
					{
						backgroundFrameCount++;
					}
				}

			}
		}

		private ADPMesh mesh;
		/// <summary>
		/// Public, so outside code can also change it. It is cleared when a build completes and by
		/// Hibernate.
		/// </summary>
		public bool processingMesh = false;

		private OnProcessedMeshEvent MeshProcessedCallBackFunction;

		public void SetTarget(ADPFusion2.Target target)
		{
			mTarget = target;
			ADPFusion2.SetTarget(mTarget);
		}
		public void SetObjectSize(ADPFusion2.ObjectSize objectSize)
		{
			mObjectSize = objectSize;
			ADPFusion2.SetObjectSize(mObjectSize);
		}

		/// <summary>
		/// Clearing isFusionStarted makes Update do nothing. Clearing processingMesh stops polling,
		/// so the callback of a build that is still running is never invoked.
		/// </summary>
		public void Hibernate()
		{
			ADPFusion2.Stop();
			scannerHibernating = true;
			isFusionStarted = false;
			processingMesh = false;
		}

		/// <summary>
		/// Does nothing if the service is already marked as started.
		/// </summary>
		public void Unhibernate()
		{
			if (!isFusionStarted)
			{
				ADPFusion2.Start();
				isFusionStarted = true;
				scannerHibernating = false;
			}
		}

		public bool IsHibernating()
		{
			return scannerHibernating;
		}

		public bool GetPortrait() {
			return ADPFusion2.GetPortrait();
		}

		/// <summary>
		/// Forwards the setting to the engine and to each renderer that exists.
		/// </summary>
		public void SetPortrait(bool value) {
			ADPFusion2.SetPortrait(value);
			if (null != scanRendererBackground) {
				scanRendererBackground.SetPortrait(value);
			}

			if (null != scanRendererRef) {
				scanRendererRef.SetPortrait(value);
			}
		}

		public bool GetTrackAssist() {
			return ADPFusion2.GetTrackAssist();
		}

		public void SetTrackAssist(bool value) {
			ADPFusion2.SetTrackAssist(value);
		}

		/// <summary>
		/// Returns false without querying the engine when no scanner is connected.
		/// </summary>
		public bool GetTrackAssistActive() {

			bool value = false;
			if (ADPFusion2.IsConnected())
			{
				value = ADPFusion2.GetTrackAssistActive();
			}
			return value;
		}

		public bool GetRequestStop() {
			return ADPFusion2.GetRequestStop();
		}

		public bool GetBrightnessCorrection() {
			return ADPFusion2.GetBrightnessCorrection();
		}

		public void SetBrightnessCorrection(bool value) {
			ADPFusion2.SetBrightnessCorrection(value);
		}

		public bool GetColor() {
			return ADPFusion2.GetColor();
		}

		public void SetColor(bool value) {
			ADPFusion2.SetColor(value);
		}

		public bool GetDriverValid() {
			return ADPFusion2.GetDriverValid();
		}

		public bool GetIsScanningTooFast() {
			return ADPFusion2.GetIsScanningTooFast();
		}
	}

}

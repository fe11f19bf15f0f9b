/*
 * Runs a desktop 3D scanning app: it starts the install and settings service, connects a scanner
 * once install finishes, builds the orbit camera that views the scanned mesh, and forwards scan,
 * mesh and settings requests. The constructor creates the service object and registers
 * InstallComplete. That callback connects the scanner, creates the GeometryService and its mesh
 * object, then builds the camera, so most mesh and camera methods assume it has already run.
 * Settings live in the shared senseInfo record: each setter writes a field, persists it with
 * UpdateIniFile and, if a scanner is connected, pushes the value to it. Update must be called each
 * frame; it drives geometry and scanner updates and drops and reconnects a scanner that loses its
 * connection.
 */
using UnityEngine;
using System.Collections.Generic;

using Syrevex;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

public class ScanApplication
{
	/// <summary>
	/// Set by BeginProcessMesh and invoked by OnProcessedMesh with whether the finished mesh had
	/// any vertices.
	/// </summary>
	private OnReadyMeshEvent MeshReadyCallBackFunction;
	private GameObject mOrbitCamera = null;
    private OrbitCamera mOrbitCameraScript = null;
    private UnityEngine.Camera mCameraScript = null;
    private ThumbnailImage mThumbnailImageScript = null;
	/// <summary>
	/// Null whenever no scanner is connected; scan methods check it, Update drops it on disconnect,
	/// and ConnectScanner replaces it.
	/// </summary>
	private Fusion2Service mScanner = null;
	
	// this shouldn't be necessary, but there is a timing issue with callbacks from native code that requires it
	private bool mPendingHide = false;

	private GeometryService mGeometry;
	/// <summary>
	/// Read and cleared by Update; when true, the next Update asks the mesh's GroupedMeshHelper to
	/// recompute its center.
	/// </summary>
	private bool mSetUPMesh = false;
	private ADPMesh adpMesh;
	private GameObject mUnityMesh;
	/// <summary>
	/// Used both as the orthographic size and as the orbit distance, at camera creation and on
	/// every OrbitCameraReset.
	/// </summary>
	private float defaultCamDistance = 0.12f;
	/// <summary>
	/// Set only at the end of InstallComplete, after the scanner attempt, the geometry service and
	/// the camera exist.
	/// </summary>
	private bool mInstallComplete = false;
    /// <summary>
    /// Shared settings record from the install service; getters read it, and setters change a field
    /// and then call UpdateIniFile.
    /// </summary>
    public SenseInfo    senseInfo;   
    public SketchfabInfo sketchfabInfo; 
    private WireframeRendering wireframeRendering;
    public GameObject lightRig;    
	
    /// <summary>
    /// Stored as an int in senseInfo.settingsInfo.displayStyle, so the numeric values of these
    /// members are part of the saved settings.
    /// </summary>
    public enum RenderingStates
    {
        NORMAL = 0,
        FLAT_SHADED,
        WIREFRAME,
    }

    private string versionNumber = "";
    private string productName = "";
    private string scannerType = "";
    /// <summary>
    /// Filled by GetInstalledScanner for recognized camera types and left unchanged when the type
    /// is unknown.
    /// </summary>
    private double scanDistance = 0;
	
	
	
	private bool scannerFound = false;
    /// <summary>
    /// Set when Update drops a disconnected scanner. While it is true and mScanner is null, Update
    /// calls ConnectScanner every frame, and only a successful connection clears it.
    /// </summary>
    private bool mReconnectToScanner = false;
    private GameObject uiRoot = null;
    /// <summary>
    /// Maximizes the window, then starts the service whose install callback does the rest of the
    /// setup, so no scanner is connected yet when the constructor returns.
    /// </summary>
    public ScanApplication(GameObject uiRootObject)
	{
        WindowUtils winUtils = new WindowUtils();
        winUtils.MaximizeApplicationWindow();

        uiRoot = uiRootObject;

        StartADPByPlatform();   
        LoadSSLTrustStore();
	}

    /// <summary>
    /// Loads a certificate text asset from Resources and adds every certificate it holds to the
    /// current user's Root store; if the asset is missing, it only logs.
    /// </summary>
    public void LoadSSLTrustStore()
    {        
        //Find the Resource against its designated path
        //The certificate is not a prefab. Its a UTF-8 Certificate
        //You can load the cert as an asset and feed its bytes 
        //to the importer.
        TextAsset cert = Resources.Load<TextAsset>("GoDaddy_TrustCertificate");

        if (cert != null)
        {            
            //Load the raw UTF-8Encoded Certificate into a certificate Collection
            X509Certificate2Collection certCollection = new X509Certificate2Collection();
            // If the bytes cannot be parsed, Import throws and the store is never opened.
            certCollection.Import(cert.bytes);

            //Get/Load the System.security.cryptography Root store/location
            X509Store store = new X509Store(StoreName.Root, StoreLocation.CurrentUser);
            // ReadWrite access is needed for AddRange, and the store is closed again after the
            // add.
            store.Open(OpenFlags.ReadWrite);

            //check for null and then add all certs in the collection to the Root location
            if (certCollection != null && store != null)
            {                
                store.AddRange(certCollection);
                Debug.Log("SSL Trust Store Updated");
            }
            else
            {
                Debug.Log("SSL Trust Store Failed to Update");
            }
            store.Close();
        }
        else
        {
            Debug.Log("SSL Trust Store failed to load trust certificate from resources");
        }
    }

    // true == pass, false == fail
    private bool activationCheckPassed = false;
    /// <summary>
    /// Update clears this when it drops a disconnected scanner, so after a reconnect the check has
    /// to pass again.
    /// </summary>
    public void SetActivationCheck(bool passed)
    {
        activationCheckPassed = passed;
    }
    public bool GetActivationCheck()
    {
        return activationCheckPassed;
    }

    // for the .MSI update Client
    private bool updateManagerCheckComplete = false;
    public void SetUpdateManagerCheckComplete(bool complete)
    {
        updateManagerCheckComplete = complete;
    }
    public bool GetUpdateManagerCheckComplete()
    {
        return updateManagerCheckComplete;
    }
    private bool scanAppShuttingDown = false;
    public bool IsScanAppShuttingDown() { return scanAppShuttingDown; }
    /// <summary>
    /// Shuts the scanner down but keeps mScanner set; callers read IsScanAppShuttingDown to learn
    /// that the app is closing.
    /// </summary>
    public void Shutdown()
    {
        if (mScanner != null)
            mScanner.ShutdownScanner();
        scanAppShuttingDown = true;
    }
    private string brandID = "INTEL";
    /// <summary>
    /// Bounds of the last mesh the camera recentered on, as min x, y, z then max x, y, z. All -1
    /// means no mesh since the last OrbitCameraReset.
    /// </summary>
    private float[] previousBounds = new float[] { -1, -1, -1, -1, -1, -1 };
    /// <summary>
    /// The GameObject name must match the one IsPrintInstalled and LaunchPrint look up with
    /// GameObject.Find. InstallComplete runs later as the service's install-complete callback.
    /// </summary>
    private void StartADPByPlatform()
    {
        GameObject senseObject = new GameObject("ADPServiceInitializer");
        winInstall = senseObject.AddComponent<ADPServiceWin>();
        senseInfo = winInstall.GetSenseInfo();      // Gets a reference    
        sketchfabInfo = winInstall.GetSketchfabInfo();
        winInstall.SetInstallCompleteCallBack(InstallComplete);
    }

    public string GetVersionNumber() { return versionNumber; }
    public string GetProductName() { return productName; }
    public string GetScannerType() { return scannerType; }
    /// <summary>
    /// Zero until a recognized camera type has been detected.
    /// </summary>
    public double GetScanDistance() { return scanDistance; }

    /// <summary>
    /// Saving the target first means a scanner connected later also gets it, since ConnectScanner
    /// reads the target from settings.
    /// </summary>
    public void SetTarget(ADPFusion2.Target target)
    {
        senseInfo.settingsInfo.target = (int)target;
        UpdateIniFile();

        if (mScanner != null)
            mScanner.SetTarget(target);
    }

    /// <summary>
    /// Casts the stored int back to the enum without a range check.
    /// </summary>
    public ADPFusion2.Target GetTarget()
    {
        return (ADPFusion2.Target)senseInfo.settingsInfo.target;
    }

    public void SetObjectSize(ADPFusion2.ObjectSize objectSize)
    {
        senseInfo.settingsInfo.objectSize = (int)objectSize;
        UpdateIniFile(); 
        if (mScanner != null)
            mScanner.SetObjectSize(objectSize);
    }

    public ADPFusion2.ObjectSize GetObjectSize()
    {
        return (ADPFusion2.ObjectSize)senseInfo.settingsInfo.objectSize;
    }

    /// <summary>
    /// Looks the service up by GameObject name instead of using the winInstall field, and returns
    /// false if the object or its component is gone.
    /// </summary>
    public bool IsPrintInstalled()
    {
        GameObject senseObject = GameObject.Find("ADPServiceInitializer");
        if (senseObject)
        {
            ADPServiceWin winInstall = senseObject.GetComponent<ADPServiceWin>();
            if (winInstall)
                return winInstall.IsPrintInstalled();
        }
        return false;
    }

    public enum LaunchPrintResult
    {    	
    	Success = 0,
        NotFound,
        Error
    }
    /// <summary>
    /// Returns Error, not NotFound, when the service object or its component cannot be found;
    /// NotFound can only come from the service itself.
    /// </summary>
    public LaunchPrintResult LaunchPrint(string filename, string options)
    {
        GameObject senseObject = GameObject.Find("ADPServiceInitializer");
        if (senseObject)
        {
            ADPServiceWin winInstall = senseObject.GetComponent<ADPServiceWin>();
            if (winInstall)
                return winInstall.LaunchPrint(filename, options);
        }
        return LaunchPrintResult.Error;
    }

    /// <summary>
    /// NORMAL and FLAT_SHADED both turn wireframe off here. A stored int outside the enum matches
    /// no case and leaves wireframe as it was. Needs wireframeRendering, which GetOrbitCamera
    /// creates.
    /// </summary>
    public void SetRenderingMode(RenderingStates renderingState)
    {
        senseInfo.settingsInfo.displayStyle = (int)renderingState;
        UpdateIniFile();

        switch (renderingState)
        {
            case RenderingStates.NORMAL:
                wireframeRendering.SetWireframeRendering(false);
                break;
            case RenderingStates.FLAT_SHADED:
                wireframeRendering.SetWireframeRendering(false);
                break;
            case RenderingStates.WIREFRAME:
                wireframeRendering.SetWireframeRendering(true);
                break;
        }        
    }

    public RenderingStates GetRenderingMode()
    {
        return (RenderingStates)senseInfo.settingsInfo.displayStyle;
    }

    public bool GetStartVideoOnStartupFlag()
    {            
        return senseInfo.applicationInfo.showIntroVideo;
    }
    public void SetStartVideoOnStartupFlag(bool showVideo)
    {
        senseInfo.applicationInfo.showIntroVideo = showVideo;
        UpdateIniFile();
    }

    public int GetLastScanTip()
    {
        return senseInfo.applicationInfo.lastScanTip;
    }
    public void SetLastScanTip(int lastTipNum)
    {
        senseInfo.applicationInfo.lastScanTip = lastTipNum;
        UpdateIniFile();
    }

    /// <summary>
    /// Reports false before InstallComplete has created the geometry service.
    /// </summary>
    public bool IsFileDirty()
    {
        if (mGeometry != null)
            return mGeometry.MeshIsDirty();
        else
            return false;
    }
    /// <summary>
    /// Needs the geometry service created by InstallComplete.
    /// </summary>
    public void SetMeshDirty(bool dirtyFlag)
    {
        mGeometry.SetMeshDirty(dirtyFlag);
    }


    /// <summary>
    /// Window titles are replaced only when the current title contains this text.
    /// </summary>
    private string currentTitleContains = "Sense";
    
    public string GetAppBranding()
    {
        return brandID;
    }

    private string appTitleHandheld = "Northwind Sense™";
    private string appTitleIntel = "Sense™ for Intel® RealSense™";
    /// <summary>
    /// Each of the two IDs tested first sets its own title and brandID, and the second also saves
    /// previousActivation. Any other value, including the empty string ConnectScanner passes on
    /// failure, falls back to the handheld title and ID if previousActivation was ever saved, and
    /// to the default brand otherwise.
    /// </summary>
    public void SetAppBranding(string brand)
    {
        WindowUtils winUtils = new WindowUtils();
        System.IntPtr windowHandle = winUtils.GetAppWindowHandle();
        string windowTitle = winUtils.GetWindowTitle(windowHandle);

        if (brand == "INTEL")
        {
            if (windowTitle.Contains(currentTitleContains))
                winUtils.ChangeWindowTitle(windowHandle, appTitleIntel);

            brandID = "INTEL";
        }
        else if (brand == "3DS")
        {
            if (windowTitle.Contains(currentTitleContains))
                winUtils.ChangeWindowTitle(windowHandle, appTitleHandheld);

            brandID = "3DS";
            senseInfo.settingsInfo.previousActivation = true;
            UpdateIniFile();
        }
        else if (senseInfo.settingsInfo.previousActivation)
        {
            if (windowTitle.Contains(currentTitleContains))
                winUtils.ChangeWindowTitle(windowHandle, appTitleHandheld);

            brandID = "3DS";
        }
        else
        {
            if (windowTitle.Contains(currentTitleContains))
                winUtils.ChangeWindowTitle(windowHandle, appTitleIntel);
            brandID = "INTEL";
        }
    }

    /// <summary>
    /// Order matters here. ConnectScanner runs first, then the geometry service is created, whose
    /// mesh object GetOrbitCamera targets. The camera comes next, because its WireframeRendering
    /// component is what SetRenderingMode uses.
    /// </summary>
    public void InstallComplete() {
        Debug.Log("InstallComplete started");
        ConnectScanner();
        mGeometry = new GeometryService();
        mUnityMesh = mGeometry.GetScannedMeshObject();
		GetOrbitCamera();
        mInstallComplete = true;

        SetRenderingMode( (RenderingStates)senseInfo.settingsInfo.displayStyle );

        Debug.Log("InstallComplete finished");
    }


    /// <summary>
    /// Only ConnectScanner changes this; Update does not clear it when a scanner drops.
    /// </summary>
    public bool ScannerFound()
    {
        return scannerFound;
    }

    /// <summary>
    /// Maps the camera type string reported by the scanner to scannerType, productName and
    /// scanDistance. An unknown or empty type leaves both strings empty, which ConnectScanner
    /// treats as no scanner. Depends on mScanner already being set, because ScannerGetScanner
    /// returns empty when it is null.
    /// </summary>
    public void GetInstalledScanner()
    {
        string cameraType = ScannerGetScanner();
        Debug.Log("ScanApplication::GetInstalledScanner cameraType = " + cameraType);

        // F200/F200, R200/DS4, etc
        scannerType = string.Empty;
        productName = string.Empty;
        // These are independent checks against one string, so at most one of them matches.
        if (     cameraType == "DS4")            
        {
            scannerType = "DS4";
            productName = "R200";
            scanDistance = System.Convert.ToDouble("0.5");            
        }
        if (     cameraType == "IVCAM")            
        {
            scannerType = "PXC";
            productName = "F200";
            scanDistance = System.Convert.ToDouble("0.22");
        }
        if (     cameraType == "IVCAM15")           
        {
            scannerType = "IVCAM15";
            productName = "F250";
            scanDistance = System.Convert.ToDouble("0.22");
        }
        if (cameraType == "LRS-IVCAM15")
        {
            scannerType = "LRS-IVCAM15";
            productName = "F250";
            scanDistance = System.Convert.ToDouble("0.22");
        }
        if (cameraType == "Carmine")
        {
            scannerType = "Carmine";
            productName = "PRIMESENSE";
            scanDistance = System.Convert.ToDouble("0.22");
        }

        Debug.Log("ScanApplication::GetInstalledScanner scannerType = " + scannerType);
        Debug.Log("ScanApplication::GetInstalledScanner productName = " + productName);
        Debug.Log("ScanApplication::GetInstalledScanner scanDistance = " + scanDistance);
    }

    /// <summary>
    /// Builds a new Fusion2Service before anything else, because GetInstalledScanner queries it for
    /// the camera type.
    /// </summary>
    public bool ConnectScanner()
    {
        bool connected = false;

        mScanner = new Fusion2Service();

        GetInstalledScanner();

        this.versionNumber = winInstall.GetVersionNumber();

        if (scannerType == string.Empty)            
            Debug.Log("InstallComplete - Trying to Start Fusion: scannerType = No Attached Scanner Found" );
        else
            Debug.Log("InstallComplete - Trying to Start Fusion: scannerType = " + scannerType );
            

        // With an empty type, connected stays false and the service is never started.
        if (!string.IsNullOrEmpty(scannerType) )
        {
            // F200/F200, R200/DS4, etc
            if ( mScanner.StartFusion2Service(uiRoot, scannerType) )
                connected = true;
            else
                connected = false;           
        }
                

        // On success, the saved settings are pushed to the new scanner: image flip, autofocus from
        // objectRecognition, color from advancedTracking, brightness, resolution, target, object
        // size, per-product portrait and track assist.
        if (connected)
        {
            SetScannerImageDirection();

            mScanner.SetAutofocus(senseInfo.settingsInfo.objectRecognition);
            mScanner.SetColor(senseInfo.settingsInfo.advancedTracking);
            mScanner.SetBrightnessCorrection(senseInfo.settingsInfo.brightnessCorrection);


            // Stored ints are cast straight to the scanner enums.
            mScanner.SetVoxelResolution((ADPFusion2.Resolution)senseInfo.settingsInfo.resolution);

            mScanner.SetTarget((ADPFusion2.Target)senseInfo.settingsInfo.target);
            mScanner.SetObjectSize((ADPFusion2.ObjectSize)senseInfo.settingsInfo.objectSize);

            // sets the scanner board for orientation
            Debug.Log("InstallComplete: setting the scanner orientation");
            // Only four product names have a stored portrait flag; any other name skips
            // SetPortrait.
            if (productName == "F200")
            {
                mScanner.SetPortrait(senseInfo.settingsInfo.portraitF200);
            }
            else if (productName == "R200")
            {            
                mScanner.SetPortrait(senseInfo.settingsInfo.portraitR200);
            }
            else if (productName == "F250")
            {
                mScanner.SetPortrait(senseInfo.settingsInfo.portraitF250);
            }
            else if (productName == "PRIMESENSE")
            {
                mScanner.SetPortrait(senseInfo.settingsInfo.portraitPrimeSense);
            }            
            
            mScanner.SetTrackAssist(senseInfo.settingsInfo.trackAssist);

            ScanForceImageRectUpdate();

            Debug.Log("InstallComplete - Scanner Initialziation Succeded");
            scannerFound = true;    
            mReconnectToScanner = false;

            // Only do activation check if a scanner has been found
            if (! string.IsNullOrEmpty(productName))
                Activation.Instance.ActivationCheck();         

            // Applies a ScanHide that arrived while no scanner existed.
            if (mPendingHide) {
                ScanHide();
            }
        }
        else
        {
            // Dropping the service turns every Scan method into a no-op until a later connection,
            // and the branding then falls back through SetAppBranding(string.Empty).
            mScanner = null;
            Debug.Log("InstallComplete - Scanner Initialziation Failed");

            scannerFound = false;
            SetAppBranding(string.Empty);
        }
        return connected;
    }

    /// <summary>
    /// The PXC type flips images and the other three listed types do not; Carmine and unknown types
    /// get no call.
    /// </summary>
    void SetScannerImageDirection()
    {
        if (mScanner != null)
        {
            if (scannerType == "DS4")            
                mScanner.FlipScannerImages(false);            
            else if (scannerType == "PXC")            
                mScanner.FlipScannerImages(true);            
            else if (scannerType == "IVCAM15")            
                mScanner.FlipScannerImages(false);
            else if (scannerType == "LRS-IVCAM15")
                mScanner.FlipScannerImages(false);
        }
    }
	public bool IsInstallComplete()
	{
		return mInstallComplete;
	}

    /// <summary>
    /// Set in StartADPByPlatform during construction; ConnectScanner, UpdateIniFile and
    /// UpdateSIniFile depend on it.
    /// </summary>
    private ADPServiceWin winInstall;

	/// <summary>
	/// Creates the camera once and returns the cached object afterwards. Needs mUnityMesh, so it
	/// must run after the geometry service has been created.
	/// </summary>
	public GameObject GetOrbitCamera() 
	{ 
		if (mOrbitCamera==null) {
            mOrbitCamera = new GameObject("3DCamera");
            mOrbitCamera.tag = "MainCamera";

            //set position and rotation
            Quaternion camrot = Quaternion.identity;
            camrot.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
            mOrbitCamera.transform.rotation = camrot;


            mCameraScript = mOrbitCamera.AddComponent<UnityEngine.Camera>();
            
            wireframeRendering = mOrbitCamera.AddComponent<WireframeRendering>();
            mThumbnailImageScript = mOrbitCamera.AddComponent<ThumbnailImage>();

            // For an orthographic camera, orthographicSize is half the view height in world units,
            // so 0.12 shows 0.24 units top to bottom. The negative near plane keeps geometry
            // slightly behind the camera position visible.
            mCameraScript.orthographic = true;
		    mCameraScript.clearFlags = CameraClearFlags.Color;
            mCameraScript.orthographicSize = defaultCamDistance;
		    mCameraScript.nearClipPlane = -4;
		    mCameraScript.farClipPlane = 1000;
            mCameraScript.depth = -1;
		    // Draws only these four built-in layers; objects on any other layer, including Unity's
		    // built-in UI layer, are not drawn by this camera.
		    mCameraScript.cullingMask = (1 << LayerMask.NameToLayer("Default")) 
			    | (1 << LayerMask.NameToLayer("TransparentFX")) 
			    | (1 << LayerMask.NameToLayer("Ignore Raycast"))
			    | (1 << LayerMask.NameToLayer("Water"));
            mCameraScript.backgroundColor = Color.white;
            mCameraScript.useOcclusionCulling = false;          

            //orbit controller			
            mOrbitCameraScript = mOrbitCamera.AddComponent<OrbitCamera>();
			
			// set defaults for the orbit script
            mOrbitCameraScript.distance = defaultCamDistance;
            mOrbitCameraScript.target = mUnityMesh.transform;

            // Parenting the light rig to the camera makes the lights turn with the orbit.
            GameObject senseLights = GameObject.Find("SenseLights");
            if (senseLights != null)
            {
                senseLights.transform.parent = mOrbitCamera.transform;
            }

		}
		return mOrbitCamera;
	}
	
	public GameObject GetUnityMesh() 
	{
		return mUnityMesh;
	}
	
	public ADPMesh GetADPMesh()
	{
		return adpMesh;
	}
	
	/// <summary>
	/// These orbit helpers assume GetOrbitCamera has run, and each one fetches the OrbitCamera
	/// component on every call.
	/// </summary>
	public void OrbitCameraShow()
	{
        mOrbitCamera.SetActive( true );

        mOrbitCamera.GetComponent<OrbitCamera>().enabled = true;
	}
	public void OrbitCameraHide()
	{
        mOrbitCamera.SetActive( false );

        mOrbitCamera.GetComponent<OrbitCamera>().enabled = false;
    }
    public void OrbitCameraEnable()
    {
        mOrbitCamera.GetComponent<OrbitCamera>().enabled = true;
    }
    public void OrbitCameraDisable()
    {        
        mOrbitCamera.GetComponent<OrbitCamera>().enabled = false;
    }	
	public void OrbitCameraIgnorePrimaryInput()
	{
		mOrbitCamera.GetComponent<OrbitCamera>().respondToPrimary = false;
	}
	public void OrbitCameraRespondToPrimaryInput()
	{
		mOrbitCamera.GetComponent<OrbitCamera>().respondToPrimary = true;
	}
	public bool OrbitCameraProcessingInput 
	{
		get
		{
            return mOrbitCamera.GetComponent<OrbitCamera>().HasActiveInput;
		}
	}
	public void UICameraProcessMouseInput()
	{
		mOrbitCamera.GetComponent<OrbitCamera>().UICameraProcessMouseInput();
	}
	public void UICameraProcessTouchInput()
	{
		mOrbitCamera.GetComponent<OrbitCamera>().UICameraProcessTouchInput();
	}
	
	/// <summary>
	/// Resetting previousBounds to -1 makes the next mesh in CreateUnityMeshFromADPMesh compare
	/// against the sentinel box, which usually triggers a recenter.
	/// </summary>
	public void OrbitCameraReset()
	{
        previousBounds[0] = previousBounds[1] = previousBounds[2] = previousBounds[3] = previousBounds[4] = previousBounds[5] = -1;
        mOrbitCameraScript.Reset();
        mCameraScript.orthographicSize = defaultCamDistance;
        mOrbitCameraScript.distance = defaultCamDistance;
        
        //set position and rotation
        Quaternion camrot = Quaternion.identity;
        camrot.eulerAngles = new Vector3(0.0f, 0.0f, 0.0f);
        mOrbitCamera.transform.rotation = camrot;
	}

    /// <summary>
    /// Without an orbit script, the pointer counts as over a UI element.
    /// </summary>
    public bool PointerIsOverUIElement()
    {
        if (null != mOrbitCameraScript)
        {
            return mOrbitCameraScript.PointerIsOverUIElement();
        }
        else
        {
            return true;
        }
    }

	/// <summary>
	/// Call once per frame. A centering request is sent for a pending mesh, then the geometry
	/// service and the scanner are updated, or a dropped scanner is reconnected.
	/// </summary>
	public void Update()
	{
		if (mSetUPMesh) {
			if (mUnityMesh != null) {
				GroupedMeshHelper mhelper = mUnityMesh.GetComponent<GroupedMeshHelper>();
				if (mhelper) {
					mhelper.RequestCenterUpdate();
				}
            }
            // Cleared whether or not the mesh had a helper, so each request is made at most once.
            mSetUPMesh = false;
        }
        
        if (mGeometry != null)
            mGeometry.Update();


        if (mScanner != null)
        {
            // A scanner counts as lost only when it is disconnected and not finishing a mesh; a
            // hibernating scanner is left alone.
            if (!mScanner.ScannerConnected && !mScanner.IsProcessingMesh())
            {
				if (!mScanner.IsHibernating()) {
					mScanner.ShutdownScanner();
					mScanner = null;
					// On the next frame, the else-if branch below starts reconnecting.
					mReconnectToScanner = true;
                    SetActivationCheck(false);
                }
            }
            else
                mScanner.Update();
        }
        else if (mReconnectToScanner)
        {
            ConnectScanner();                  
        }
    }
	
	/// <summary>
	/// True when f1 and f2 differ by less than baseRange in either direction. The epsilon test only
	/// matters when baseRange is at or below epsilon, as with zero-size bounds. Example: f1 = 0.3,
	/// f2 = 0.0 and baseRange 0.7 give a difference of 0.3, which counts as close.
	/// </summary>
	private bool areClose(float f1, float f2, float baseRange, float epsilon = 1e-07f) {
		float v = f1 - f2;
		if ((v < epsilon) && (v > -epsilon))
			return true;

		if ((v < (baseRange)) && (v > -(baseRange))) {
			return true;
		}
		return false;
	}
	
	/// <summary>
	/// Compares two six-value boxes: each min and max coordinate may move by less than 70% of the
	/// larger box's extent on that axis. Example: widths 1.0 and 0.8 give a range of 0.7, so min x
	/// values of 0.0 and 0.5 are close, while 0.0 and 0.8 are not.
	/// </summary>
	private bool areBoundsClose(float[] b1, float[] b2) {
		float wb1 = b1[3] - b1[0];
		float hb1 = b1[4] - b1[1];
		float db1 = b1[5] - b1[2];
		
		float wb2 = b2[3] - b2[0];
		float hb2 = b2[4] - b2[1];
		float db2 = b2[5] - b2[2];
		
		float bigw = (wb1 > wb2) ? wb1 : wb2;
		float bigh = (hb1 > hb2) ? hb1 : hb2;
		float bigd = (db1 > db2) ? db1 : db2;
		
		float rangew = 0.7f * bigw;
		float rangeh = 0.7f * bigh;
		float ranged = 0.7f * bigd;
		return areClose(b1[0], b2[0], rangew) && areClose(b1[1], b2[1], rangeh) 
			&& areClose(b1[2], b2[2], ranged) && areClose(b1[3], b2[3], rangew)
			&& areClose(b1[4], b2[4], rangeh) && areClose(b1[5], b2[5], ranged);
	}

    /// <summary>
    /// Converts the mesh into mUnityMesh and gives its bounds to the orbit script. It recenters
    /// only if the new box is far from previousBounds or no longer visible. Example: after a reset
    /// previousBounds is all -1, and a box from 0 to 0.2 on each axis gives ranges of 0.14 while
    /// min x differs by 1, which forces a recenter.
    /// </summary>
    public void CreateUnityMeshFromADPMesh(ADPMesh mesh)
    {
        mGeometry.CreateUnityMeshFromADPMesh(mesh, mUnityMesh);
        adpMesh = mesh;

        float[] b = new float[6];
        mesh.GetBoundingBox(b);
        Vector3 minBound = new Vector3(b[0], b[1], b[2]);
        Vector3 maxBound = new Vector3(b[3], b[4], b[5]);

        mOrbitCameraScript.SetBounds(minBound, maxBound, mUnityMesh.transform);

        // if new mesh is "within range" of old mesh, don't recenter
        if (!areBoundsClose(b, previousBounds) || !(mOrbitCameraScript.IsBoundsVisible()))
        {
            mOrbitCameraScript.Recenter();        
            // previousBounds changes only on a recenter, so later meshes are compared with the
            // last box the camera recentered on, not the last mesh shown.
            previousBounds = b;
        }

        // Enforces the saved texture setting on every newly converted mesh.
        if (!IsTextureVisible())
        {
            Utilities.removeTextures(mUnityMesh);
        }

    }
	
	/// <summary>
	/// fileName is resolved inside the documents folder plus the relative extension path. A freshly
	/// loaded mesh matches its file, so the dirty flag is cleared afterwards.
	/// </summary>
	public void LoadMesh(string fileName)
	{
		// prepare Orbit Camera for a new mesh
		OrbitCameraReset();        


        string mydocpath = DirectoryMapper.GetDocumentsFolder();          
        string relativeSenseDirectory = DirectoryMapper.GetSenseDocumentExtensionPath();
        string fullSenseDirectory = mydocpath + relativeSenseDirectory;

        ADPMesh sense_mesh = mGeometry.LoadADPMesh(fileName, fullSenseDirectory);
        
		CreateUnityMeshFromADPMesh(sense_mesh);
		SetMeshDirty(false);
	}
	
	/// <summary>
	/// The thumbnail is a 564 by 360 PNG written next to the model, so saving scans\cup.obj writes
	/// scans\cup_thumbnail.png. It is skipped when there is no thumbnail component, which is the
	/// case before GetOrbitCamera has run.
	/// </summary>
	public void SaveMesh(string fileName, int units)
	{
        mGeometry.SaveADPMesh(fileName, units);

        if (mThumbnailImageScript != null)
        {
            string filenameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(fileName);
            string directoryName = System.IO.Path.GetDirectoryName(fileName);

            // add _thumbnail to the end of the filename, so it doesn't conflict
            // with the original model's name
            string thumbnailFilename = directoryName + "\\" + filenameWithoutExtension + "_thumbnail.png";

            mThumbnailImageScript.CreateThumbnailImage(thumbnailFilename, 564, 360);
        }
    }
    public void SaveMeshWithoutThumbnail(string fileName, int units)
    {
        mGeometry.SaveADPMesh(fileName, units);        
    }

    public void SaveRotatedMesh(string fileName, int units)
    {
        mGeometry.SaveRotatedMesh(fileName, units);
    }

    public void SaveMeshForPrinting(string fileName, int units)
    {
        mGeometry.SaveMeshForPrinting(fileName, units);
    }

    /// <summary>
    /// selectedFile is a name relative to the documents folder plus extension path. From there it
    /// deletes the model, its .mtl, the textures that GetAllTextureFileNames lists, and the
    /// _thumbnail.png.
    /// </summary>
    public void DeleteMesh(string selectedFile)
    {
        string mydocpath = DirectoryMapper.GetDocumentsFolder();
        string relativeSenseDirectory = DirectoryMapper.GetSenseDocumentExtensionPath();
        string fullSenseDirectory = mydocpath + relativeSenseDirectory;

        string fileNameWithoutExtension = Utilities.GetFileNameWithoutExtension(selectedFile);


        // Delete the File
        string fullFilePath = fullSenseDirectory + "/" + selectedFile;

        // Delete materials
        string fullMtlPath = fullSenseDirectory + "/" + fileNameWithoutExtension + ".mtl";

        // Delete the jpgs
        
        List<string> textureFilenames = Utilities.GetAllTextureFileNames(ref fullMtlPath, fullFilePath);
        // Texture names are collected before any file is deleted. fullMtlPath is passed by ref, so
        // the .mtl deleted below is whatever path that call leaves in the variable.
        foreach (string textureFilename in textureFilenames)
        {
            string textureFullpath = fullSenseDirectory + "/" + textureFilename;
            Utilities.DeleteFile(textureFullpath);
        }

        
        // Delete the thumbnail
        string thumbnailFullpath = fullSenseDirectory+ "/" + fileNameWithoutExtension + "_thumbnail.png";


        // The model, .mtl and thumbnail are deleted after all textures.
        Utilities.DeleteFile(fullFilePath);
        Utilities.DeleteFile(fullMtlPath);
        Utilities.DeleteFile(thumbnailFullpath);

    }
	
	/// <summary>
	/// False without a scanner; otherwise the scanner decides.
	/// </summary>
	public bool CanScan()
	{
        if (mScanner == null) {
			return false;
        }
        return mScanner.CanScan();
	}
	
	/// <summary>
	/// Uses the same condition Update uses to drop a scanner, so it reports false for a scanner
	/// about to be dropped.
	/// </summary>
	public bool HasScanner()
	{
        if (mScanner == null)
            return false;

		if (!mScanner.ScannerConnected && !mScanner.IsProcessingMesh()) {
			return false;
		}
		return true;
    }

    public bool ScannerDriverUpToDate()
    {
        bool upToDate = false;
        if (mScanner != null)
        {
            upToDate = mScanner.GetDriverValid();
        }
        return upToDate;
    }

    public string ScannerGetSerialNumber()
    {
        string serialNumber = string.Empty;
        if (mScanner != null)
        {
            serialNumber = mScanner.GetSerialNumber();
        }
        return serialNumber;
    }

    public string ScannerGetScanner()
    {
        string scanner = string.Empty;
        if (mScanner != null)
        {
            scanner = mScanner.GetScanner();
        }
        return scanner;
    }

	/// <summary>
	/// The mesh is cleared and the camera reset even when scanning cannot start. A scan starts only
	/// with focus and a valid driver, and the return value says whether it did.
	/// </summary>
	public bool ScanStart()
	{
        bool scanning = false;

        mGeometry.ClearMeshData();
        OrbitCameraReset();

        if ( ScanHasFocus() && ScannerDriverUpToDate() && mScanner != null)
        {
            mScanner.StartScan();
            scanning = true;
        }

        return scanning;
	}

    /// <summary>
    /// Clears geometry, cancels the running scan and shows the scanner view again.
    /// </summary>
    public void ScanRestart()
    {
        mGeometry.ClearMeshData();
        if (mScanner != null)
        {
            mScanner.CancelScan();
            mScanner.Show();
        }
    }
	public void ScanPause()
	{
        if (mScanner != null)
        {
            mScanner.PauseScan();
        }
    }

    public void ScanResume()
    {
        if (mScanner != null)
        {
            mScanner.ResumeScan();
        }
    }

    public void ScanCancel()
	{
        if (mScanner != null)
        {
            mScanner.CancelScan();
        }
    }

    /// <summary>
    /// Clearing mPendingHide cancels a hide that was requested before the scanner existed.
    /// </summary>
    public void ScanShow()
    {
        mPendingHide = false;
        if (mScanner != null)
        {           
            mScanner.Unhibernate();
            mScanner.Show();
        }
    }

    /// <summary>
    /// With no scanner, the request is stored so ConnectScanner hides the scanner once it connects.
    /// </summary>
    public void ScanHide()
    {
        if (mScanner != null)
        {            
            mPendingHide = false;
            mScanner.Hide();
            mScanner.Hibernate();
        }
        else
            mPendingHide = true;
    }

    public bool ScanIsHibernating()
    {
        bool hibernate = false;
        if (mScanner != null)
        {
            hibernate = mScanner.IsHibernating();
        }
        return hibernate;
    }

    public bool ScanIsTracking()
    {
        bool tracking = false;
        if (mScanner != null)
        {
            tracking = mScanner.IsTracking();
        }
        return tracking;
    }

	public bool ScanHasFocus()
	{
        bool focus = false;
        if (mScanner != null)
        {
            focus = mScanner.HasFocus();
        }
        return focus;
    }

    public bool ScanIsScanning()
    {
        bool scanning = false;
        if (mScanner != null)
        {
            scanning = mScanner.IsScanning();
        }
        return scanning;
    }

    public void ScanSetBoxWidth(float boxWidth, float minBoxWidth)
    {
        if (mScanner != null)
        {
            mScanner.SetBoxWidth(boxWidth,minBoxWidth);
        }

    }

    public void ScanSetBoxHeight(float boxHeight, float minBoxHeight)
    {
        if (mScanner != null)
        {
            mScanner.SetBoxHeight(boxHeight, minBoxHeight);
        }

    }
    public void ScanSetBoxDepth(float boxDepth, float minBoxDepth)
    {
        if (mScanner != null)
        {
            mScanner.SetBoxDepth(boxDepth,minBoxDepth);
        }
    }

    public void ScanSetBoxDistance(float distance)
    {
        if (mScanner != null)
        {
            mScanner.SetBoxDistance(distance);
        }
    }

    public void ScanSetBoxOffsetScale(float widthScale, float heightScale, float depthScale)
    {
        if (mScanner != null)
        {
            mScanner.SetBoxOffsetScale(widthScale, heightScale, depthScale);
        }
    }

    public void ScanSetVerticalAlignment(bool enabled)
    {
        if (mScanner != null)
        {
            mScanner.SetVerticalAlignment(enabled);
        }
    }

    public void ScanSetAutofocus(bool autofocus)
    {
        if (mScanner != null)
        {
            mScanner.SetAutofocus(autofocus);
        }
    }

    public void ScanSetTimedTextureMode()
    {
        if (mScanner != null)
        {
            mScanner.SetTimedTextureMode();
        }
    }

    public void ScanSetGeomTextureMode()
    {
        if (mScanner != null)
        {
            mScanner.SetGeomTextureMode();
        }
    }

    /// <summary>
    /// The resolution is saved before it is applied, so ConnectScanner can reapply it after a
    /// reconnect.
    /// </summary>
    public void ScanSetVoxelResolution(ADPFusion2.Resolution resolution)
    {
        senseInfo.settingsInfo.resolution = (int)resolution;
        UpdateIniFile();

        if (mScanner != null)
        {
            mScanner.SetVoxelResolution(resolution);
        }
    }

    /// <summary>
    /// Returns the saved value, whether or not a scanner is connected.
    /// </summary>
    public int ScanGetVoxelResolution()
    {
        return senseInfo.settingsInfo.resolution;
    }

    public void ScanTargetRingEnable()
    {
        senseInfo.settingsInfo.targetRing = true;
        UpdateIniFile();
    }

    public void ScanTargetRingDisable()
    {
        senseInfo.settingsInfo.targetRing = false;
        UpdateIniFile();
    }

    public bool IsShowHelpCenterEnabled()
    {
        return senseInfo.settingsInfo.showHelpCenter;
    }

    public void ShowHelpCenterEnable()
    {
        senseInfo.settingsInfo.showHelpCenter = true;
        UpdateIniFile();
    }

    public void ShowHelpCenterDisable()
    {
        senseInfo.settingsInfo.showHelpCenter = false;
        UpdateIniFile();
    }

    /// <summary>
    /// Portrait is stored per product; an unknown or empty productName returns false.
    /// </summary>
    public bool ScanGetPortrait()
    {
        Debug.Log("ScanGetPortrait:");
        bool retVal = false;
        if (productName == "F200")
        {
            retVal = senseInfo.settingsInfo.portraitF200;
            Debug.Log("ScanGetPortrait: retVal = senseInfo.settingsInfo.portraitF200 = " + retVal);
        }
        else if (productName == "R200")
        {
            retVal = senseInfo.settingsInfo.portraitR200;
            Debug.Log("ScanGetPortrait: retVal = senseInfo.settingsInfo.portraitR200 = " + retVal);
        }
        else if (productName == "F250")
        {
            retVal = senseInfo.settingsInfo.portraitF250;
            Debug.Log("ScanGetPortrait: retVal = senseInfo.settingsInfo.portraitF250 = " + retVal);
        }
        else if (productName == "PRIMESENSE")
        {
            retVal = senseInfo.settingsInfo.portraitPrimeSense;
            Debug.Log("ScanGetPortrait: retVal = senseInfo.settingsInfo.portraitPrimeSense = " + retVal);
        }
        return retVal;
    }

    /// <summary>
    /// For an unknown product nothing is stored, but the settings are still saved and the value
    /// still goes to the scanner. The image rect is then refreshed for the new orientation.
    /// </summary>
    public void ScanSetPortrait(bool value)
    {
        Debug.Log("ScanSetPortrait:");
        if (productName == "F200")
        {
            senseInfo.settingsInfo.portraitF200 = value;
            Debug.Log("ScanSetPortrait: senseInfo.settingsInfo.portraitF200 = " + value);
        }
        else if (productName == "R200")
        {
            senseInfo.settingsInfo.portraitR200 = value;
            Debug.Log("ScanSetPortrait: senseInfo.settingsInfo.portraitR200 = " + value);
        }
        else if (productName == "F250")
        {
            senseInfo.settingsInfo.portraitF250 = value;
            Debug.Log("ScanSetPortrait: senseInfo.settingsInfo.portraitF250 = " + value);
        }
        else if (productName == "PRIMESENSE")
        {
            senseInfo.settingsInfo.portraitPrimeSense = value;
            Debug.Log("ScanSetPortrait: senseInfo.settingsInfo.portraitPrimeSense = " + value);
        }
        UpdateIniFile();

        if (mScanner != null)
            mScanner.SetPortrait(value);

        ScanForceImageRectUpdate();
    }
	
	// geometry validation as a whole
	public bool ScanGetDriverValid()
	{
        bool driverValid = false;
        if (mScanner != null)
        {
            driverValid = mScanner.GetDriverValid();
        }

        return driverValid;
	}
	
	// Checks for "Scanning too fast" feature
	public bool ScanIsScanningTooFast() 
    {
        bool retVal = false;

        if (mScanner != null)
        {

            retVal = mScanner.GetIsScanningTooFast();
        }

        return retVal;
    }
    	
	public bool IsTargetRingEnabled()
	{
		return senseInfo.settingsInfo.targetRing;
	}

    public bool IsBrightnessCorrectionEnabled()
    {
        return senseInfo.settingsInfo.brightnessCorrection;
    }

    public bool IsColorScanFillEnabled()
    {
        return senseInfo.settingsInfo.colorScanFill;
    }

    public bool IsCountdownTimerEnabled()
    {
        // Countdown flags are stored per product; unknown products read false.
        bool retVal = false;

        if (productName == "F200")
        {
            retVal = senseInfo.settingsInfo.showCountdownTimerF200;
        }
        else if (productName == "R200")
        {
            retVal = senseInfo.settingsInfo.showCountdownTimerR200;
        }
        else if (productName == "F250")
        {
            retVal = senseInfo.settingsInfo.showCountdownTimerF250;
        }
        else if (productName == "PRIMESENSE")
        {
            retVal = senseInfo.settingsInfo.showCountdownTimerPrimeSense;
        }

        return retVal;
    }

    public void ScanCountdownTimerEnable()
    {
        if (productName == "F200")
        {
            senseInfo.settingsInfo.showCountdownTimerF200 = true;
        }
        else if (productName == "R200")
        {
            senseInfo.settingsInfo.showCountdownTimerR200 = true;
        }
        else if (productName == "F250")
        {
            senseInfo.settingsInfo.showCountdownTimerF250 = true;
        }
        else if (productName == "PRIMESENSE")
        {
            senseInfo.settingsInfo.showCountdownTimerPrimeSense = true;
        }

        UpdateIniFile();
    }

    public void ScanCountdownTimerDisable()
    {
        if (productName == "F200")
        {
            senseInfo.settingsInfo.showCountdownTimerF200 = false;
        }
        else if (productName == "R200")
        {
            senseInfo.settingsInfo.showCountdownTimerR200 = false;
        }
        else if (productName == "F250")
        {
            senseInfo.settingsInfo.showCountdownTimerF250 = false;
        }
        else if (productName == "PRIMESENSE")
        {
            senseInfo.settingsInfo.showCountdownTimerPrimeSense = false;
        }
        UpdateIniFile();
    }

    /// <summary>
    /// Defaults to 5 when productName matches none of the four products, for example when no
    /// scanner was found.
    /// </summary>
    public int GetCountDownTimeDuration()
    {
        int retVal = 5;
        if (productName == "F200")
        {
            retVal = senseInfo.settingsInfo.countdownTimeF200;
        }
        else if (productName == "R200")
        {
            retVal = senseInfo.settingsInfo.countdownTimeR200;
        }
        else if (productName == "F250")
        {
            retVal = senseInfo.settingsInfo.countdownTimeF250;
        }
        else if (productName == "PRIMESENSE")
        {
            retVal = senseInfo.settingsInfo.countdownTimePrimeSense;
        }

        return retVal;
    }

    /// <summary>
    /// Unknown products store nothing, but the settings file is still written.
    /// </summary>
    public void SetCountDownTimeDuration(int TimeDuration)
    {
        if (productName == "F200")
        {
            senseInfo.settingsInfo.countdownTimeF200 = TimeDuration;
        }
        else if (productName == "R200")
        {
            senseInfo.settingsInfo.countdownTimeR200 = TimeDuration;
        }
        else if (productName == "F250")
        {
            senseInfo.settingsInfo.countdownTimeF250 = TimeDuration;
        }
        else if (productName == "PRIMESENSE")
        {
            senseInfo.settingsInfo.countdownTimePrimeSense = TimeDuration;
        }
        UpdateIniFile();
    }


    public bool IsTrackAssistEnabled()
    {
        return senseInfo.settingsInfo.trackAssist;
    }

    public bool IsAdvancedTrackingEnabled()
    {   
        return senseInfo.settingsInfo.advancedTracking;
    }

    /// <summary>
    /// Advanced tracking and color scan fill both drive SetColor, so whichever changed last sets
    /// the scanner's color mode until ConnectScanner reapplies advancedTracking.
    /// </summary>
    public void ScanAdvancedTrackingEnable()
    {
        senseInfo.settingsInfo.advancedTracking = true;
        UpdateIniFile();
        
        if (mScanner != null)
        {
            mScanner.SetColor(true);
        }
    }

    public void ScanAdvancedTrackingDisable()
    {
        senseInfo.settingsInfo.advancedTracking = false;
        UpdateIniFile();

        if (mScanner != null)
        {
            mScanner.SetColor(false);
        }
    }

    public void ScanTrackAssistEnable()
    {
        senseInfo.settingsInfo.trackAssist = true;
        UpdateIniFile();

        if (mScanner != null)
        {
            mScanner.SetTrackAssist(true);
        }
    }
    public void ScanTrackAssistDisable()
    {
        senseInfo.settingsInfo.trackAssist = false;
        UpdateIniFile();

        if (mScanner != null)
        {
            mScanner.SetTrackAssist(false);
        }
    }

     public bool ScanIsTrackAssistActive()
    {
        bool bRetVal = false;
        if (mScanner != null)
        {
            bRetVal = mScanner.GetTrackAssistActive();
        }
        return bRetVal;
    }

    public void ScanBrightnessCorrectionEnable()
    {
        senseInfo.settingsInfo.brightnessCorrection = true;
        UpdateIniFile();

        if (mScanner != null)
        {
            mScanner.SetBrightnessCorrection(true);
        }
    }
    public void ScanBrightnessCorrectionDisable()
    {
        senseInfo.settingsInfo.brightnessCorrection = false;
        UpdateIniFile();
        
        if (mScanner != null)
        {        
            mScanner.SetBrightnessCorrection(false);
        }
    }

    /// <summary>
    /// Shares SetColor with advanced tracking; on reconnect the scanner gets the advancedTracking
    /// value, not colorScanFill.
    /// </summary>
    public void ScanColorScanFillEnable()
    {
        senseInfo.settingsInfo.colorScanFill = true;
        UpdateIniFile();

        if (mScanner != null)
        {
            mScanner.SetColor(true);
        }
    }

    public void ScanColorScanFillDisable()
    {
        senseInfo.settingsInfo.colorScanFill = false;
        UpdateIniFile();

        if (mScanner != null)
        {
            mScanner.SetColor(false);
        }
    }

    /// <summary>
    /// Object recognition is applied through the scanner's autofocus setting, the same way
    /// ConnectScanner applies it.
    /// </summary>
    public void ScanObjectRecognitionEnable()
    {
        senseInfo.settingsInfo.objectRecognition = true;
        UpdateIniFile();

        if (mScanner != null)
        {
            mScanner.SetAutofocus(true);
        }
    }
    public void ScanObjectRecognitionDisable()
    {
        senseInfo.settingsInfo.objectRecognition = false;
        UpdateIniFile();

        if (mScanner != null)
        {
            mScanner.SetAutofocus(false);
        }
    }

    // Image Capture Feature Calls
    public bool ScanUserShouldHoldStill()
    {
        // Returns the scanner's stop request only when the image-capture prompt is enabled;
        // otherwise it is always false.
        bool retVal = false;

        if (mScanner != null && senseInfo.settingsInfo.promptForImageCapture)       
        {            
            retVal = mScanner.GetRequestStop();
        }

        return retVal;
    }

    public void ScanImagePromptEnable()
    {
        senseInfo.settingsInfo.promptForImageCapture = true;
        UpdateIniFile();
    }
    public void ScanImagePromptDisable()
    {
        senseInfo.settingsInfo.promptForImageCapture = false;
        UpdateIniFile();
    }
    public bool IsImagePromptEnabled()
    {        
        return senseInfo.settingsInfo.promptForImageCapture;
    }

    /// <summary>
    /// Called after a connection and after a portrait change; without a scanner it does nothing.
    /// </summary>
    public void ScanForceImageRectUpdate()
    {
        

        if (mScanner != null)
        {
            mScanner.ForceScanImageRectUpdate();
        }
    }

    public bool IsObjectRecognitionEnabled()
    {
        return senseInfo.settingsInfo.objectRecognition;
    }

    /// <summary>
    /// The setting is saved even when no mesh exists, and CreateUnityMeshFromADPMesh reads it for
    /// meshes built later.
    /// </summary>
    public void ShowTextures()
    {
        senseInfo.settingsInfo.displayTextures = true;
        UpdateIniFile();

        if (mUnityMesh != null)
        {
            Utilities.restoreTextures(mUnityMesh);
        }
    }

    public void HideTextures()
    {
        senseInfo.settingsInfo.displayTextures = false;
        UpdateIniFile();

        if (mUnityMesh != null)
        {
            Utilities.removeTextures(mUnityMesh);
        }
    }

    public bool IsTextureVisible()
    {
        return senseInfo.settingsInfo.displayTextures;
    }

	public void MeshClearData()
	{
		mGeometry.ClearMeshData();
	}

    /// <summary>
    /// A null or vertex-free mesh leaves the current Unity mesh as it was and reports false. A real
    /// mesh is converted, marked dirty because it is unsaved, and reported true.
    /// MeshReadyCallBackFunction must have been set by BeginProcessMesh.
    /// </summary>
    public void OnProcessedMesh(ADPMesh mesh)
    {
        bool meshExist = false;
        if ((mesh != null)
            && (mesh.GetNumVertices() > 0))
        {
            CreateUnityMeshFromADPMesh(mesh);
            SetMeshDirty(true);
            meshExist = true;
        }
        MeshReadyCallBackFunction(meshExist);
    }

    /// <summary>
    /// Resets the camera, hides the scanner view and starts mesh processing, with the result
    /// arriving through OnProcessedMesh. With no scanner, processing never starts, so nothing here
    /// leads to the callback.
    /// </summary>
    public void BeginProcessMesh(OnReadyMeshEvent callbackFunction)
    {
        OrbitCameraReset();

        MeshReadyCallBackFunction = callbackFunction;
        if (mScanner != null)
            mScanner.Hide();
        if (mScanner != null)
        {
            mScanner.BeginProcessMesh(OnProcessedMesh);
        }
    }


    /// <summary>
    /// Persists the shared senseInfo through the install service; every settings setter calls it
    /// right after changing a field.
    /// </summary>
    public void UpdateIniFile()
    {
        winInstall.UpdateIniFile();
    }
    public void UpdateSIniFile()
    {
        winInstall.UpdateSIniFile();
    }

	/// <summary>
	/// meshExist is true only when OnProcessedMesh received a mesh with at least one vertex.
	/// </summary>
	public delegate void OnReadyMeshEvent(bool meshExist);
}

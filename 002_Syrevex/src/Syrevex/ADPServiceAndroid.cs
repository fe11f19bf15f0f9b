using System;
using System.Runtime.InteropServices;
using System.Collections;

namespace Syrevex
{
	/// <summary>
	/// Installs first-run assets and starts the native engine. Readiness is three flags that
	/// CheckInstall polls once per frame.
	/// </summary>
	public class ADPServiceAndroid : UnityEngine.MonoBehaviour
	{
		#region Private Variables
		/// <summary>
		/// Invoked once, from CheckInstall, after all three flags are true. It must be set by then,
		/// or the call throws NullReferenceException.
		/// </summary>
		OnInstallCompleteEvent InstallCompleteCallBackFunction;
		private bool isInstalled = false;
		private bool contentCopied = false;
		private bool geoFilesCopied = false;
		private bool adpInitialized = false;
		#endregion


		#region Public Variables
		public SenseInfo senseInfo;
		#endregion

		public delegate void OnInstallCompleteEvent();


		#region Private Functions
		/// <summary>
		/// CharSet.Unicode marshals the path as UTF-16. It is called once, from InitializeAndroid,
		/// with the adp folder under persistentDataPath.
		/// </summary>
		[System.Runtime.InteropServices.DllImport ("UnityADP", EntryPoint = "UnityADP_Initialize", CharSet = System.Runtime.InteropServices.CharSet.Unicode, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		static extern int UnityADP_Initialize(string path);

		/// <summary>
		/// Returns a pointer to a native ANSI string, which must be read with
		/// Marshal.PtrToStringAnsi.
		/// </summary>
		[System.Runtime.InteropServices.DllImport ("UnityADP", EntryPoint = "UnityADP_GetError", CharSet = System.Runtime.InteropServices.CharSet.Ansi, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		static extern System.IntPtr UnityADP_GetError();

		/// <summary>
		/// Names are relative to StreamingAssets and are reused unchanged as file names in the
		/// documents folder, so the layout stays flat.
		/// </summary>
		private string[] fileList = new string [] {
			"Cheese_Plate.obj", 
			"Cheese_Plate.mtl",
			"Cheese_PlateImagem1.png", 
			"Cheese_Plate_thumbnail.png",
			"Birdhouse.obj", 
			"Birdhouse.mtl",
			"BirdhouseImage1.png", 
			"BirdhouseImagem1.png", 
			"BirdhouseImage2.png", 
			"BirdhouseImagem2.png", 
			"Birdhouse_thumbnail.png",
			"Statue.obj", 
			"Statue.mtl",
			"StatueImagem1.png", 
			"StatueImagem2.png", 
			"Statue_thumbnail.png",
			"Shell.obj", 
			"Shell.mtl",
			"Shell_thumbnail.png", 
			"ShellImagem1.png"
		};

		/// <summary>
		/// Paths keep their adp/ and adp/platform/ prefixes at the destination, so
		/// CreateDirectories must create those two folders first. An entry in any other subfolder
		/// needs its own directory created.
		/// </summary>
		private string[] geoList = new string [] {
			"adp/platform.geoapp",
			"adp/cppcmpv3.geocomp",
			"adp/platform/libxml2.geocomp",
			"adp/platform/aligncmp.geocomp",
			"adp/platform/coreutility.geocomp",
			"adp/platform/curve.geocomp",
			"adp/platform/curvesetcmp.geocomp",
			"adp/platform/datamodelcmp.geocomp",
			"adp/platform/featurescmp.geocomp",
			"adp/platform/fileiocmp.geocomp",
			"adp/platform/geofeature.geocomp",
			"adp/platform/geoisdklite.geocomp",
			"adp/platform/geoselection.geocomp",
			"adp/platform/geosurfacing.geocomp",
			"adp/platform/griddedpointscmp.geocomp",
			"adp/platform/holefiller.geocomp",
			"adp/platform/imagecmp.geocomp",
			"adp/platform/imageio.geocomp",
			"adp/platform/mathcmp.geocomp",
			"adp/platform/meshcmp.geocomp",
			"adp/platform/pointscmp.geocomp",
			"adp/platform/pointscore.geocomp",
			"adp/platform/pointsdata.geocomp",
			"adp/platform/pointsmod.geocomp",
			"adp/platform/voxels.geocomp",
			"adp/platform/voxelscmp.geocomp",
			"adp/platform/fusioncmp.geocomp",
			"adp/platform/fusion.geocomp",
			"adp/platform/fusionapp.geocomp",
			"adp/platform/fusioncpu.geocomp",
			"adp/platform/fusiontexture.geocomp",
			"adp/platform/fusionmemory.geocomp",
			"adp/platform/fusioninterop.geocomp",
			"adp/platform/poisson613.geocomp"
		};

		/// <summary>
		/// Sets the function called when the install is complete.
		/// </summary>
		/// <param name="callbackFunction">The callback function.</param>
		public void SetInstallCompleteCallBack(OnInstallCompleteEvent callbackFunction)
		{
			InstallCompleteCallBackFunction = callbackFunction;
		}

		/// <summary>
		/// First run is decided only by whether SenseInfo.xml exists; its content is not checked
		/// here.
		/// </summary>
		public void Awake()
		{
			// Initialize ADP environment for Android. Copy appropriate content and files to appropriate locations.

			senseInfo = new SenseInfo();
					
			// If SenseInfo.xml is not present, all content and ADP files are copied.
			isInstalled = DoesIniFileExist();
			// On first run both copy coroutines run interleaved, each yielding while its current
			// file loads.
			if(!isInstalled)
			{
				contentCopied = false;
				geoFilesCopied = false;
				// Coroutines are started by name, so renaming CopyGeoComps, CopyContent,
				// InitializeAndroid or CheckInstall breaks these calls at runtime, not at compile
				// time.
				StartCoroutine("CopyGeoComps");
				StartCoroutine("CopyContent");
			}
			else
			{
				// This path must match the one used in DoesIniFileExist, CreateIniFile and
				// UpdateIniFile.
				string sensePath = UnityEngine.Application.persistentDataPath + "/system/"; 
				string xmlPath = sensePath + "SenseInfo.xml";
				senseInfo.ReadXML(xmlPath);

				// required file sets are there, set flags.
				contentCopied = true;
				geoFilesCopied = true;
			}
			// Started on both paths. It waits for geoFilesCopied, so on later launches it
			// initializes on its first frame.
			StartCoroutine("InitializeAndroid");
		}

		public void Start()
		{
			// Runs after every Awake in the scene. The callback is needed no earlier than the
			// following frame.
			StartCoroutine("CheckInstall");
		}

		/// <summary>
		/// Gets the sense info.
		/// </summary>
		/// <returns>The sense info.</returns>
		public SenseInfo GetSenseInfo()
		{
			return senseInfo;
		}
		public void Initialize()
		{
			
		}

		/// <summary>
		/// Checks the install.
		/// </summary>
		/// <returns>The install.</returns>
		public IEnumerator CheckInstall()
		{
			bool allRequirementsMet = false;

			// The loop always yields at least once, even when all flags are already set, so the
			// callback never runs in the same frame as Start.
			while(!allRequirementsMet)
			{
				// This method is looping until content is copied, geo files are copied and ADP is initialized.
				allRequirementsMet = contentCopied && geoFilesCopied && adpInitialized;
				yield return null;
			}

			// SenseInfo.xml marks the install as done, so it is written once everything is copied.
			if(!isInstalled)
			{
				CreateIniFile();
			}

			// Call the calling class callback function to indicate install is complete.
			InstallCompleteCallBackFunction();
			yield break;
		}

		/// <summary>
		/// Does the ini file exist.
		/// </summary>
		/// <returns><c>true</c>, if ini file exist was doesed, <c>false</c> otherwise.</returns>
		public bool DoesIniFileExist()
		{
			bool returnValue = false;			
			string sensePath = UnityEngine.Application.persistentDataPath + "/system/";
			string xmlPath = sensePath + "SenseInfo.xml";
			if(System.IO.File.Exists(xmlPath))
			{
				returnValue = true;
			}
			return(returnValue);
		}

		/// <summary>
		/// Creates the ini file.
		/// </summary>
		public void CreateIniFile()
		{
			string sensePath = UnityEngine.Application.persistentDataPath + "/system/";
			string xmlPath = sensePath + "SenseInfo.xml";

			// The directory must exist before WriteXML can create the file.
			Utilities.CreateDirectory(sensePath);
			senseInfo.WriteXML(xmlPath);
		}

		
		/// <summary>
		/// Updates the ini file.
		/// </summary>
		public void UpdateIniFile()
		{
			string sensePath = UnityEngine.Application.persistentDataPath + "/system/"; 
			string xmlPath = sensePath + "SenseInfo.xml";
			senseInfo.WriteXML(xmlPath);
		}

		private void CreateDirectories()
		{
			// Create ADP folders on device or desktop.
			if (!System.IO.File.Exists(UnityEngine.Application.persistentDataPath + "/adp"))
			{
				// Directory.CreateDirectory also creates missing parents and does not fail when
				// the directory already exists.
				System.IO.Directory.CreateDirectory(UnityEngine.Application.persistentDataPath + "/adp");
			}
			
			if (!System.IO.File.Exists(UnityEngine.Application.persistentDataPath + "/adp/platform"))
			{
				System.IO.Directory.CreateDirectory(UnityEngine.Application.persistentDataPath + "/adp/platform");
			}
		}

		/// <summary>
		/// Async Coroutine  to copy all content into storage. It is executed when app is run for the first time.
		/// </summary>
		/// <returns></returns>
		public IEnumerator CopyContent()
		{
			// Use the same locations on the device and desktop. Save and document folders are described in: 
			// https://developer.apple.com/library/ios/documentation/FileManagement/Conceptual/FileSystemProgrammingGuide/FileSystemOverview/FileSystemOverview.html#//apple_ref/doc/uid/TP40010672-CH2-SW1
			// A utility function was created to return the api path needed to read/write from/to the document folder - 
			string docsFolder = DirectoryMapper.GetDocumentsFolder();
			// It should be used to prefix all paths and create the content path for both Android and desktop.
			string senseDocFolder = docsFolder + "/Example Vendor/Sense for Intel RealSense";
			
			Utilities.CreateDirectory(senseDocFolder);

			// Files are fetched one after another. On Android, StreamingAssets lives inside the
			// APK, so it is read through WWW rather than System.IO.
			foreach(string file in fileList)
			{
				// This filePath is utilized to access file from StreamingAssets folder within the app
				string filePath = UnityEngine.Application.streamingAssetsPath + "/" + file;
				
				// Use the WWW class to get the contents of the file specified
				UnityEngine.WWW fileWWW = new UnityEngine.WWW(filePath);
				
				// If we are accessing files in streaming assets, we need a yield return statement
				// to run asynchronously and relinquish control back to the system periodically
				while(!fileWWW.isDone)
				{
					yield return null;
				}

				// We create an additional extract path to place our file in on the device.
				string extractPath = senseDocFolder + "/" + file;
				
				// the WWW class has retrieved our object as binary data and stored it in bytes.
				System.IO.File.WriteAllBytes(extractPath, fileWWW.bytes);
			}

			// indicates we are done copying the required files from assets to the filder where they can be read. This is used by the Calling class to determine if we are ready
			// to proceed with other tasks. Checking java plugin for sense and component installation would involve a wrap to access android api.
			contentCopied = true;

			yield break;
		}


		/// <summary>
		/// Copies the geo comps. Executed when app is run for the first time to copy required geo* files on Android to persistent memory.
		/// </summary>
		/// <returns>The geo comps.</returns>
		public IEnumerator CopyGeoComps()
		{
			CreateDirectories();
			foreach(string geoFile in geoList)
			{
				// This filePath is utilized to access file from StreamingAssets folder within the app
				string filePath = UnityEngine.Application.streamingAssetsPath + "/" + geoFile;
				
				// Use the WWW class to get the contents of the file specified
				UnityEngine.WWW fileWWW = new UnityEngine.WWW(filePath);
				
				// If we are accessing files in streaming assets, we need a yield return statement
				// to run asynchronously and relinquish control back to the system periodically
				while(!fileWWW.isDone)
				{
					yield return null;
				}
				
				// We create an additional extract path to place our file in on the device.
				string extractPath = UnityEngine.Application.persistentDataPath + "/" + geoFile;
				
				// the WWW class has retrieved our object as binary data and stored it in bytes.
				System.IO.File.WriteAllBytes(extractPath, fileWWW.bytes);
			}
			
			// We are done
			geoFilesCopied = true;

			yield break;
		}

		/// <summary>
		/// Must not run before the components are on disk, because the engine loads them from the
		/// adp folder.
		/// </summary>
		public IEnumerator InitializeAndroid()
		{
			while(!geoFilesCopied)
			{
				yield return null;
			}
			// Additional initialization required on Android.
			adpInitialized = UnityADP_Initialize(UnityEngine.Application.persistentDataPath + "/adp") != 0;
			yield break;
		}
		#endregion

		public bool IsPrintInstalled()
		{
			// Always false in this class.
			return false;
		}

		public enum LaunchPrintResult
		{
			Success,
			NotFound,
			Error
		}

		public LaunchPrintResult LaunchPrint(string filename, string options)
		{
			// Always Error in this class, whatever the arguments.
			return LaunchPrintResult.Error;
		}
	}
}

using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;

namespace Syrevex
{
	/// <summary>
	/// Desktop start-up: creates the data folders, reads (or first writes) the settings files and
	/// starts the native engine. The install-complete callback fires once, after Start.
	/// </summary>
	public class ADPServiceWin : UnityEngine.MonoBehaviour
	{
		#region Private Variables
		OnInstallCompleteEvent InstallCompleteCallBackFunction;
		private bool adpInitialized = false;
		#endregion

		#region Public Variables
		public SenseInfo senseInfo;
		public SketchfabInfo sketchfabInfo;
		#endregion

		public delegate void OnInstallCompleteEvent();

		[DllImport ("UnityADP", EntryPoint = "UnityADP_Initialize", CharSet = CharSet.Unicode, CallingConvention = CallingConvention.Cdecl)]
		static extern int UnityADP_Initialize(string path);

		[DllImport ("UnityADP", EntryPoint = "UnityADP_GetError", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.Cdecl)]
		static extern IntPtr UnityADP_GetError();

		private string SystemPath
		{
			get { return UnityEngine.Application.persistentDataPath + "/system/"; }
		}

		/// <summary>
		/// Sets the function called when the install is complete.
		/// </summary>
		public void SetInstallCompleteCallBack(OnInstallCompleteEvent callbackFunction)
		{
			InstallCompleteCallBackFunction = callbackFunction;
		}

		public void Awake()
		{
			// Folders the application writes to without creating them.
			Utilities.CreateDirectory(SystemPath);
			Utilities.CreateDirectory(DirectoryMapper.GetDocumentsFolder() + DirectoryMapper.GetSenseDocumentExtensionPath());

			// Settings are read at once: the caller uses them right after AddComponent.
			senseInfo = new SenseInfo();
			if (File.Exists(SystemPath + "SenseInfo.xml"))
				senseInfo.ReadXML(SystemPath + "SenseInfo.xml");
			else
				UpdateIniFile();

			sketchfabInfo = new SketchfabInfo();
			if (File.Exists(SystemPath + "SketchfabInfo.xml"))
				sketchfabInfo.ReadXML(SystemPath + "SketchfabInfo.xml");
			else
				UpdateSIniFile();

			string adpPath = UnityEngine.Application.persistentDataPath + "/adp";
			Utilities.CreateDirectory(adpPath);
			adpInitialized = UnityADP_Initialize(adpPath) != 0;
			if (!adpInitialized)
			{
				UnityEngine.Debug.LogError("ADPServiceWin: UnityADP_Initialize failed: " + InteropUtility.FromNativeAnsiToString(UnityADP_GetError()));
			}
		}

		public void Start()
		{
			StartCoroutine(CheckInstall());
		}

		/// <summary>
		/// Yields at least once, so the callback never runs in the frame of Start.
		/// </summary>
		public IEnumerator CheckInstall()
		{
			do
			{
				yield return null;
			} while (!adpInitialized);

			if (InstallCompleteCallBackFunction != null)
			{
				InstallCompleteCallBackFunction();
			}
		}

		public SenseInfo GetSenseInfo()
		{
			return senseInfo;
		}

		public SketchfabInfo GetSketchfabInfo()
		{
			return sketchfabInfo;
		}

		public string GetVersionNumber()
		{
			return "1.0.0";
		}

		public void UpdateIniFile()
		{
			senseInfo.WriteXML(SystemPath + "SenseInfo.xml");
		}

		public void UpdateSIniFile()
		{
			sketchfabInfo.WriteXML(SystemPath + "SketchfabInfo.xml");
		}

		/// <summary>
		/// The print application is named by the setting SYREVEX_PRINT_APP.
		/// </summary>
		private string GetPrintApplication()
		{
			return Environment.GetEnvironmentVariable("SYREVEX_PRINT_APP");
		}

		public bool IsPrintInstalled()
		{
			string printApp = GetPrintApplication();
			return !string.IsNullOrEmpty(printApp) && File.Exists(printApp);
		}

		public ScanApplication.LaunchPrintResult LaunchPrint(string filename, string options)
		{
			if (!IsPrintInstalled())
			{
				return ScanApplication.LaunchPrintResult.NotFound;
			}

			try
			{
				string arguments = "\"" + filename + "\"";
				if (!string.IsNullOrEmpty(options))
				{
					arguments += " " + options;
				}
				ProcessStartInfo startInfo = new ProcessStartInfo(GetPrintApplication(), arguments);
				startInfo.UseShellExecute = false;
				Process.Start(startInfo);
				return ScanApplication.LaunchPrintResult.Success;
			}
			catch (Exception e)
			{
				UnityEngine.Debug.LogError("ADPServiceWin: print application failed to start: " + e.Message);
				return ScanApplication.LaunchPrintResult.Error;
			}
		}
	}
}

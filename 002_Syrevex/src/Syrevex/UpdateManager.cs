/*
 * Checks a web service for a newer build and, on request, downloads the installer and runs it.
 * Start triggers a silent check at most once every seven days, tracked by a Unix timestamp stored
 * under persistentDataPath; the Help menu triggers an interactive one. Both wait until
 * ScanApplication reports its install complete, read version and product through GetBuildID, and
 * post to a URL built from them. The JSON reply then selects the upgrade or up-to-date panel.
 * Update drives the download by polling the WWWDownload each frame, and SetApplication must run
 * before Start because the auto check can call into the stored application.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using UnityEngine;
using UnitySense;
using Secure.Net;
using System.IO;
using SimpleJSON;
using WWW = Secure.Net.WWW;
using WWWForm = Secure.Net.WWWForm;

namespace Syrevex
{

    public class UpdateManager : MonoBehaviour
    {

        ScanApplication scanApplication;

		public GameObject UpdateDialog = null;
		public GameObject HelpMenu = null;
		public GameObject PromptInterface = null;
		public GameObject CheckingInterface = null;
		public GameObject LatestVersionInterface = null;
		public GameObject DownloadInterface = null;
		public GameObject UpdateManagerBG = null;
				
		public UILabel DialogCurrentVersionText = null;
		public UILabel DialogNewVersionText = null;

		public UILabel downloadPercent = null;

		public string UpdateCheckEndpoint = "https://api.vendor.example/v1/sense/update-manager2/";

		public string SenseVersion = "0.0.0";
		public string SenseProductName = "F200";
		/// <summary>
		/// Set to "CANCEL" by OnCloseUpdateManagerDownloadBuild. Update consumes it and sets it
		/// back to "NONE" while a download exists.
		/// </summary>
		public string UpdateStatus = "NONE";
		/// <summary>
		/// Filled from the reply's binaryPath field and used as the source when the download
		/// starts.
		/// </summary>
		public string UpdateDownloadLink = String.Empty;
		public string UpdateDownloadExe = String.Empty;


		/// <summary>
		/// Non-null only while a download is in progress; Update clears it once the download
		/// finishes.
		/// </summary>
		public WWWDownload download = null;

	
		public void SetApplication(ScanApplication app)
		{
			scanApplication = app;
		}

		void Start()
		{
			//run auto check for update
			UpdateAutoCheck();
		}

		/// <summary>
		/// On the first run the timestamp file is created with the current time, and the previous
		/// time is backdated ten days so the check runs at once. For example, with now at 1,000,000
		/// the previous time is 136,000 and the threshold is 395,200, so the check is due.
		/// </summary>
		public void UpdateAutoCheck()
		{
			string filePath = Application.persistentDataPath + "\\system\\SenseUpdateCheck.txt";
			long previousTime = 0;
			if (System.IO.File.Exists (filePath)) {
				// Convert.ToInt64 throws if the file holds anything but an integer.
				previousTime = Convert.ToInt64(System.IO.File.ReadAllText (filePath));
			} else {
				previousTime = UnixTimeNow ();
				System.IO.File.WriteAllText (filePath, previousTime.ToString ());
				previousTime = previousTime - 10*24*60*60;
			}
			long now = UnixTimeNow();
			long minus7Days =  now - 60 *60* 24 * 7;
			// The timestamp is rewritten before the request is sent, so even a failed request
			// waits another seven days before the next silent check.
			if (previousTime <= minus7Days) {
				previousTime = UnixTimeNow();
				System.IO.File.WriteAllText (filePath, previousTime.ToString ());
				print ("Run Auto Update Check...");
				StartCoroutine (PollForVersionInfoAutoUpdate ());
			} else {
				// When no check is due, the application is told at once that the update check is
				// finished.
				scanApplication.SetUpdateManagerCheckComplete(true);
			}
		}

		/// <summary>
		/// Offline, only the network dialog opens. Online, the checking panel shows, the other
		/// panels hide and the interactive check starts.
		/// </summary>
		public void OnHelpUpdateManagerDialog()
		{
			HelpMenu.SetActive (false);
			if (!Social.Instance.IsInternetAvailable ()) {
				Social.Instance.NetworkOpenDialog ();
				return;
			}
			CheckingInterface.SetActive (true);
			UpdateDialog.SetActive (true);
			PromptInterface.SetActive (false);
			LatestVersionInterface.SetActive (false);
			DownloadInterface.SetActive (false);
			Analytics.Send ("UpdateManager:Check");
			UpdateManagerBG.SetActive (true);
			StartCoroutine(PollForVersionInfo());

		}

		/// <summary>
		/// Yields one frame per loop until the install is complete, and only then reads the build
		/// info and sends the request.
		/// </summary>
		IEnumerator PollForVersionInfo()
		{
			//Wait for sensor to be initialized.
			while (!scanApplication.IsInstallComplete())
			{
				yield return null;
			}
			GetBuildID ();
			StartCoroutine (UpdateManagerCheck());
		}

		IEnumerator PollForVersionInfoAutoUpdate()
		{
			//Wait for sensor to be initialized.
			while (!scanApplication.IsInstallComplete())
			{
				yield return null;
			}
			GetBuildID ();
			StartCoroutine (UpdateManagerSilent());
		}

		public void OnUpdateManagerDialog()
		{
			UpdateDialog.SetActive (true);
		}

		public void OnCloseUpdateManagerDialog()
		{
			//reset the check
			scanApplication.SetUpdateManagerCheckComplete(true);
			UpdateDialog.SetActive (false);
		}

		public void UpdateManagerUpgradePrompt()
		{
			CheckingInterface.SetActive(false);
			PromptInterface.SetActive(true);
			LatestVersionInterface.SetActive(false);
			DownloadInterface.SetActive(false);
		}

		public void UpdateManagerDismissedByUser()
		{
			//reset the check
			scanApplication.SetUpdateManagerCheckComplete(true);
		}

		public void UpdateManagerLatestPrompt()
		{
			UpdateDialog.SetActive(true);
			CheckingInterface.SetActive(false);
			PromptInterface.SetActive(false);
			LatestVersionInterface.SetActive(true);
		}

		/// <summary>
		/// A pending cancel is handled first: the download is cancelled and its partial file
		/// deleted. Finished downloads are then sorted into error, cancelled or success, and only
		/// success launches the installer.
		/// </summary>
		void Update () {
			if (download != null) {

				if (UpdateStatus == "CANCEL") {
					download.Cancel();
					UpdateStatus = "NONE";
					if (System.IO.File.Exists (UpdateDownloadExe)) {
						System.IO.File.Delete(UpdateDownloadExe);
					}
				}
				// can check if download has finished
				if (download.isDone) {
					// check if error not null
					if (download.error != null) {
						Console.Write (string.Format ("download has error: {0}", download.error));
					}
					else if (download.Cancelled) {
						Analytics.Send ("UpdateManager:DownloadCanceled");
						Console.Write (string.Format ("download cancelled"));
					}
					// otherwise use data/bytes
					else {
						Console.Write (string.Format ("download success"));
						// UseShellExecute with the runas verb asks Windows for elevation, and the
						// application quits immediately after launching.
						Process.Start (new ProcessStartInfo (UpdateDownloadExe) {
							UseShellExecute = true,
							// admin rights
							Verb = "runas"
						});
							Application.Quit ();
					}
					// Clearing the reference stops further polling, so each finished download is
					// handled once.
					download = null;
				}
				else {
					// While unfinished, the progress label shows the percentage with a "%" suffix.
					downloadPercent.text = download.ProgressPercentage + "%";
				}
			}
		
		}
			
		/// <summary>
		/// Deletes any leftover installer at the fixed temp path and creates the temp folder if
		/// needed. UpdateStatus is reset first so that a stale "CANCEL" cannot abort the new
		/// download.
		/// </summary>
		public void OnUpdateManagerDownloadBuild()
		{
			CheckingInterface.SetActive(false);
			PromptInterface.SetActive(false);
			LatestVersionInterface.SetActive(false);
			DownloadInterface.SetActive(true);
			Analytics.Send ("UpdateManager:Download");
			//now download the file
			//create the temp directory
			if (!Directory.Exists (Application.persistentDataPath + "\\temp\\")) {
				Directory.CreateDirectory (Application.persistentDataPath + "\\temp\\");
			}

			//remove any file leftover from last time.
			UpdateDownloadExe = Application.persistentDataPath + "\\temp\\UnitySense.exe";
			if (System.IO.File.Exists (UpdateDownloadExe)) {
				System.IO.File.Delete (UpdateDownloadExe);
			}
			//start the downloader
			UpdateStatus = "NONE";
			download = new WWWDownload (UpdateDownloadLink, UpdateDownloadExe);
		}

		/// <summary>
		/// The cancel flag only takes effect in Update while a download exists. Both checks also
		/// call this when the server fails, which marks the check complete and hides the dialog.
		/// </summary>
		public void OnCloseUpdateManagerDownloadBuild()
		{
			UpdateStatus = "CANCEL";
			//reset the check
			scanApplication.SetUpdateManagerCheckComplete(true);
			UpdateDialog.SetActive (false);
		}

		public void GetBuildID()
		{
			SenseVersion = scanApplication.GetVersionNumber();
			SenseProductName = scanApplication.GetProductName();
		}

		/// <summary>
		/// Dots in the version become path separators, e.g. "1.2.3" becomes "1/2/3", and an empty
		/// product name falls back to "R200". Unlike the interactive check, a failed request here
		/// only marks the check complete without closing any dialog.
		/// </summary>
		IEnumerator UpdateManagerSilent()
		{
			string version = SenseVersion.Replace (".", "/");

			//restore default if null
			if(String.IsNullOrEmpty(SenseProductName)) {
				SenseProductName = "R200";
			}
			
			string URL = "https://api.vendor.example/v1/update-manager2/sense/" + SenseProductName + "/" + version + "/?format=json";
			print (URL);
			WWWForm post = new WWWForm ();
			// post the packet
			WWW www = new WWW (URL, post);
			// Polls every 0.1 seconds until the request reports an error or completes.
			while (continueUpload (www))
				yield return new WaitForSeconds (0.1f);

			if (!wwwOkay (www)) {
				print ("WWW make post had an error:" + www.error);
				scanApplication.SetUpdateManagerCheckComplete(true);
			}
			else {
				//parse text to check if there is an upgrade
				print (www.text);
				JSONNode reply = JSON.Parse (www.text);
				//get status code
				if (reply ["status"].Value == "200") {
					//download link
					UpdateDownloadLink = reply ["binaryPath"].Value;
					//check for upgrade flow
					string shouldUpgrade = reply ["shouldUpgrade"].Value;
					// Only "0" means no upgrade; any other value, including empty, opens the
					// upgrade prompt.
					if (shouldUpgrade == "0") {
						//nothing to do
						scanApplication.SetUpdateManagerCheckComplete(true);
					} else {
						//update is needed, display the dialog
						HelpMenu.SetActive(false);
						UpdateDialog.SetActive (true);
						DialogCurrentVersionText.text = SenseVersion;
						// The shown version joins the three reply fields with dots, e.g. 2, 1 and
						// 5 give "2.1.5".
						DialogNewVersionText.text = reply ["majorVersion"].Value + "." + reply ["minorVersion"].Value + "." + reply ["subVersion"].Value;
						UpdateManagerUpgradePrompt();

					}
				} else {
					//show the server not available prompt
					OnCloseUpdateManagerDownloadBuild();
				}
			}
		}

		/// <summary>
		/// Sends the same request as UpdateManagerSilent, but a no-upgrade reply shows the
		/// up-to-date panel, and errors close the dialog.
		/// </summary>
		IEnumerator UpdateManagerCheck()
		{
			string version = SenseVersion.Replace (".", "/");

			//restore default if null
			if(String.IsNullOrEmpty(SenseProductName)) {
				SenseProductName = "R200";
			}

			string URL = "https://api.vendor.example/v1/update-manager2/sense/" + SenseProductName + "/" + version + "/?format=json";

			WWWForm post = new WWWForm ();
			// post the packet
			WWW www = new WWW (URL, post);
			while (continueUpload (www))
				yield return new WaitForSeconds (0.1f);

			if (!wwwOkay (www)) {
				print ("WWW make post had an error:" + www.error);
				OnCloseUpdateManagerDownloadBuild();
			}
			else {
				//parse text to check if there is an upgrade
				JSONNode reply = JSON.Parse(www.text);
				//get status code
				if(reply["status"].Value == "200") {
					//download link
					UpdateDownloadLink = reply["binaryPath"].Value;
					//check for upgrade flow
					string shouldUpgrade = reply["shouldUpgrade"].Value;
					if(shouldUpgrade == "0")
					{
						//nothing to do
						UpdateManagerLatestPrompt();
					}
					else
					{
						//update is needed, display the dialog
						DialogCurrentVersionText.text = SenseVersion;
						DialogNewVersionText.text = reply["majorVersion"].Value + "." + reply["minorVersion"].Value + "." + reply["subVersion"].Value;
						UpdateManagerUpgradePrompt();
					}
				}else{
					//show the server not available prompt
					OnCloseUpdateManagerDownloadBuild();
				}
			}
		}
			
		/// <summary>
		/// A null or empty error string counts as success.
		/// </summary>
		public bool wwwOkay(WWW www)
		{
			return string.IsNullOrEmpty (www.error);
		}
			
		/// <summary>
		/// Returns false as soon as the request has failed or finished, which ends the polling
		/// loops.
		/// </summary>
		public bool continueUpload(WWW www)
		{
			//error
			if (!wwwOkay (www))
				return false; 
			//finished
			if (www.isDone)
				return false; 
			//in progress
			return true; 
		}

		/// <summary>
		/// Whole seconds since the Unix epoch in UTC, with the fraction truncated.
		/// </summary>
		public long UnixTimeNow()
		{
			var timeSpan = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0));
			return (long)timeSpan.TotalSeconds;
		}


    }

}

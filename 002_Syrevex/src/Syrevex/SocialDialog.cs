/*
 * Handles the button callbacks of the dialogs that share a scanned model to Sketchfab, either
 * alone or together with a Facebook post, and adds a small elapsed-time counter. Most handlers
 * first call Social.Instance.IsInternetAvailable and show the network dialog when offline. Past
 * that check, they toggle panels held on the Social singleton and write upload details into its
 * data["queue"] node. The flow branches on data["connected"]["sketchfab"]: a linked account goes
 * straight to the upload panel, otherwise a login or prompt panel opens. Once details are queued,
 * PollReply waits for the queue status to leave "uploading" and then starts Social.CompleteShare.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnitySense;

namespace Syrevex
{
	public class SocialDialog : MonoBehaviour {
		/// <summary>
		/// Null until SetApplication is called, so SaveSketchfabLogin must not run before that.
		/// </summary>
		private ScanApplication scanApplication;
		public MeshView meshView;

		/// <summary>
		/// Read only by SaveSketchfabLogin, which copies both values into the application settings.
		/// </summary>
		public UIInput SketchFabEMail;
		public UIInput SketchFabAPIToken;

		private string systemPath = string.Empty;

		public void Start()
		{

		}

		public void Awake()
		{
		}

		public void SetApplication(ScanApplication app)
		{
			scanApplication = app;
		}

		public void SaveSketchfabLogin()
		{
			// Both settings are assigned before UpdateIniFile so the rewritten file holds the new
			// email and token together.
			scanApplication.senseInfo.settingsInfo.user_email = SketchFabEMail.value;
			scanApplication.senseInfo.settingsInfo.user_api_token = SketchFabAPIToken.value;
			scanApplication.UpdateIniFile();

		}


		public void LaunchSketchfabURL()
		{
			Application.OpenURL("https://sketchfab.com/signup");
		}

		/// <summary>
		/// Climbs parentCount levels by applying Path.GetDirectoryName recursively, e.g.
		/// "C:\a\b\c.txt" with 2 gives "C:\a\b" on the first call and "C:\a" on the second. A null
		/// or empty path, or a count below 1, comes back unchanged. If a level passes the root,
		/// GetDirectoryName yields null, and the next call returns that null.
		/// </summary>
		public static string GetParentDirectory(string path, int parentCount)
		{
			if (String.IsNullOrEmpty(path) || (parentCount < 1))
			{
				return path;
			}

			string parentDir = Path.GetDirectoryName(path
			);
			// The decrement happens before the test, so a count of 1 stops after a single level.
			if (--parentCount > 0)
			{
				return GetParentDirectory(parentDir, parentCount);
			}

			return parentDir;
		}


		IEnumerator Upload_To_Sketchfab() 
		{
			SketchfabConnection SK = new SketchfabConnection();
			SK.GetUserData(); // Should finish before Uploading for the info to be used in response.

			// title         - (required) High-level classification, e.g. "Jeep Cherokee".
			// modelPath     - (optional) Path to the model on the file system.	Can be null but has to be provided during finalization.
			// description   - (optional) Free form text used to provide detailed information about the model e.g. "1999 XJ, automatic transmission, sport package".
			SK.UploadModelFile("MyModelTest", "D:\\export.zip", "Something");
			return null;
		}

		/// <summary>
		/// Starts the Sketchfab-only flow by zipping the model in the background and showing the
		/// upload panel when an account is connected, or the prompt panel otherwise. The title and
		/// description fields are then cleared, and the tag field is prefilled from the scan
		/// product name.
		/// </summary>
		public void SketchFabOnlyPrompt()
		{
			if (!Social.Instance.IsInternetAvailable()) { 
				Social.Instance.NetworkDialogBox.SetActive(true);
				return;
			}
				
			Social.Instance.OAUTHACTION = "SKETCHFABONLY";

			// ZipFile runs as a coroutine hosted by this component over later frames, so the
			// panels below appear before zipping ends.
			StartCoroutine (Social.Instance.ZipFile ());
			Social.Instance.meshView.HideShareToolbar ();

			if (Social.Instance.data ["connected"] ["sketchfab"] != null) {
				Social.Instance.SketchFabOnlyLogin.SetActive (false);
				Social.Instance.SketchFabOnlyUpload.SetActive (true);
			} else {
				Social.Instance.SketchFabOnlyPrompt.SetActive (true);
			}
			// Clears any login error left on screen from an earlier attempt.
			Social.Instance.SketchFabOnlyLoginError.SetActive(false);

			string tags = string.Empty;
			// Two specific product names get one tag string; every other name, including an empty
			// one, gets the second.
			if (Social.Instance.ScanProductName == "F250" || Social.Instance.ScanProductName == "PRIMESENSE") {
				tags = "elneTro, Sense3DScanner";
			} else {
				tags = "elneTro, SenseForRealSense";
			}
			Social.Instance.SketchFabOnlyTags.text = tags;
			Social.Instance.SketchFabOnlyDescription.text = string.Empty;
			Social.Instance.SketchFabOnlyTitle.text = string.Empty;
		}

		/// <summary>
		/// Moves from the prompt panel to the login panel, keeping the Sketchfab-only action set.
		/// </summary>
		public void SketchFabOnlySignup()
		{
			if (!Social.Instance.IsInternetAvailable()) { 
				Social.Instance.NetworkDialogBox.SetActive(true);
				return;
			}

			Social.Instance.OAUTHACTION = "SKETCHFABONLY";
			Social.Instance.SketchFabOnlyPrompt.SetActive (false);
			Social.Instance.SketchFabOnlyLogin.SetActive (true);
		}

		public void SketchFabOnlyUpload()
		{

			if (!Social.Instance.IsInternetAvailable()) { 
				Social.Instance.NetworkDialogBox.SetActive(true);
				return;
			}

			// The login request path joins the install GUID, and the second argument names the
			// response handler.
			StartCoroutine (Social.Instance.SketchFabLogin("social.sketchfab.oauth2/" + Analytics.Instance.installGUID, "SketchLoginResponse"));
		}
			
		public void SketchFabOnlyConfirm()
		{
			if (!Social.Instance.IsInternetAvailable()) { 
				Social.Instance.NetworkDialogBox.SetActive(true);
				return;
			}
				
			// Copies the form values into the queue node that the share step reads, and tags the
			// entry as a Sketchfab-only upload.
			Social.Instance.data ["queue"] ["file_name"] = Social.Instance.SketchFabOnlyTitle.value;
			Social.Instance.data ["queue"] ["description"] = Social.Instance.SketchFabOnlyDescription.value;
			Social.Instance.data ["queue"] ["tags"] = Social.Instance.SketchFabOnlyTags.value;
			Social.Instance.data ["queue"] ["type"] = "SKETCHFABONLY";

			Social.Instance.OAUTHACTION = "SKETCHFABONLY";
			// The poll starts before the panels swap, so the confirm panel stays visible while the
			// upload is still running.
			StartCoroutine (PollReply ());
			Social.Instance.SketchFabOnlyUpload.SetActive(false);
			Social.Instance.SketchFabOnlyConfirm.SetActive (true);
		}

		/// <summary>
		/// Re-checks the queue status every half second while it reads "uploading". Any other value
		/// ends the wait at once and starts CompleteShare.
		/// </summary>
		IEnumerator PollReply()
		{
			while (Social.Instance.data ["queue"] ["status"].Value == "uploading") {
				yield return new WaitForSeconds (0.5f);
			}
			StartCoroutine (Social.Instance.CompleteShare ());
			yield return null;
		}

		/// <summary>
		/// When offline, this still shows the network dialog, and it also hides all four
		/// Sketchfab-only panels and the share toolbar.
		/// </summary>
		public void SketchFabOnlyClose()
		{
			if (!Social.Instance.IsInternetAvailable()) { 
				Social.Instance.NetworkDialogBox.SetActive(true);
			}

			Social.Instance.SketchFabOnlyPrompt.SetActive (false);
			Social.Instance.SketchFabOnlyLogin.SetActive (false);
			Social.Instance.SketchFabOnlyUpload.SetActive (false);
			Social.Instance.SketchFabOnlyConfirm.SetActive (false);
			Social.Instance.meshView.HideShareToolbar ();
		}

		/// <summary>
		/// Runs NetworkCheck and marks the action as LOGIN before asking Social to start the
		/// Facebook OAuth call.
		/// </summary>
		public void SocialLogInFacebook()
		{
			if (!Social.Instance.IsInternetAvailable()) { 
				Social.Instance.NetworkDialogBox.SetActive(true);
				return;
			}
			Social.Instance.NetworkCheck ();
			Social.Instance.OAUTHACTION = "LOGIN";
			Social.Instance.Call ("social.facebook.oauth");
		}

		/// <summary>
		/// Only opens the login dialog with its error hidden; the login itself happens from that
		/// dialog.
		/// </summary>
		public void SocialLogInSketchfab()
		{
			if (!Social.Instance.IsInternetAvailable()) { 
				Social.Instance.NetworkDialogBox.SetActive(true);
				return;
			}
			Social.Instance.OAUTHACTION = "LOGIN";
			Social.Instance.LoginError.SetActive (false);
			Social.Instance.SketchFabLoginDialog.SetActive (true);
		}

		/// <summary>
		/// Logout opens in a browser, with the install GUID appended to identify this installation.
		/// </summary>
		public void FacebookLogout()
		{
			Social.Instance.BrowserOpen ("https://api.vendor.example/v1/sense/social.fblogout/" + Analytics.Instance.installGUID);
		}

		public void SocialLogoutButton()
		{
			Social.Instance.Call ("social.logoutv2");
		}

		public void SketchFabShareOnly()
		{
		}

		/// <summary>
		/// The action is reset to NONE before the connectivity check, so it changes even when
		/// offline. A linked account zips the model and opens the upload prompt; otherwise Social
		/// shows the Sketchfab prompt dialog. In both cases the form fields are reset as in
		/// SketchFabOnlyPrompt.
		/// </summary>
		public void SketchFabFBPLaunch()
		{
			Social.Instance.OAUTHACTION = "NONE";
			if (!Social.Instance.IsInternetAvailable()) { 
				Social.Instance.NetworkDialogBox.SetActive(true);
				return;
			}
			if (Social.Instance.data ["connected"] ["sketchfab"] != null) {
				StartCoroutine (Social.Instance.ZipFile ());
				Social.Instance.SketchFabUploadPrompt.SetActive (true);
			} else {
				Social.Instance.Call ("dialog.sketchfab.prompt");
			}

			Social.Instance.meshView.HideShareToolbar();
			Social.Instance.LoginError.SetActive(false);
			string tags = string.Empty;
			if (Social.Instance.ScanProductName == "F250" || Social.Instance.ScanProductName == "PRIMESENSE") {
				tags = "elneTro, Sense3DScanner";
			} else {
				tags = "elneTro, SenseForRealSense";
			}
			Social.Instance.SketchFabFBTagsText.text = tags;
			Social.Instance.SketchFabFBUploadFileNameText.text = string.Empty;
			Social.Instance.SketchFabFBDescriptionText.text = string.Empty;
		}

		public void SketchFabFBPromptShareButton()
		{
			if (!Social.Instance.IsInternetAvailable()) { 
				Social.Instance.NetworkDialogBox.SetActive(true);
				return;
			}
			Social.Instance.Call ("dialog.sketchfab.prompt.share");
		}

		/// <summary>
		/// Queues the file name, description and tags, and then starts Facebook OAuth. Only the
		/// file name input is cleared here; the description and tags inputs are reset the next time
		/// SketchFabFBPLaunch runs.
		/// </summary>
		public void SketchFabFBUploadButton()
		{
			if (!Social.Instance.IsInternetAvailable()) { 
				Social.Instance.NetworkDialogBox.SetActive(true);
				return;
			}
			Social.Instance.OAUTHACTION = "NONE"; 
			Social.Instance.data ["queue"] ["file_name"] = Social.Instance.SketchFabFBUploadFileNameText.value;
			Social.Instance.data ["queue"] ["description"] = Social.Instance.SketchFabFBDescriptionText.value;
			Social.Instance.data ["queue"] ["tags"] = Social.Instance.SketchFabFBTagsText.value;
			Social.Instance.SketchFabFBUploadFileNameText.value = string.Empty;
			Social.Instance.Call ("social.facebook.oauth");
			Social.Instance.SketchFabUploadPrompt.SetActive(false);
		}

		/// <summary>
		/// Adds the post message to the queue and starts PollReply. It then swaps the post panel
		/// for the confirm panel, with the upload still pending.
		/// </summary>
		public void SketchFabFBPostButton()
		{
			if (!Social.Instance.IsInternetAvailable()) { 
				Social.Instance.NetworkDialogBox.SetActive(true);
				return;
			}
			Social.Instance.data["queue"]["message"] = Social.Instance.FacebookPostMessageText.value;
			StartCoroutine (PollReply ());
			Social.Instance.FacebookPostMessageText.value = string.Empty;
			Social.Instance.SketchFabFacebookPost.SetActive (false);
			Social.Instance.SketchFabFacebookConfirm.SetActive (true);
		}

		/// <summary>
		/// Closes the Facebook prompt and opens the upload prompt if Sketchfab is connected, or the
		/// Sketchfab login dialog if not.
		/// </summary>
		public void SketchFabLoginDialog()
		{
			if (!Social.Instance.IsInternetAvailable()) { 
				Social.Instance.NetworkDialogBox.SetActive(true);
				return;
			}
			if (Social.Instance.data ["connected"] ["sketchfab"] != null) {
				Social.Instance.SketchFabFBPrompt.SetActive (false);
				Social.Instance.SketchFabUploadPrompt.SetActive (true);
			} else {
				Social.Instance.SketchFabFBPrompt.SetActive (false);
				Social.Instance.SketchFabLoginDialog.SetActive (true);
			}
		}

		public void SketchFabFBPromptClose()
		{
			Social.Instance.SketchFabFBPrompt.SetActive (false);
		}

		public void SketchFabLoginClose()
		{
			Social.Instance.SketchFabLoginDialog.SetActive (false);
		}

		public void SketchFabUploadPromptClose()
		{
			Social.Instance.SketchFabUploadPrompt.SetActive (false);
		}

		public void SketchFabFacebookPostClose()
		{
            Social.Instance.SketchFabFacebookPost.SetActive (false);
		}

		public void SketchFabFacebookConfirmClose()
		{
			Social.Instance.SketchFabFacebookConfirm.SetActive (false);
		}
	}

	/// <summary>
	/// Adds Time.deltaTime each frame only while running, so the total counts scaled game time in
	/// seconds. StopTime pauses without clearing, while ResetTime zeroes the total and stops.
	/// </summary>
	public class StopWatch : MonoBehaviour {
		public void StartTime()
		{
            running = true;
		}


		public void StopTime()
		{
            running = false;
		}

		public float GetTime()
		{
			return elapseTime;
		}

		public void ResetTime()
		{
            elapseTime = 0;
            running = false;
		}

	    private float elapseTime;
		private bool running;

		public void Update() {
			if (running)
			{
				elapseTime += Time.deltaTime;
			}

		}
	}
}

/*
 * Logs in to a remote service and uploads zip archives to it through form POSTs, each run as a
 * coroutine on this component. Both coroutines poll their request every 0.1 s while
 * Social.Instance.continueUpload says to go on, then judge the reply with Succeeded. A successful
 * login sets the connected flag and switches CubifyPrompt to "UPLOAD". Results go back to a
 * GameObject through SendMessage.
 */
using System.Collections;
using System.IO;
using SimpleJSON;
using UnityEngine;

namespace Syrevex
{
	public class CubifyConnection : MonoBehaviour {

		private const string ServiceURL = "https://api.scanshare.example/v1/sense/";

		private bool connected = false;
		private IEnumerator uploadCoroutine;
		private Secure.Net.WWW uploadWWW;

		//! "LOGIN" until the user has logged in, then "UPLOAD"
		public string CubifyPrompt { get; set; } = "LOGIN";

		public bool IsConnected() {
			return connected;
		}

		public void CubifyLogin(string user, string password) {
			StartCoroutine(Login(user, password, null));
		}

		/**
		 * Answers callback.SendMessage("CubifyLoginResponse", bool) when the service has replied.
		 */
		public void CubifyLoginCurtis(string user, string password, GameObject callback) {
			StartCoroutine(Login(user, password, callback));
		}

		/**
		 * Uploads the zip; answers callback.SendMessage("CubifyUploadResponse", bool).
		 */
		public void NetCubifyUploadRequest(string name, string description, string zipPath, GameObject callback) {
			// Kept so the cancel call can stop it; a second request overwrites the field, so
			// cancel reaches only the newest upload.
			uploadCoroutine = Upload(name, description, zipPath, callback);
			StartCoroutine(uploadCoroutine);
		}

		public void NetCubifyUploadRequestCancel() {
			if (uploadCoroutine != null) {
				// Stopping the coroutine first means its loop no longer polls the request that is
				// disposed next.
				StopCoroutine(uploadCoroutine);
				uploadCoroutine = null;
			}
			if (uploadWWW != null) {
				uploadWWW.Dispose();
				uploadWWW = null;
			}
		}

		IEnumerator Login(string user, string password, GameObject callback) {
			Secure.Net.WWWForm post = new Secure.Net.WWWForm();
			post.AddField("username", user);
			post.AddField("password", password);

			Secure.Net.WWW www = new Secure.Net.WWW(ServiceURL + "cubify.login/" + Analytics.Instance.installGUID, post);
			while (Social.Instance.continueUpload(www)) {
				yield return new WaitForSeconds(.1f);
			}

			connected = Succeeded(www);
			if (callback != null) {
				callback.SendMessage("CubifyLoginResponse", connected);
			}
			if (connected) {
				CubifyPrompt = "UPLOAD";
			}
		}

		IEnumerator Upload(string name, string description, string zipPath, GameObject callback) {
			Secure.Net.WWWForm post = new Secure.Net.WWWForm();
			post.AddField("name", name);
			post.AddField("description", description);
			// The whole archive is read into memory; a missing file throws before any request is
			// sent, and no callback is answered.
			post.AddBinaryData("file", File.ReadAllBytes(zipPath), Path.GetFileName(zipPath), "application/zip");

			Secure.Net.WWW www = new Secure.Net.WWW(ServiceURL + "cubify.upload/" + Analytics.Instance.installGUID, post);
			uploadWWW = www;
			while (Social.Instance.continueUpload(www)) {
				yield return new WaitForSeconds(.1f);
			}
			// Cleared before the callback, so a cancel that comes afterwards finds nothing to
			// stop.
			uploadCoroutine = null;
			uploadWWW = null;

			callback.SendMessage("CubifyUploadResponse", Succeeded(www));
		}

		private static bool Succeeded(Secure.Net.WWW www) {
			if (!Social.Instance.wwwOkay(www) || www.text == null) {
				Debug.Log("CubifyConnection: " + www.error);
				return false;
			}
			JSONNode node = JSON.Parse(www.text);
			// A reply whose "code" member reads "200" is a success; any other code, or text that
			// parses to null, is a failure.
			return node != null && node["code"].Value == "200";
		}
	}
}

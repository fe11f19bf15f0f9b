/*
 * Holds an OAuth2 access token with its expiry, plus an API token and a user id, loaded from and
 * saved to SenseDataStore. Subclasses fill apiToken and userId in GetUserData, which
 * SetAccessToken calls after it stores a new token.
 */
using UnityEngine;
using System;
using System.IO;

namespace Syrevex
{
	public class OAuth2Connection {

		public string accessToken = string.Empty;
		public string apiToken = string.Empty;
		public string userId = string.Empty;
		protected DateTime accessTokenExpiration = DateTime.Now;
		protected ScanApplication scanApplication;

		/**
		 * Loads the stored login (SketchfabData.xml through SenseDataStore).
		 */
		public OAuth2Connection() {
			SketchfabData data = GetDataStore().mSketchfabData;
			if (data != null) {
				accessToken = data.accessToken;
				apiToken = data.apiToken;
				userId = data.userId;
				accessTokenExpiration = data.accessTokenExpiration;
			}
		}

		public bool IsConnected() {
			// The expiry is compared with local time, which matches how SetAccessToken computes
			// it.
			return !string.IsNullOrEmpty(accessToken) && DateTime.Now < accessTokenExpiration;
		}

		public virtual void GetUserData() {	}

		public void SetScanApplication(ScanApplication app) {
			scanApplication = app;
		}

		/**
		 * Stores the token and its expiry (seconds from now) and fetches the user's data;
		 * (null, null) logs out.
		 */
		public void SetAccessToken(string token, string expiresIn) {
			accessToken = token ?? string.Empty;
			apiToken = string.Empty;
			userId = string.Empty;
			// expiresIn is a count of seconds as text, so "3600" expires an hour from now. A
			// logout sets the expiry to now, and IsConnected turns false at once.
			accessTokenExpiration = token != null ? DateTime.Now.AddSeconds(Convert.ToDouble(expiresIn)) : DateTime.Now;
			try {
				if (token != null) {
					GetUserData();
				}
			} finally {
				// Saving in finally stores the new token even when GetUserData throws.
				Save();
			}
		}

		private void Save() {
			SenseDataStore store = GetDataStore();
			store.mSketchfabData = new SketchfabData();
			store.mSketchfabData.accessToken = accessToken;
			store.mSketchfabData.apiToken = apiToken;
			store.mSketchfabData.userId = userId;
			store.mSketchfabData.accessTokenExpiration = accessTokenExpiration;
			store.SerializeSketchfabData();
		}

		private static SenseDataStore GetDataStore() {
			if (SenseDataStore.instance == null) {
				// The system folder is created under the persistent data path before the store
				// component is added.
				Directory.CreateDirectory(Application.persistentDataPath + "/system/");
				new GameObject("SenseDataStore").AddComponent<SenseDataStore>();
			}
			return SenseDataStore.instance;
		}
	}
}

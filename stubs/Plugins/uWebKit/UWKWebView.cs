// Stands in for uWebKit's web view: it renders nothing; it loads its address with HTTP GETs, follows each
// redirect itself, and raises URLChanged (on the main thread, in Update) for every address it reaches.
// Hiding its object drops the loads under way and what they reached.
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using UnityEngine;

public class UWKWebView : MonoBehaviour {
	public delegate void URLChangedDelegate(UWKWebView view, string url);

	public event URLChangedDelegate URLChanged;

	const int MaxRedirects = 10;

	int width;
	int height;
	Texture2D webTexture;
	Queue<string> reached = new Queue<string>();
	int hidden;

	/// A blank texture of the view's size.
	public Texture2D WebTexture {
		get {
			if (webTexture == null) webTexture = new Texture2D(width, height);
			return webTexture;
		}
	}

	/// Adds a view to go and starts loading url.
	public static UWKWebView AddToGameObject(GameObject go, string url, int maxWidth, int maxHeight) {
		UWKWebView view = go.AddComponent<UWKWebView>();
		view.width = maxWidth;
		view.height = maxHeight;
		view.LoadURL(url);
		return view;
	}

	public void LoadURL(string url) {
		int since;
		lock (reached) since = hidden;
		Thread thread = new Thread(() => Load(url, since));
		thread.IsBackground = true;
		thread.Start();
	}

	/// GETs url; while the answer is a redirect, goes on to its Location: an absolute one as it is (fragment
	/// included), a relative one against the current address.
	void Load(string url, int since) {
		try {
			for (int i = 0; i <= MaxRedirects && url != null; i++) {
				lock (reached) {
					if (hidden != since) return;
					reached.Enqueue(url);
				}
				Uri current = new Uri(url);
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(current);
				request.Method = "GET";
				request.AllowAutoRedirect = false;
				request.CookieContainer = UWKCore.cookies;
				string location;
				using (HttpWebResponse response = GetResponse(request)) {
					int status = (int)response.StatusCode;
					location = status >= 300 && status < 400 ? response.Headers["Location"] : null;
				}
				if (string.IsNullOrEmpty(location)) url = null;
				else if (location.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || location.StartsWith("https://", StringComparison.OrdinalIgnoreCase)) url = location;
				else url = new Uri(current, location).AbsoluteUri;
			}
		} catch (Exception e) {
			Debug.Log("UWKWebView: " + url + ": " + e.Message);
		}
	}

	static HttpWebResponse GetResponse(HttpWebRequest request) {
		try {
			return (HttpWebResponse)request.GetResponse();
		} catch (WebException e) {
			HttpWebResponse response = e.Response as HttpWebResponse;
			if (response == null) throw;
			return response;
		}
	}

	void OnDisable() {
		lock (reached) {
			hidden++;
			reached.Clear();
		}
	}

	void Update() {
		while (true) {
			string url;
			lock (reached) {
				if (reached.Count == 0) return;
				url = reached.Dequeue();
			}
			if (URLChanged != null) URLChanged(this, url);
		}
	}

	public void SetZoomFactor(float zoom) { }

	public void Show() { }

	public void Hide() { }

	public void ProcessMouse(Vector3 mousePos) { }

	public void ProcessKeyboard(Event keyEvent) { }
}

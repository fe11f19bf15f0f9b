// Stands in for UnityEngine.WWW: fetches a file or http(s) address in the background.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	/// <summary>
	/// Dispose does nothing in this stub, unlike Unity's WWW, whose Dispose releases the request
	/// behind it.
	/// </summary>
	public sealed class WWW : IDisposable
	{
		volatile bool done;
		byte[] data = new byte[0];
		public WWW(string url) {
			this.url = url;
			Task.Run(() => {
				try {
					if (url.StartsWith("http://") || url.StartsWith("https://"))
						using (var c = new WebClient()) data = c.DownloadData(url);
					else if (url.StartsWith("file://") || !url.Contains("://"))
						data = File.ReadAllBytes(url.StartsWith("file://") ? url.Substring(7) : url);
					else error = "Unsupported URL";
				} catch (Exception e) { error = e.Message; }
				done = true;
			});
		}
		public string url { get; private set; }
		public bool isDone { get { return done; } }
		public string error { get; private set; }
		public byte[] bytes { get { return data; } }
		public string text { get { return Encoding.UTF8.GetString(data); } }
		public Texture2D texture { get { var t = new Texture2D(2, 2); t.LoadImage(data); return t; } }
		public void Dispose() { }
		public static string EscapeURL(string s) { return Uri.EscapeDataString(s).Replace("%20", "+"); }
	}
}

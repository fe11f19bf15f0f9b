// Stands in for UnityEngine.Application, Screen and Time: paths, platform, quitting, levels, screen size, frame time.
using System;
using System.Diagnostics;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform { WindowsPlayer = 2, Android = 11 }

	public enum SystemLanguage {
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = Hugarian
	}

	public enum ScreenOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4 }

	public struct Resolution
	{
		public int width { get; set; }
		public int height { get; set; }
	}

	public static class Application
	{
		internal static bool quitRequested, quitCancelled;

		public static string dataPath {
			get { return Path.GetDirectoryName(typeof(Application).Assembly.Location).Replace('\\', '/') + "/" + Player.ProgramName + "_Data"; }
		}
		public static string streamingAssetsPath { get { return dataPath + "/StreamingAssets"; } }
		public static string persistentDataPath {
			get {
				var p = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH");
				if (string.IsNullOrEmpty(p)) p = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + "/.config/unity3d/Syrevex";
				Directory.CreateDirectory(p);
				return p;
			}
		}
		public static SystemLanguage systemLanguage {
			get {
				SystemLanguage l;
				var s = Environment.GetEnvironmentVariable("UNITY_LANGUAGE");
				if (string.IsNullOrEmpty(s)) return SystemLanguage.English;
				return Enum.TryParse(s, true, out l) ? l : SystemLanguage.Unknown;
			}
		}
		/// <summary>
		/// Fixed at WindowsPlayer whatever the host is; Unity reports the platform actually running
		/// the player.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.WindowsPlayer; } }
		public static bool isEditor { get { return false; } }
		public static int targetFrameRate { get; set; } = -1;

		public static void OpenURL(string url) {
			Console.WriteLine("OpenURL " + url);
			try { Process.Start(new ProcessStartInfo("xdg-open", "\"" + url.Replace("\"", "%22") + "\"") { UseShellExecute = false }); }
			catch (Exception) { }
		}
		/// <summary>
		/// Only raises quitRequested; Unity's Quit closes a built player.
		/// </summary>
		public static void Quit() { quitRequested = true; }
		public static void CancelQuit() { quitCancelled = true; }
		public static void LoadLevel(string name) { Player.LoadScene(name); }
		public static void CaptureScreenshot(string filename) {
			var t = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
			t.ReadPixels(new Rect(0, 0, t.width, t.height), 0, 0);
			File.WriteAllBytes(filename, t.EncodeToPNG());
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Sizes come from UNITY_SCREEN, such as 1280x720, else 1920 by 1080; Unity reports the
		/// real window size.
		/// </summary>
		static int Size(int i) {
			var s = (Environment.GetEnvironmentVariable("UNITY_SCREEN") ?? "").Split('x', 'X');
			int v;
			if (s.Length == 2 && int.TryParse(s[i], out v)) return v;
			return i == 0 ? 1920 : 1080;
		}
		public static int width { get { return Size(0); } }
		public static int height { get { return Size(1); } }
		public static float dpi {
			get { float d; var s = Environment.GetEnvironmentVariable("UNITY_DPI"); return s != null && float.TryParse(s, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out d) ? d : 96; }
		}
		public static Resolution currentResolution { get { return new Resolution { width = width, height = height }; } }
		public static ScreenOrientation orientation { get { return width >= height ? ScreenOrientation.LandscapeLeft : ScreenOrientation.Portrait; } set { } }
		public static bool fullScreen { get; set; }
	}

	public static class Time
	{
		internal static readonly Stopwatch clock = Stopwatch.StartNew();
		internal static float now;
		internal static int frames;
		/// <summary>
		/// A fixed step from targetFrameRate, or 1/30 when it is unset; Unity measures the time the
		/// last frame actually took.
		/// </summary>
		public static float deltaTime { get { return 1f / (Application.targetFrameRate > 0 ? Application.targetFrameRate : 30); } }
		public static float time { get { return now; } }
		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }
	}
}

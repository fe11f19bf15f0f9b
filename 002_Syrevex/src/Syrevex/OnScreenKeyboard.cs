/*
 * Starts the touch keyboard program when it exists and remembers the process so Hide can kill it.
 * Failures are only logged or ignored.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Syrevex
{
	/// <summary>
	/// Shows and hides the system's touch keyboard (the TabTip program of Windows).
	/// </summary>
	public static class OnScreenKeyboard
	{
		private static Process keyboardProcess;

		private static string KeyboardPath
		{
			get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles), "microsoft shared\\ink\\TabTip.exe"); }
		}

		public static void Show()
		{
			try
			{
				if (File.Exists(KeyboardPath))
				{
					// A second Show replaces the stored process, so Hide kills only the latest
					// one.
					keyboardProcess = Process.Start(KeyboardPath);
				}
			}
			catch (Exception e)
			{
				UnityEngine.Debug.Log("OnScreenKeyboard: " + e.Message);
			}
		}

		public static void Hide()
		{
			try
			{
				if (keyboardProcess != null && !keyboardProcess.HasExited)
				{
					keyboardProcess.Kill();
				}
			}
			catch (InvalidOperationException)
			{
			}
			// Cleared even when Kill fails, so the next Hide does nothing.
			keyboardProcess = null;
		}
	}
}

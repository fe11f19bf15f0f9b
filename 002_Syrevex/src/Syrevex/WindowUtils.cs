using System;
using System.Runtime.InteropServices;
using System.Text;

namespace Syrevex
{
	/// <summary>
	/// The player's window through user32: title, show state, command line, and the placement of
	/// the browser window (SenseBrowser) over the share dialog.
	/// </summary>
	public class WindowUtils
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct RECT
		{
			public int left, top, right, bottom;
		}

		[StructLayout(LayoutKind.Sequential)]
		private struct POINT
		{
			public int x, y;
		}

		private delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

		private const int SW_MAXIMIZE = 3;
		private const int SW_MINIMIZE = 6;
		private const int ORIENTATION_PREFERENCE_LANDSCAPE = 1;

		[DllImport("user32.dll")]
		private static extern IntPtr GetActiveWindow();
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern int GetWindowTextLength(IntPtr hWnd);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern int GetWindowText(IntPtr hWnd, StringBuilder text, int count);
		[DllImport("user32.dll", CharSet = CharSet.Unicode)]
		private static extern bool SetWindowText(IntPtr hWnd, string text);
		[DllImport("user32.dll")]
		private static extern bool ShowWindow(IntPtr hWnd, int cmdShow);
		[DllImport("user32.dll")]
		private static extern bool SetDisplayAutoRotationPreferences(int orientation);
		[DllImport("user32.dll")]
		private static extern bool EnumWindows(EnumWindowsProc proc, IntPtr lParam);
		[DllImport("user32.dll")]
		private static extern uint GetWindowThreadProcessId(IntPtr hWnd, out uint processId);
		[DllImport("user32.dll")]
		private static extern bool IsWindowVisible(IntPtr hWnd);
		[DllImport("user32.dll")]
		private static extern bool GetClientRect(IntPtr hWnd, out RECT rect);
		[DllImport("user32.dll")]
		private static extern bool ClientToScreen(IntPtr hWnd, ref POINT point);
		[DllImport("user32.dll")]
		private static extern bool MoveWindow(IntPtr hWnd, int x, int y, int width, int height, bool repaint);

		public WindowUtils()
		{
		}

		/// <summary>
		/// The player's window: the active window of the main thread; Zero when unknown.
		/// </summary>
		public IntPtr GetAppWindowHandle()
		{
			return GetActiveWindow();
		}

		public void MaximizeApplicationWindow()
		{
			ShowWindow(GetActiveWindow(), SW_MAXIMIZE);
		}

		public void MinimizeApplicationWindow()
		{
			ShowWindow(GetActiveWindow(), SW_MINIMIZE);
		}

		public string GetWindowTitle(IntPtr window)
		{
			StringBuilder title = new StringBuilder(GetWindowTextLength(window) + 1);
			GetWindowText(window, title, title.Capacity);
			return title.ToString();
		}

		public void ChangeWindowTitle(IntPtr window, string title)
		{
			SetWindowText(window, title);
		}

		/// <summary>
		/// The program's arguments without the program itself; null when there are none.
		/// </summary>
		public string[] GetCommandLineParameters()
		{
			string[] args = Environment.GetCommandLineArgs();
			if (args.Length < 2)
			{
				return null;
			}
			string[] parameters = new string[args.Length - 1];
			Array.Copy(args, 1, parameters, 0, parameters.Length);
			return parameters;
		}

		public void SetScreenOrientationToLandscape()
		{
			SetDisplayAutoRotationPreferences(ORIENTATION_PREFERENCE_LANDSCAPE);
		}

		/// <summary>
		/// "L T W H" in WPF units (1/96 inch) for SenseBrowser's command line.
		/// </summary>
		public string GetBrowserWindowPosition(IntPtr appWindow, int centerX, int centerY, int width, int height)
		{
			int left, top;
			GetBrowserRect(appWindow, centerX, centerY, width, height, out left, out top);
			double scale = 96.0 / DisplayMetricsFactory.GetDisplayMetrics().GetScreenDPI().x;
			return (int)(left * scale) + " " + (int)(top * scale) + " " + (int)(width * scale) + " " + (int)(height * scale);
		}

		/// <summary>
		/// The visible top-level window of the process; Zero until it has one.
		/// </summary>
		public IntPtr GetBrowserWindowHandle(int processId)
		{
			IntPtr found = IntPtr.Zero;
			EnumWindows(delegate(IntPtr hWnd, IntPtr lParam)
			{
				uint windowProcess;
				GetWindowThreadProcessId(hWnd, out windowProcess);
				if (windowProcess == (uint)processId && IsWindowVisible(hWnd))
				{
					found = hWnd;
					return false;
				}
				return true;
			}, IntPtr.Zero);
			return found;
		}

		public void SetBrowserWindowPosition(IntPtr appWindow, IntPtr browserWindow, int centerX, int centerY, int width, int height)
		{
			int left, top;
			GetBrowserRect(appWindow, centerX, centerY, width, height, out left, out top);
			MoveWindow(browserWindow, left, top, width, height, true);
		}

		/// <summary>
		/// The dialog in screen pixels: NGUI's pixel-perfect units (1 unit = 1 pixel), centred on the
		/// window's client area with y up; the result's top-left corner has y down.
		/// </summary>
		private void GetBrowserRect(IntPtr appWindow, int centerX, int centerY, int width, int height, out int left, out int top)
		{
			RECT client;
			POINT origin = new POINT();
			GetClientRect(appWindow, out client);
			ClientToScreen(appWindow, ref origin);
			left = origin.x + client.right / 2 + centerX - width / 2;
			top = origin.y + client.bottom / 2 - centerY - height / 2;
		}
	}
}

using System;
using System.Runtime.InteropServices;

namespace Syrevex
{
	/// <summary>
	/// Display metrics of the Windows desktop, read with gdi32 GetDeviceCaps on the screen's DC.
	/// </summary>
	public class DisplayMetricsWindows : DisplayMetrics
	{
		private const int DESKTOPVERTRES = 117;
		private const int DESKTOPHORZRES = 118;

		[DllImport("user32.dll")]
		private static extern IntPtr GetDC(IntPtr hWnd);
		[DllImport("user32.dll")]
		private static extern int ReleaseDC(IntPtr hWnd, IntPtr hdc);
		[DllImport("gdi32.dll")]
		private static extern int GetDeviceCaps(IntPtr hdc, int index);

		public DisplayMetricsWindows()
		{
		}

		private static int GetCaps(int index)
		{
			IntPtr hdc = GetDC(IntPtr.Zero);
			int value = GetDeviceCaps(hdc, index);
			ReleaseDC(IntPtr.Zero, hdc);
			return value;
		}

		public override Point GetScreenDPI()
		{
			Point dpi;
			dpi.x = GetCaps((int)DeviceCap.LOGPIXELSX);
			dpi.y = GetCaps((int)DeviceCap.LOGPIXELSY);
			return dpi;
		}

		public override Point GetScreenSizeinMillimeters()
		{
			Point size;
			size.x = GetCaps((int)DeviceCap.HORZSIZE);
			size.y = GetCaps((int)DeviceCap.VERTSIZE);
			return size;
		}

		public override int GetResolutionScreenWidth()
		{
			return GetCaps((int)DeviceCap.HORZRES);
		}

		public override int GetResolutionScreenHeight()
		{
			return GetCaps((int)DeviceCap.VERTRES);
		}

		public override int GetNativeResolutionWidth()
		{
			return GetCaps(DESKTOPHORZRES);
		}

		public override int GetNativeResolutionHeight()
		{
			return GetCaps(DESKTOPVERTRES);
		}

		/// <summary>
		/// The Windows display scaling in percent (100 at 96 DPI).
		/// </summary>
		public override int GetWindowsScaleOverride()
		{
			return GetCaps((int)DeviceCap.LOGPIXELSX) * 100 / 96;
		}

		/// <summary>
		/// Native pixels per inch along the diagonal; the logical DPI when the size is unknown.
		/// </summary>
		public override int GetPhyscialScreenDPI()
		{
			double inches = GetPhyscialScreenDiagonal();
			if (inches <= 0)
			{
				return GetCaps((int)DeviceCap.LOGPIXELSX);
			}
			double w = GetNativeResolutionWidth();
			double h = GetNativeResolutionHeight();
			return (int)Math.Round(Math.Sqrt(w * w + h * h) / inches);
		}

		/// <summary>
		/// The diagonal in inches.
		/// </summary>
		public override double GetPhyscialScreenDiagonal()
		{
			Point size = GetScreenSizeinMillimeters();
			return Math.Sqrt((double)size.x * size.x + (double)size.y * size.y) / 25.4;
		}
	}
}

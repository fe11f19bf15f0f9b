using UnityEngine;

namespace Syrevex
{
	/// <summary>
	/// Display metrics.
	/// </summary>
	public abstract class DisplayMetrics
	{
		// From MSDN GetDeviceCaps function (windef.h)
		public enum DeviceCap
		{
			/// <summary>
			/// These are the GetDeviceCaps index constants. They must match windef.h exactly,
			/// because they are passed to that function as the index.
			/// </summary>
			LOGPIXELSX = 88,  // Logical pixels inch in X
			LOGPIXELSY = 90,   // Logical pixels inch in Y

			HORZSIZE = 4,     // Horizontal size in millimeters
			VERTSIZE = 6,     // Vertical size in millimeters
			
			HORZRES = 8,      // Horizontal width in pixels
			VERTRES = 10     // Vertical height in pixels
		};

		// A point struct.
		public struct Point
		{
			public int x;
			public int y;
		};

		// Properties
		public float Density {get; set;}
		
		/// <summary>
		/// Gets or sets the density DP.
		/// </summary>
		/// <value>The density DP.</value>
		public int DensityDPI {get; set;}
		
		/// <summary>
		/// Gets or sets the height pixels.
		/// </summary>
		/// <value>The height pixels.</value>
		public int HeightPixels {get; set; }
		
		/// <summary>
		/// Gets or sets the width pixels.
		/// </summary>
		/// <value>The width pixels.</value>
		public int WidthPixels { get; set; }
		
		/// <summary>
		/// Gets or sets the scaled density.
		/// </summary>
		/// <value>The scaled density.</value>
		public float ScaledDensity { get; set; }
		
		/// <summary>
		/// Gets or sets the x dpi.
		/// </summary>
		/// <value>The x dpi.</value>
		public float XDPI { get; set; }
		
		/// <summary>
		/// Gets or sets the y dpi.
		/// </summary>
		/// <value>The y dpi.</value>
		public float YDPI { get; set; }

		/// <summary>
		/// Each platform subclass supplies these. PixelPerfectDPIScaler reads only WidthPixels,
		/// HeightPixels, XDPI and YDPI.
		/// </summary>
		public abstract Point GetScreenDPI();
		public abstract int GetResolutionScreenWidth();
		public abstract int GetNativeResolutionWidth();
		public abstract int GetNativeResolutionHeight();
		public abstract int GetResolutionScreenHeight();
		public abstract int GetWindowsScaleOverride();
		public abstract int GetPhyscialScreenDPI();
		public abstract double GetPhyscialScreenDiagonal();
		public abstract Point GetScreenSizeinMillimeters();
	}
}

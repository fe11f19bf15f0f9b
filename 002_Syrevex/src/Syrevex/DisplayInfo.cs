/*
 * Toggles an on-screen readout of display metrics when the 'd' key is typed: OnGUI flips
 * showDisplayInfo and either fills displayLabel from GetScreenStats or clears it. GetScreenStats
 * reads from the metrics object that Start takes from DisplayMetricsFactory.
 */
using UnityEngine;

namespace Syrevex
{
	public class DisplayInfo : MonoBehaviour
	{
		public UILabel displayLabel;
		public bool showDisplayInfo;
		public int editorScale = 1;
		/// <summary>
		/// Reference density for GetScale, which divides Screen.dpi by this value.
		/// </summary>
		public int baseDPI = 96;
		private DisplayMetrics wMetrics;
		
		// Use this for initialization
		public void Start ()
		{
			wMetrics = DisplayMetricsFactory.GetDisplayMetrics ();
		}
		
		void OnGUI ()
		{
			// Showing the readout takes a snapshot of the stats; the text is not refreshed until
			// it is toggled off and on again.
			if ((Event.current.isKey) && (Event.current.character == 'd')) {
				showDisplayInfo = !showDisplayInfo;
				if (showDisplayInfo) {
					displayLabel.text = GetScreenStats ();
				}
				else {
					displayLabel.text = string.Empty;
				}
			}
		}
		
		public string GetScreenStats ()
		{
			int scale = GetScale ();
			DisplayMetrics.Point screenSizeMm = wMetrics.GetScreenSizeinMillimeters ();
			DisplayMetrics.Point screenDpi = wMetrics.GetScreenDPI ();
			double diag = wMetrics.GetPhyscialScreenDiagonal ();
			int ppi = wMetrics.GetPhyscialScreenDPI ();
			int phyWidth = wMetrics.GetResolutionScreenWidth ();
			int phyHeight = wMetrics.GetResolutionScreenHeight ();
			int overRide = wMetrics.GetWindowsScaleOverride ();
			int nativeWidth = wMetrics.GetNativeResolutionWidth ();
			int nativeHeight = wMetrics.GetNativeResolutionHeight ();
			float aspect = (float)Screen.width / (float)Screen.height;
			string sStats = "nativeWidth = " + nativeWidth + "\nnativeHeight = " + nativeHeight + "\nscaleOverride = " + overRide +
				"\ndpiX = " + screenDpi.x + "\ndpiY = " + screenDpi.y + "\nphyWidth = " + phyWidth + "\nphyHeight = " + phyHeight +
					"\nppi = " + ppi + "\nDiag = " + diag + "\nxSize = " + screenSizeMm.x + "\nySize = " + screenSizeMm.y + "\nscale = " + scale +
					"\naspect = " + aspect + "\nwidth = " + Screen.width + "\nheight = " + Screen.height + "\nDPI = " + Screen.dpi +
					"\nRes Width = " + Screen.currentResolution.width + "\nRes Height = " + Screen.currentResolution.height;

			return sStats;
		}
		
		public int GetScale ()
		{
			if (Application.isEditor) {
				return editorScale;
			}
			// Float division then rounding: 130 dpi over 96 gives 1.354, rounding to 1, and a dpi
			// of 0 rounds to 0, which Mathf.Max lifts to 1.
			return Mathf.Max (1, Mathf.RoundToInt (Screen.dpi / baseDPI));
		}
	}
}

using UnityEngine;

namespace Syrevex
{
	public static class DisplayMetricsFactory
	{
		/// <summary>
		/// Gets the display metrics.
		/// </summary>
		/// <returns>The display metrics.</returns>
		public static DisplayMetrics GetDisplayMetrics()
		{
			// Creates a new instance on every call; nothing is cached.
			return new DisplayMetricsWindows();
		}
	}
}

using System;
using UnityEngine;
using System.Collections.Generic;

namespace Syrevex
{
	/// <summary>
	/// Pixel perfect DPI scaler.
	/// </summary>
	public class PixelPerfectDPIScaler : MonoBehaviour
	{
		/// <summary>
		/// The DPI of the display in dots per inch.
		/// </summary>
		private float densityDPI;
		
		/// <summary>
		/// The base display DPI.
		/// </summary>
		public int baseDPI = 160;
		
		/// <summary>
		/// Scale to use when running the app in the Unity editor.
		/// </summary>
		[Range(1, 4)]
		public int editorScale = 1;
		
		/// <summary>
		/// The UI roots to update.
		/// </summary>
		public UIRoot[] uiRoots;

		/// <summary>
		/// The atlases to select for the current display scale.
		/// </summary>
		public UIAtlas[] referenceAtlases;
		
		/// <summary>
		/// Table of original atlas references.
		/// </summary>
		private Dictionary<UIAtlas, UIAtlas> atlasReferences;
		public UILabel debugLine1;
		public UILabel debugLine2;
		public UILabel debugLine3;
		public UILabel debugLine4;

		/// <summary>
		/// Static copy for GetDensityDPIScale. It is set at the end of Awake, so reads before then
		/// return 0.
		/// </summary>
		public static float s_densityDPI;

        // Public functions

		/// <summary>
		/// Start this instance.
		/// </summary>
		public void Awake()
		{

			if(Application.isEditor)
			{
				// In the editor the scale is editorScale itself (1 to 4), not a DPI ratio.
				densityDPI = (float)(editorScale);
			}
			else if(Application.platform == RuntimePlatform.Android)
			{
				DisplayMetrics dm =  DisplayMetricsFactory.GetDisplayMetrics();

				if(dm != null)
				{
					// Do this calculation for both phones and tablets.
					float inches = CalculateAndroidScreenSize(dm.WidthPixels, dm.HeightPixels, dm.XDPI, dm.YDPI);
					int actualDPI = CalcActualDPI (dm.WidthPixels, dm.HeightPixels, inches);
					densityDPI = (float) actualDPI / (float)(baseDPI);
						
					// Values outside (0, 6] fall back to Screen.dpi / baseDPI.
					if ((densityDPI <= 0) || (densityDPI > 6))
					{
						// In case all else fails, fall back to Unity method if things are not terribly off.
						densityDPI = Screen.dpi / (float)(baseDPI);
					}
					if(debugLine1 != null)
					{
						debugLine1.text = string.Format(" actualDPI = " + actualDPI + " densityDPIScale = " + densityDPI + " AndroidScreenSize = " + inches);
					}
					if(debugLine2 != null)
					{
						// Integer division, so 440 / 160 gives 2.
						int actualDPIScaleCalcualted = actualDPI / baseDPI;
						float yScaledDensity = Screen.dpi / 160.0f;
						debugLine2.text = string.Format("actualDPIScaleCalcualted = " + actualDPIScaleCalcualted + " yScaledDensity = " + yScaledDensity);
					}
					if(debugLine3 != null)
					{
						debugLine3.text = string.Format("HeightPixels = " + dm.HeightPixels +  " WidthPixels = " + dm.WidthPixels + " Screen.dpi = " + Screen.dpi);
					}
				}
                
			}
			else
			{
				// Mac, Windows, Web.
				densityDPI = (Screen.dpi / (float)(baseDPI));
			}
			// A screen that reports no DPI is not scaled.
			if (densityDPI <= 0)
			{
				densityDPI = 1.0f;
			}
			
			// Cache the atlas references if in the editor.
			if (Application.isEditor)
			{
				// Atlas changes made in play mode persist in the editor, so the original
				// replacements are cached here and put back on quit.
				CacheAtlasReferences();
			}
			
			// Update the reference atlases to use.
			UpdateReferenceAtlases();
			
			// Update the UI root.
			UpdateUIRoots();
			s_densityDPI = densityDPI;
		}

		public static float GetDensityDPIScale()
		{
			return s_densityDPI;
		}

		/// <summary>
		/// b is the width in inches, from diag² = b² + (a·b)², and c is the height. The result is x
		/// pixels per inch, truncated, or 0 when either dimension is 0.
		/// </summary>
		public int CalcActualDPI(int x, int y, float diag)
		{
			/* x and y are absolute pixels, diag is diagonal size in inches*/
			/* y:x = a:b*/
			if(y == 0 || x == 0)
				return 0;
			
			double a = (double)(y)/(double)(x);
			double b = Math.Sqrt(Math.Pow(diag,2)/(1+Math.Pow(a,2)));
			double c = b * a;
			double xppi = x / b;
			double yppi = y / c;
			
			if(debugLine4 != null)
			{
				debugLine4.text = string.Format("xppi = " + xppi + " yppi = " + yppi);
			}
			return (int)(xppi);
		}

		public float CalculateAndroidScreenSize(int widthPixels,  int heightPixels, float xDPI, float yDPI)
		{/* Note In a landscape orientation the physical height is the width and the Physical width is the height*/
			double physicalHeightInchesSquared;
			double physicalWidthInchesSquared;
			if(Screen.orientation == ScreenOrientation.LandscapeLeft || Screen.orientation == ScreenOrientation.LandscapeRight)
		{ 
				physicalHeightInchesSquared = widthPixels / yDPI * (widthPixels / yDPI);
				physicalWidthInchesSquared = heightPixels / xDPI * (heightPixels / xDPI);				
			}
			else
			{// Portrait
				physicalHeightInchesSquared = widthPixels / xDPI * (widthPixels / xDPI);
				physicalWidthInchesSquared = heightPixels / yDPI * (heightPixels / yDPI);				
			}
			return (float)Math.Sqrt(physicalHeightInchesSquared + physicalWidthInchesSquared);
		}
	
		public void OnApplicationQuit()
		{
			// Restore the original atlas references if in the editor.
			if (Application.isEditor)
			{
				RestoreAtlasReferences();
			}
		}
		
		public void Update() 
		{
			UpdateUIRoots();
		}
		
		// Private functions.
		/// <summary>
		/// Updates the reference atlases.
		/// </summary>
		private void UpdateReferenceAtlases()
		{
			// Find the next highest valid integer scale to use based on the display DPI.
			int textureScale = (int)Math.Ceiling(densityDPI);
			for (int i = 0; i < referenceAtlases.Length; i++)
			{
				UIAtlas referenceAtlas = referenceAtlases[i];
				
				// Search scales less than the max scale to find the best resource size match.
				string goalName = String.Empty;
				for (int testScale = textureScale; testScale >= 1; --testScale)
				{
					// Set the goal resource name to find.
					goalName = String.Format("{0}@{1}x", referenceAtlas.name, testScale);
					
					// Check whether the existing reference equals the goal name.
					// Do not scan for the goal resource if it is equal.
					if (referenceAtlas.replacement != null && referenceAtlas.replacement.name == goalName)
					{
						break;
					}
					
					// Search for the goal resource.
					UIAtlas goalAtlas = Resources.Load<UIAtlas>(goalName);
					if (goalAtlas)
					{
						referenceAtlas.replacement = goalAtlas;
						break;
					}
				}
			}
		}
		
		/// <summary>
		/// Updates the UI roots.
		/// </summary>
		private void UpdateUIRoots()
		{
			// Update the resizable UI roots.
			int uiRootScale = Mathf.RoundToInt(Screen.height/ densityDPI );
			for (int i = 0; i < uiRoots.Length; i++)
			{
				UIRoot uiRoot = uiRoots[i];
				
				if (uiRoot.scalingStyle != UIRoot.Scaling.Constrained)
				{
					uiRoot.scalingStyle = UIRoot.Scaling.Constrained;
				}

				if (uiRoot.manualHeight != uiRootScale)
				{
					uiRoot.manualHeight = uiRootScale;
				}
			}
		}
		
		/// <summary>
		/// Caches the atlas references.
		/// </summary>
		private void CacheAtlasReferences()
		{
			// Keyed by atlas, so a duplicate in referenceAtlases keeps only one entry.
			atlasReferences = new Dictionary<UIAtlas, UIAtlas>();
			foreach (UIAtlas atlas in referenceAtlases)
			{
				atlasReferences[atlas] = atlas.replacement;
			}
		}
		
		/// <summary>
		/// Restores the atlas references.
		/// </summary>
		private void RestoreAtlasReferences()
		{
			foreach (KeyValuePair<UIAtlas, UIAtlas> entry in atlasReferences)
			{
				entry.Key.replacement = entry.Value;
			}
		}
	}
}

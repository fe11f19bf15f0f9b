/*
 * Screen-space helpers for edit handles: sizes given in inches become pixels through Screen.dpi,
 * hit tests compare squared distances against those sizes, and handles are drawn as a cached
 * circle texture in pixel coordinates. GetPointTexture builds that texture from DrawCircle in the
 * edit control colour on first use.
 */
using UnityEngine;

namespace Syrevex
{
	public class EditUtils
	{
		// In inches.
		private const float pointWidthInches = 0.15f;
		private const float pointHeightInches = 0.15f;
		private const float thinLineThicknessInches = 0.025f;
		private const float thickLineThicknessInches = 0.04f;

		public enum RangeType
		{
			StrictRange = 0,
			MouseRange = 1,
			TouchRange = 2
		}
		
		private static Texture2D mPointTexture = null;

		/// <summary>
		/// Clamps each axis to 0..size-1, so on a 1920-wide screen x=-3 becomes 0 and x=1920
		/// becomes 1919.
		/// </summary>
		public static Vector2 ClampToScreen(Vector2 rawPoint) {
			Vector2 p = rawPoint;
			if(0.0f > p.x)
			{
				p.x = 0.0f;
			}
			else if(Screen.width <= p.x)
			{
				p.x = Screen.width-1;
			}
			if(0.0f > p.y)
			{
				p.y = 0.0f;
			}
			else if(Screen.height <= p.y)
			{
				p.y = Screen.height-1;
			}
			
			return p;
		}
		
		/// <summary>
		/// Mirrors y about the screen height: on a 1080-high screen y=100 becomes 980.
		/// </summary>
		public static Vector2 InvertPoint(Vector2 clampedPoint) {
			Vector2 p = clampedPoint;
			p.y = Screen.height - p.y;
			return p;
		}
		
		public static int PointWidth {
			// Truncates to whole pixels: at 96 dpi, 0.15 * 96 = 14.4 gives 14; a Screen.dpi of 0
			// gives 0.
			get { return (int)(pointWidthInches * Screen.dpi); }
		}

		public static int PointHeight {
			get { return (int)(pointHeightInches * Screen.dpi); }
		}

		public static int ThinLineThickness {
			get { return (int)(thinLineThicknessInches * Screen.dpi); }
		}
		
		public static int ThickLineThickness {
			get { return (int)(thickLineThicknessInches * Screen.dpi); }
		}

		public static bool isClose(Vector2 point1, Vector2 point2, RangeType rType)
		{
			float rangeMultiplier;
			switch (rType)
			{
			case RangeType.StrictRange:
				rangeMultiplier = .5f;
				break;
			case RangeType.MouseRange:
				rangeMultiplier = 2;
				break;
			case RangeType.TouchRange:
				rangeMultiplier = 4;
				break;
			default:
				rangeMultiplier = 1;
				break;
			}

			// The threshold is the diagonal of the scaled point box: at 96 dpi with MouseRange, 14
			// * 2 = 28 per side gives 28² + 28² = 1568, about 39.6 pixels.
			float localPointWidth = PointWidth * rangeMultiplier;
			float localPointHeight = PointHeight * rangeMultiplier;
			float sqrDist = (localPointWidth * localPointWidth) + (localPointHeight * localPointHeight);
		
			return ((point1 - point2).sqrMagnitude < sqrDist);
		}
		
		public static Texture2D GetPointTexture()
		{
			// Built once and cached, so the texture's size follows the dpi at the first call.
			if(null == mPointTexture)
			{
				mPointTexture = DrawCircle.CreateTexture(EditUtils.PointWidth, EditUtils.PointHeight,
				                                         new Color32(EditUtils.EditControlRed, EditUtils.EditControlGreen, EditUtils.EditControlBlue, 255));
			}
			return mPointTexture;
		}
		
		public static void DrawPoint(float x, float y)
		{
			GL.PushMatrix();
			// The pixel matrix makes x and y screen pixels; the push and pop restore the caller's
			// matrices.
			GL.LoadPixelMatrix();
		
			Graphics.DrawTexture(new Rect(x-EditUtils.PointWidth*.5f, y-EditUtils.PointHeight*.5f,
			                              EditUtils.PointWidth, EditUtils.PointHeight), GetPointTexture());
			
			GL.PopMatrix();
		}
		
		public static void DrawTextureAtPoint(float x, float y, Texture2D tex)
		{
			int texWidth = tex.width;
			int texHeight = tex.height;
			GL.PushMatrix();
			GL.LoadPixelMatrix();
		
			Graphics.DrawTexture(new Rect(x-(texWidth*0.5f), y-(texHeight*.5f),
			                              texWidth, texHeight), tex);
			
			GL.PopMatrix();
		}
		
		public static byte EditControlRed { get { return 0; } }
		public static byte EditControlGreen { get { return 205; } }
		public static byte EditControlBlue { get { return 164; } }
		
		public static Color GetEditControlColor(int alpha = 255) { return new Color(EditControlRed / 255.0f, EditControlGreen / 255.0f, EditControlBlue / 255.0f, alpha / 255.0f); }
		
		public static Color EditControlColor { get { return GetEditControlColor(); } }
	}
}

/*
 * Builds filled-ellipse pixel patterns as Color32 arrays and turns them into textures:
 * CreateTexture calls CreatePattern, which centres an ellipse the size of the whole image through
 * CreateOffsetPattern.
 */
using UnityEngine;

namespace Syrevex
{	
	class DrawCircle
	{
		public static Color32[] CreateOffsetPattern(int totalWidth, int totalHeight, int patternWidth, int patternHeight, int centerX, int centerY, Color32 c)
		{
			Color32[] retPattern = null;
			try
			{
				retPattern = new Color32[totalWidth*totalHeight];
			}
			catch (System.Exception)
			{
				// Returns null instead of throwing when the buffer cannot be allocated;
				// CreateTexture passes that null on.
				return null;	// bad alloc
			}
			
			int patternHalfWidth = patternWidth / 2;
			// These scalars turn a pixel offset into a distance in units of the half-size, so 1
			// marks the ellipse edge.
			float patternScalarX = 1.0f / patternHalfWidth;
			
			int patternHalfHeight = patternHeight / 2;
			float patternScalarY = 1.0f / patternHalfHeight;

			for (int j = 0; j < totalHeight; j++)
			{
				int lineOffset = j*totalWidth;
				
				int dy = j - centerY;
				float distFromYCenter = dy * patternScalarY;
				float distFromYCenterSq = distFromYCenter * distFromYCenter;
				for (int i = 0; i < totalWidth; i++)
				{
					int dx = i - centerX;
					float distFromXCenter = dx * patternScalarX;
					
					int dstOffset = lineOffset + i;
					float result = distFromXCenter*distFromXCenter + distFromYCenterSq;
					// Pixels strictly inside the unit ellipse get c, the rest are transparent.
					// Example: width 10, centre 5, scalar 0.2; on the centre row i=9 gives 0.64
					// and is filled, while i=0 gives 1.0 and is not.
					if (1 > result)
					{
						retPattern[dstOffset] = c;
					}
					else
					{
						retPattern[dstOffset].r = 0;
						retPattern[dstOffset].g = 0;
						retPattern[dstOffset].b = 0;
						retPattern[dstOffset].a = 0;
					}
				}
			}
			return retPattern;
		}

		public static Color32[] CreatePattern(int width, int height, Color32 c)
		{
			return CreateOffsetPattern(width, height, width, height, width / 2, height / 2, c);
		}

		public static Texture2D CreateTexture(int width, int height, Color32 c)
		{
			Color32[] pattern = CreatePattern(width, height, c);
			if (pattern == null)
			{
				return null;
			}

			Texture2D tex = new UnityEngine.Texture2D(width, height);
			tex.SetPixels32(pattern);
			tex.Apply();
			return tex;
		}
	}
}

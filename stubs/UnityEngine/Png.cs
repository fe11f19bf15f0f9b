// Stands in for the image codec of Unity's Texture2D (EncodeToPNG, LoadImage): handed on to System.Drawing
// (libgdiplus under Mono). Unity's rows run bottom to top, the bitmap's top to bottom.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	static class Png
	{
		public static byte[] Encode(Color32[] px, int w, int h) {
			var bgra = new byte[w * h * 4];
			for (int y = 0, o = 0; y < h; y++)
				for (int x = 0; x < w; x++) {
					var c = px[(h - 1 - y) * w + x];
					bgra[o++] = c.b; bgra[o++] = c.g; bgra[o++] = c.r; bgra[o++] = c.a;
				}
			using (var bmp = new Bitmap(w, h, PixelFormat.Format32bppArgb)) {
				var bits = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
				Marshal.Copy(bgra, 0, bits.Scan0, bgra.Length);
				bmp.UnlockBits(bits);
				var png = new MemoryStream();
				bmp.Save(png, ImageFormat.Png);
				return png.ToArray();
			}
		}

		public static Color32[] Decode(byte[] data, out int w, out int h) {
			Bitmap bmp = null;
			try { bmp = new Bitmap(new MemoryStream(data)); w = bmp.Width; h = bmp.Height; }
			catch (ArgumentException) { if (bmp != null) bmp.Dispose(); w = h = 0; return null; }
			using (bmp) {
				var bgra = new byte[w * h * 4];
				var bits = bmp.LockBits(new Rectangle(0, 0, w, h), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				Marshal.Copy(bits.Scan0, bgra, 0, bgra.Length);
				bmp.UnlockBits(bits);
				var px = new Color32[w * h];
				for (int y = 0, o = 0; y < h; y++)
					for (int x = 0; x < w; x++, o += 4)
						px[(h - 1 - y) * w + x] = new Color32(bgra[o + 2], bgra[o + 1], bgra[o], bgra[o + 3]);
				return px;
			}
		}
	}
}

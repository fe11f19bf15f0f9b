// Stands in for UnityEngine.Texture, Texture2D, RenderTexture, Sprite, SpriteRenderer and MovieTexture:
// pixel holders with PNG reading and writing; nothing is rendered, so what is read from the screen is blank.
using System;

namespace UnityEngine
{
	public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }
	public enum FilterMode { Point = 0, Bilinear = 1 }

	public class Texture : Object
	{
		internal int w, h;
		public int width { get { return w; } }
		public int height { get { return h; } }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
	}

	public sealed class Texture2D : Texture
	{
		Color32[] px;
		public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) {
			w = width; h = height; this.format = format;
			px = new Color32[w * h];
			for (int i = 0; i < px.Length; i++) px[i] = new Color32(205, 205, 205, 255);
		}
		public TextureFormat format { get; private set; }

		int Index(int x, int y) {
			if (wrapMode == TextureWrapMode.Repeat) { x = ((x % w) + w) % w; y = ((y % h) + h) % h; }
			else { x = Mathf.Clamp(x, 0, w - 1); y = Mathf.Clamp(y, 0, h - 1); }
			return y * w + x;
		}
		Color32 Fix(Color32 c) { if (format == TextureFormat.RGB24) c.a = 255; return c; }
		public Color GetPixel(int x, int y) { return px[Index(x, y)]; }
		public void SetPixel(int x, int y, Color c) { px[Index(x, y)] = Fix(c); }
		public Color[] GetPixels() { return Array.ConvertAll(px, c => (Color)c); }
		public void SetPixels(Color[] colors) {
			if (colors.Length < px.Length) throw new ArgumentException("Array size must be at least width*height");
			for (int i = 0; i < px.Length; i++) px[i] = Fix(colors[i]);
		}
		public Color32[] GetPixels32() { return (Color32[])px.Clone(); }
		public void SetPixels32(Color32[] colors) {
			if (colors.Length < px.Length) throw new ArgumentException("Array size must be at least width*height");
			for (int i = 0; i < px.Length; i++) px[i] = Fix(colors[i]);
		}
		/// <summary>
		/// Unity uploads the pixels to the GPU here, but both overloads do nothing because only the
		/// array in memory exists.
		/// </summary>
		public void Apply() { }
		public void Apply(bool updateMipmaps) { }
		public bool Resize(int width, int height) { w = width; h = height; px = new Color32[w * h]; return true; }
		/// <summary>
		/// This ignores the source position and the active RenderTexture and writes opaque black,
		/// and pixels past the right or top edge are dropped quietly.
		/// </summary>
		public void ReadPixels(Rect source, int destX, int destY) {
			for (int j = 0; j < (int)source.height; j++)
				for (int i = 0; i < (int)source.width; i++)
					if (destX + i < w && destY + j < h) px[(destY + j) * w + destX + i] = new Color32(0, 0, 0, 255);
		}
		public bool LoadImage(byte[] data) {
			int nw, nh;
			var p = Png.Decode(data, out nw, out nh);
			if (p == null) { Resize(8, 8); for (int i = 0; i < px.Length; i++) px[i] = new Color32(255, 0, 255, 255); return false; }
			w = nw; h = nh; px = p;
			format = TextureFormat.RGBA32;
			return true;
		}
		public byte[] EncodeToPNG() { return Png.Encode(px, w, h); }
	}

	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth) { w = width; h = height; this.depth = depth; }
		public int depth { get; set; }
		public static RenderTexture active { get; set; }
		/// <summary>
		/// This allocates nothing, unlike Unity, which creates the GPU surface here.
		/// </summary>
		public bool Create() { return true; }
	}

	public sealed class Sprite : Object
	{
		public Texture2D texture { get; private set; }
		public Rect rect { get; private set; }
		public Rect textureRect { get { return rect; } }
		/// <summary>
		/// The pivot and pixelsPerUnit are dropped here, whereas Unity keeps them on the sprite.
		/// </summary>
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) {
			return new Sprite { texture = texture, rect = rect };
		}
	}

	public sealed class SpriteRenderer : Renderer
	{
		public Sprite sprite { get; set; }
		public Color color { get; set; } = Color.white;
	}

	public sealed class MovieTexture : Texture
	{
		float startedAt = -1;
		public MovieTexture(float duration = 1) { this.duration = duration; w = h = 16; audioClip = new AudioClip { name = "movie" }; }
		public float duration { get; private set; }
		public bool loop { get; set; }
		public AudioClip audioClip { get; private set; }
		public bool isPlaying { get { return startedAt >= 0 && (loop || Time.now - startedAt < duration); } }
		public void Play() { if (!isPlaying) startedAt = Time.now; }
		public void Stop() { startedAt = -1; }
	}
}

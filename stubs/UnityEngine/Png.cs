// Stands in for the image codec of Unity's Texture2D (EncodeToPNG, LoadImage): PNG written and read here.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace UnityEngine
{
	static class Png
	{
		static readonly uint[] crcTable = new uint[256];
		static Png() {
			for (uint n = 0; n < 256; n++) {
				uint c = n;
				for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
				crcTable[n] = c;
			}
		}
		static uint Crc(byte[] b, int start, int len) {
			uint c = 0xFFFFFFFFu;
			for (int i = start; i < start + len; i++) c = crcTable[(c ^ b[i]) & 0xFF] ^ (c >> 8);
			return c ^ 0xFFFFFFFFu;
		}
		static void BE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
		static uint BE(byte[] b, int i) { return (uint)(b[i] << 24 | b[i + 1] << 16 | b[i + 2] << 8 | b[i + 3]); }
		static void Chunk(Stream s, string type, byte[] data) {
			var b = new byte[4 + data.Length];
			Encoding.ASCII.GetBytes(type, 0, 4, b, 0);
			Array.Copy(data, 0, b, 4, data.Length);
			BE(s, (uint)data.Length);
			s.Write(b, 0, b.Length);
			BE(s, Crc(b, 0, b.Length));
		}

		public static byte[] Encode(Color32[] px, int w, int h) {
			var raw = new byte[(w * 4 + 1) * h];
			for (int y = 0; y < h; y++) {
				int o = y * (w * 4 + 1) + 1;
				for (int x = 0; x < w; x++) {
					var c = px[(h - 1 - y) * w + x];
					raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
				}
			}
			var z = new MemoryStream();
			z.WriteByte(0x78); z.WriteByte(0x9C);
			using (var d = new DeflateStream(z, CompressionMode.Compress, true)) d.Write(raw, 0, raw.Length);
			uint a = 1, b2 = 0;
			foreach (var v in raw) { a = (a + v) % 65521; b2 = (b2 + a) % 65521; }
			BE(z, b2 << 16 | a);
			var hdr = new MemoryStream();
			BE(hdr, (uint)w); BE(hdr, (uint)h);
			hdr.Write(new byte[] { 8, 6, 0, 0, 0 }, 0, 5);
			var png = new MemoryStream();
			png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
			Chunk(png, "IHDR", hdr.ToArray());
			Chunk(png, "IDAT", z.ToArray());
			Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}

		public static Color32[] Decode(byte[] data, out int w, out int h) {
			w = h = 0;
			if (data == null || data.Length < 8 || data[0] != 137 || data[1] != 80 || data[2] != 78 || data[3] != 71) return null;
			int depth = 0, type = 0, interlace = 0;
			byte[] palette = new byte[0], alpha = new byte[0];
			var idat = new MemoryStream();
			for (int i = 8; i + 8 <= data.Length; ) {
				int len = (int)BE(data, i);
				var t = Encoding.ASCII.GetString(data, i + 4, 4);
				int p = i + 8;
				if (p + len > data.Length) return null;
				if (t == "IHDR") { w = (int)BE(data, p); h = (int)BE(data, p + 4); depth = data[p + 8]; type = data[p + 9]; interlace = data[p + 12]; }
				else if (t == "PLTE") { palette = new byte[len]; Array.Copy(data, p, palette, 0, len); }
				else if (t == "tRNS") { alpha = new byte[len]; Array.Copy(data, p, alpha, 0, len); }
				else if (t == "IDAT") idat.Write(data, p, len);
				else if (t == "IEND") break;
				i = p + len + 4;
			}
			int channels = type == 0 || type == 3 ? 1 : type == 2 ? 3 : type == 4 ? 2 : type == 6 ? 4 : 0;
			if (w <= 0 || h <= 0 || channels == 0 || interlace != 0) return null;
			int bits = channels * depth, stride = (w * bits + 7) / 8, bpp = Math.Max(1, bits / 8);
			var raw = new byte[(stride + 1) * h];
			try {
				idat.Position = 2;
				using (var d = new DeflateStream(idat, CompressionMode.Decompress))
					for (int n = 0, r; n < raw.Length; n += r) if ((r = d.Read(raw, n, raw.Length - n)) == 0) return null;
			} catch (InvalidDataException) { return null; }
			var prev = new byte[stride];
			var px = new Color32[w * h];
			for (int y = 0; y < h; y++) {
				var line = new byte[stride];
				Array.Copy(raw, y * (stride + 1) + 1, line, 0, stride);
				int f = raw[y * (stride + 1)];
				for (int x = 0; x < stride; x++) {
					int a = x >= bpp ? line[x - bpp] : 0, b = prev[x], c = x >= bpp ? prev[x - bpp] : 0, pr;
					switch (f) {
					case 1: pr = a; break;
					case 2: pr = b; break;
					case 3: pr = (a + b) / 2; break;
					case 4: { int q = a + b - c, pa = Math.Abs(q - a), pb = Math.Abs(q - b), pc = Math.Abs(q - c); pr = pa <= pb && pa <= pc ? a : pb <= pc ? b : c; break; }
					default: pr = 0; break;
					}
					line[x] = (byte)(line[x] + pr);
				}
				for (int x = 0; x < w; x++) {
					Func<int, int> s = ch => {
						if (depth == 16) return line[(x * channels + ch) * 2];
						if (depth == 8) return line[x * channels + ch];
						int bit = (x * channels + ch) * depth, v = (line[bit / 8] >> (8 - depth - bit % 8)) & ((1 << depth) - 1);
						return type == 3 ? v : v * 255 / ((1 << depth) - 1);
					};
					Color32 col;
					if (type == 3) {
						int k = s(0);
						col = 3 * k + 2 < palette.Length ? new Color32(palette[3 * k], palette[3 * k + 1], palette[3 * k + 2], k < alpha.Length ? alpha[k] : (byte)255) : new Color32(0, 0, 0, 255);
					} else if (channels <= 2) { byte g = (byte)s(0); col = new Color32(g, g, g, channels == 2 ? (byte)s(1) : (byte)255); }
					else col = new Color32((byte)s(0), (byte)s(1), (byte)s(2), channels == 4 ? (byte)s(3) : (byte)255);
					px[(h - 1 - y) * w + x] = col;
				}
				prev = line;
			}
			return px;
		}
	}
}

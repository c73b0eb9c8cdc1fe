// Stands in for Unity's Texture, Texture2D and Sprite: pixels kept in memory, a PNG written by a small encoder, nothing drawn.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
	public class Texture : Object
	{
		internal int m_Width, m_Height;
		public int width => m_Width;
		public int height => m_Height;
	}

	public class Texture2D : Texture
	{
		Color32[] m_Pixels;
		public Texture2D(int width, int height) { Alloc(width, height); }
		/// <summary>
		/// The format and mipChain are ignored; pixels are always held as Color32.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) : this(width, height) { }
		internal Texture2D() : this(2, 2) { }
		void Alloc(int w, int h) { m_Width = Math.Max(w, 0); m_Height = Math.Max(h, 0); m_Pixels = new Color32[m_Width * m_Height]; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = c; }
		// the screen draws nothing: what is read is blank
		public void ReadPixels(Rect source, int destX, int destY) { }
		/// <summary>
		/// Does nothing, where Unity uploads the pixels to the GPU.
		/// </summary>
		public void Apply() { }

		// reads the size from a PNG or JPEG header; the pixels stay blank (no image decoder here)
		public bool LoadImage(byte[] data, bool markNonReadable)
		{
			if (data == null || data.Length < 24) return false;
			if (data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G') { Alloc(BE(data, 16), BE(data, 20)); return true; }
			if (data[0] == 0xFF && data[1] == 0xD8)
				for (int i = 2; i + 9 < data.Length;)
				{
					if (data[i] != 0xFF) return false;
					int marker = data[i + 1], len = (data[i + 2] << 8) | data[i + 3];
					if (marker >= 0xC0 && marker <= 0xC2) { Alloc((data[i + 7] << 8) | data[i + 8], (data[i + 5] << 8) | data[i + 6]); return true; }
					i += 2 + len;
				}
			return false;
		}
		static int BE(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];

		// a real PNG of the pixels (RGBA; Unity keeps rows bottom-up, a PNG top-down)
		public byte[] EncodeToPNG()
		{
			MemoryStream raw = new MemoryStream();
			using (ZLibStream z = new ZLibStream(raw, CompressionLevel.Fastest, true))
				for (int y = m_Height - 1; y >= 0; y--)
				{
					z.WriteByte(0);
					for (int x = 0; x < m_Width; x++) { Color32 c = m_Pixels[y * m_Width + x]; z.WriteByte(c.r); z.WriteByte(c.g); z.WriteByte(c.b); z.WriteByte(c.a); }
				}
			MemoryStream png = new MemoryStream();
			png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A }, 0, 8);
			byte[] ihdr = new byte[13];
			WriteBE(ihdr, 0, m_Width); WriteBE(ihdr, 4, m_Height); ihdr[8] = 8; ihdr[9] = 6;
			Chunk(png, "IHDR", ihdr); Chunk(png, "IDAT", raw.ToArray()); Chunk(png, "IEND", new byte[0]);
			return png.ToArray();
		}
		static void WriteBE(byte[] b, int o, int v) { b[o] = (byte)(v >> 24); b[o + 1] = (byte)(v >> 16); b[o + 2] = (byte)(v >> 8); b[o + 3] = (byte)v; }
		static void Chunk(Stream s, string type, byte[] data)
		{
			byte[] head = new byte[8]; WriteBE(head, 0, data.Length);
			for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
			s.Write(head, 0, 8); s.Write(data, 0, data.Length);
			uint crc = 0xFFFFFFFF;
			for (int i = 4; i < 8 + data.Length; i++)
			{
				crc ^= i < 8 ? head[i] : data[i - 8];
				for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
			}
			byte[] c = new byte[4]; WriteBE(c, 0, (int)~crc); s.Write(c, 0, 4);
		}
	}

	public sealed class Sprite : Object
	{
		Rect m_Rect = new Rect(0, 0, 100, 100);
		float m_PixelsPerUnit = 100f;
		/// <summary>
		/// The bounds are always centred on zero because the pivot passed to Create is not kept,
		/// where Unity offsets them from the pivot.
		/// </summary>
		public Bounds bounds => new Bounds(Vector3.zero, new Vector3(m_Rect.width / m_PixelsPerUnit, m_Rect.height / m_PixelsPerUnit));
		internal Sprite() { }
		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
			new Sprite { m_Rect = rect, m_PixelsPerUnit = pixelsPerUnit, m_Name = texture != null ? texture.name : "" };
	}

	public enum TextureFormat { ARGB32 = 5, RGB24 = 3 }
}

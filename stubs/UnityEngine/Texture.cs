// Stand-in for Unity's textures: Texture2D keeps its pixels (row 0 at the bottom, as in Unity) and encodes and
// loads images through ImageSharp; a RenderTexture is never drawn into, so what is read from it is blank.
using System;
using System.IO;
using SixLabors.ImageSharp;
using SixLabors.ImageSharp.Formats.Jpeg;
using SixLabors.ImageSharp.PixelFormats;

namespace UnityEngine
{
	public enum TextureFormat
	{
		RGB24 = 3
	}

	public class Texture : Object
	{
		internal int m_width;
		internal int m_height;

		public int width { get { return m_width; } }
		public int height { get { return m_height; } }
		public float mipMapBias { get; set; }
	}

	//-------------------------------------------------------------------------
	public sealed class Texture2D : Texture
	{
		private Color32[] m_pixels;

		public Texture2D(int width, int height) { Allocate(width, height); }

		/// <summary>
		/// The format and mipChain arguments are ignored, so pixels always keep their alpha; a
		/// Unity RGB24 texture stores no alpha and reads it back as 1.
		/// </summary>
		public Texture2D(int width, int height, TextureFormat format, bool mipChain) { Allocate(width, height); }

		private void Allocate(int w, int h)
		{
			m_width = w;
			m_height = h;
			m_pixels = new Color32[w * h];
			for (int i = 0; i < m_pixels.Length; i++) { m_pixels[i] = new Color32(205, 205, 205, 255); }
		}

		public Color GetPixel(int x, int y)
		{
			// Out-of-range coordinates are always clamped here, whereas Unity clamps or repeats
			// them according to the texture's wrap mode.
			x = Mathf.Clamp(x, 0, m_width - 1);
			y = Mathf.Clamp(y, 0, m_height - 1);
			return m_pixels[y * m_width + x];
		}

		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_width || y >= m_height) { return; }
			m_pixels[y * m_width + x] = color;
		}

		public Color[] GetPixels()
		{
			Color[] result = new Color[m_pixels.Length];
			for (int i = 0; i < m_pixels.Length; i++) { result[i] = m_pixels[i]; }
			return result;
		}

		public void SetPixels(Color[] colors)
		{
			for (int i = 0; i < m_pixels.Length && i < colors.Length; i++) { m_pixels[i] = colors[i]; }
		}

		/// <summary>
		/// Empty here because the pixel array is the only copy; Unity's Apply uploads the changed
		/// pixels to the GPU.
		/// </summary>
		public void Apply() { }

		public bool Resize(int width, int height)
		{
			Allocate(width, height);
			return true;
		}

		// Reads from the active render texture (or the screen): a frame here is never drawn, so it reads blank.
		public void ReadPixels(Rect source, int destX, int destY)
		{
			RenderTexture active = RenderTexture.active;
			Color32 blank = (object)active != null ? (Color32)active.m_clearColor : new Color32(0, 0, 0, 255);
			blank.a = 255;
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					int px = destX + x, py = destY + y;
					if (px >= 0 && py >= 0 && px < m_width && py < m_height) { m_pixels[py * m_width + px] = blank; }
				}
			}
		}

		public byte[] EncodeToJPG(int quality)
		{
			using (Image<Rgba32> image = new Image<Rgba32>(m_width, m_height))
			using (MemoryStream stream = new MemoryStream())
			{
				for (int y = 0; y < m_height; y++)
				{
					for (int x = 0; x < m_width; x++)
					{
						Color32 c = m_pixels[y * m_width + x];
						image[x, m_height - 1 - y] = new Rgba32(c.r, c.g, c.b, c.a);
					}
				}
				JpegEncoder encoder = new JpegEncoder();
				encoder.Quality = Mathf.Clamp(quality, 1, 100);
				image.Save(stream, encoder);
				return stream.ToArray();
			}
		}

		// JPEG or PNG data; the texture takes the image's size.
		public bool LoadImage(byte[] data)
		{
			Image<Rgba32> image;
			try
			{
				image = Image.Load<Rgba32>(data);
			}
			catch (Exception)
			{
				Allocate(8, 8);
				return false;
			}
			using (image)
			{
				Allocate(image.Width, image.Height);
				for (int y = 0; y < m_height; y++)
				{
					for (int x = 0; x < m_width; x++)
					{
						Rgba32 p = image[x, m_height - 1 - y];
						m_pixels[y * m_width + x] = new Color32(p.R, p.G, p.B, p.A);
					}
				}
			}
			return true;
		}
	}

	//-------------------------------------------------------------------------
	public sealed class RenderTexture : Texture
	{
		internal Color m_clearColor = Color.black;

		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth)
		{
			m_width = width;
			m_height = height;
		}
	}
}

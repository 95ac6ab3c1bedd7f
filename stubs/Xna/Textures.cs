// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Graphics Texture, Texture2D, RenderTarget2D, SpriteBatch, SpriteFont
// (see README). Textures keep their size and pixel data; sprite drawing does nothing.
using System;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum SpriteSortMode { Deferred, Immediate }

	[Flags]
	public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 2 }

	public abstract class Texture : GraphicsResource
	{
		public SurfaceFormat Format { get; protected set; }
	}

	/// <summary>A texture holds Width x Height colours (one level), initially transparent black.</summary>
	public class Texture2D : Texture
	{
		private readonly Color[] pixels;

		public Texture2D(GraphicsDevice graphicsDevice, int width, int height)
			: this(graphicsDevice, width, height, SurfaceFormat.Color) { }

		internal Texture2D(GraphicsDevice graphicsDevice, int width, int height, SurfaceFormat format)
		{
			GraphicsDevice = graphicsDevice;
			Width = width;
			Height = height;
			Format = format;
			pixels = new Color[width * height];
		}

		public int Width { get; private set; }
		public int Height { get; private set; }

		/// <summary>Sets every pixel from the data (Color, uint, or any data of 4 bytes a pixel), row by row.</summary>
		public void SetData<T>(T[] data) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));
			byte[] bytes = new byte[data.Length * size];
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				Marshal.Copy(handle.AddrOfPinnedObject(), bytes, 0, bytes.Length);
			}
			finally
			{
				handle.Free();
			}
			for (int i = 0; i < Math.Min(bytes.Length / 4, pixels.Length); i++)
				pixels[i].PackedValue = BitConverter.ToUInt32(bytes, i * 4);
		}

		public void GetData<T>(T[] data) where T : struct
		{
			int size = Marshal.SizeOf(typeof(T));
			byte[] bytes = new byte[data.Length * size];
			for (int i = 0; i < Math.Min(bytes.Length / 4, pixels.Length); i++)
				BitConverter.GetBytes(pixels[i].PackedValue).CopyTo(bytes, i * 4);
			GCHandle handle = GCHandle.Alloc(data, GCHandleType.Pinned);
			try
			{
				Marshal.Copy(bytes, 0, handle.AddrOfPinnedObject(), bytes.Length);
			}
			finally
			{
				handle.Free();
			}
		}

		/// <summary>Reads an image (PNG, JPEG, BMP, GIF) with System.Drawing; colours are kept as stored (not premultiplied).</summary>
		public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
		{
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(stream))
			{
				Texture2D texture = new Texture2D(graphicsDevice, bitmap.Width, bitmap.Height);
				BitmapData bits = bitmap.LockBits(new System.Drawing.Rectangle(0, 0, bitmap.Width, bitmap.Height),
					ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
				byte[] bgra = new byte[bits.Stride * bitmap.Height];
				Marshal.Copy(bits.Scan0, bgra, 0, bgra.Length);
				bitmap.UnlockBits(bits);
				for (int y = 0; y < bitmap.Height; y++)
				{
					for (int x = 0; x < bitmap.Width; x++)
					{
						int o = y * bits.Stride + x * 4;
						texture.pixels[y * bitmap.Width + x] = new Color(bgra[o + 2], bgra[o + 1], bgra[o], bgra[o + 3]);
					}
				}
				return texture;
			}
		}
	}

	public class RenderTarget2D : Texture2D
	{
		public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat preferredFormat,
			DepthFormat preferredDepthFormat, int preferredMultiSampleCount, RenderTargetUsage usage)
			: base(graphicsDevice, width, height, preferredFormat) { }

		/// <summary>Never raised: the stand-in's content is never lost.</summary>
		public event EventHandler<EventArgs> ContentLost;
	}

	/// <summary>
	/// No glyphs: MeasureString estimates each character as half the line spacing wide plus the spacing between
	/// characters, and each line as LineSpacing high.
	/// </summary>
	public sealed class SpriteFont
	{
		internal SpriteFont(int lineSpacing)
		{
			LineSpacing = lineSpacing;
		}

		public int LineSpacing { get; set; }
		public float Spacing { get; set; }

		public Vector2 MeasureString(string text)
		{
			if (string.IsNullOrEmpty(text))
				return Vector2.Zero;
			string[] lines = text.Replace("\r", "").Split('\n');
			float width = 0f;
			foreach (string line in lines)
				width = Math.Max(width, line.Length * LineSpacing * 0.5f + Math.Max(0, line.Length - 1) * Spacing);
			return new Vector2(width, lines.Length * LineSpacing);
		}
	}

	public class SpriteBatch : GraphicsResource
	{
		public SpriteBatch(GraphicsDevice graphicsDevice)
		{
			GraphicsDevice = graphicsDevice;
		}

		public void Begin() { }
		public void Begin(SpriteSortMode sortMode, BlendState blendState) { }
		public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState) { }
		public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState, Effect effect, Matrix transformMatrix) { }
		public void End() { }

		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color) { }
		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth) { }
		public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth) { }
		public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color) { }
	}
}

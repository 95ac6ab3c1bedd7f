// Stand-in for the engine's drawing manager (namespace MelodyEngine.Drawing). Plain: it keeps
// the layer settings (visibility, parallax, ignore-camera), the viewport, the post-processing
// setting and its sprite batch, raises the per-layer event the game draws on, and draws
// nothing itself.
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace MelodyEngine.Drawing
{
	public enum DrawingBlendingType
	{
		AlphaBlend,
		Additive,
		Opaque,
		SeeThrough
	}

	/// <summary>One sprite draw, as the engine queues it.</summary>
	public class DrawRequest
	{
		public Texture2D texture;
		public Vector2 position;
		public Rectangle? sourceRectangle;
		public Vector2 pivot;
		public Vector2 scaleRatio = Vector2.One;
		public bool hFlip;
		public bool vFlip;
	}

	public class RenderTargetManager
	{
		public bool UseMultiSampling;
	}

	public static class DrawingManager
	{
		/// <summary>Best first: the settings store 0 by default and 2 to lower the graphics.</summary>
		public enum PostProcessingQualityType
		{
			High,
			Medium,
			Low,
			None
		}

		private const int LayersCount = 32;

		public static GraphicsDevice GraphicsDevice;
		public static SpriteBatch SpriteBatch;
		public static Texture2D PixelTexture;
		public static RenderTargetManager RenderTargetManager = new RenderTargetManager();

		public static Point NativeResolution = new Point(1280, 720);
		public static Point ViewPortSize = new Point(1280, 720);
		public static Rectangle LastViewPortRectangle = new Rectangle(0, 0, 1280, 720);
		public static bool KeepAspectRatio = true;
		public static bool EnableResolutionIndependence;
		public static bool IgnoreClearBeforeRendering;
		public static bool DrawSceneOnRenderTarget;
		public static Color ClearColor = Color.Black;
		public static PostProcessingQualityType PostProcessingQuality = PostProcessingQualityType.High;

		/// <summary>The blending of the sprite batch begun by BeginSpriteBatch; null when none is begun.</summary>
		public static DrawingBlendingType? DrawingLayerTypeInUse;

		/// <summary>Raised before each visible layer is drawn; the sender is the layer number (int).</summary>
		public static event EventHandler BeforeLayerDrawing;
		/// <summary>The camera matrix of the layer being drawn.</summary>
		public static Matrix BeforeLayerDrawingMatrix = Matrix.Identity;

		private static bool[] layerVisible = new bool[LayersCount];
		private static Vector3[] layerParallax = new Vector3[LayersCount];
		private static bool[] layerIgnoreCamera = new bool[LayersCount];

		static DrawingManager()
		{
			for (int i = 0; i < LayersCount; i++)
			{
				layerVisible[i] = true;
				layerParallax[i] = Vector3.One;
			}
		}

		public static void Intialize()
		{
			for (int i = 0; i < LayersCount; i++)
			{
				layerVisible[i] = true;
				layerParallax[i] = Vector3.One;
				layerIgnoreCamera[i] = false;
			}
		}

		public static void LoadContent(GraphicsDevice graphicsDevice)
		{
			GraphicsDevice = graphicsDevice;
			SpriteBatch = new SpriteBatch(graphicsDevice);
			PixelTexture = new Texture2D(graphicsDevice, 1, 1);
			PixelTexture.SetData(new Color[] { Color.White });
		}

		public static void SetLayerVisibility(int layer, bool visible)
		{
			layerVisible[layer] = visible;
		}

		public static bool GetLayerVisibility(int layer)
		{
			return layer < 0 || layer >= LayersCount || layerVisible[layer];
		}

		public static void SetLayerParallax(int layer, Vector3 parallax)
		{
			layerParallax[layer] = parallax;
		}

		public static void SetLayerIgnoreCamera(int layer, bool ignoreCamera)
		{
			layerIgnoreCamera[layer] = ignoreCamera;
		}

		/// <summary>Places the native-resolution image in a back buffer of that size (letterboxed when keeping the aspect ratio).</summary>
		public static void UpdateViewPort(int width, int height)
		{
			ViewPortSize = new Point(width, height);

			if (!KeepAspectRatio || width <= 0 || height <= 0)
			{
				LastViewPortRectangle = new Rectangle(0, 0, width, height);
				return;
			}

			float nativeRatio = (float)NativeResolution.X / NativeResolution.Y;
			float ratio = (float)width / height;
			if (ratio > nativeRatio)
			{
				int w = (int)Math.Round(height * nativeRatio);
				LastViewPortRectangle = new Rectangle((width - w) / 2, 0, w, height);
			}
			else
			{
				int h = (int)Math.Round(width / nativeRatio);
				LastViewPortRectangle = new Rectangle(0, (height - h) / 2, width, h);
			}
		}

		/// <summary>A blank placeholder texture (one white pixel) for art that is not there.</summary>
		public static Texture2D CreateBlankTexture()
		{
			Texture2D texture = new Texture2D(GraphicsDevice, 1, 1);
			texture.SetData(new Color[] { Color.White });
			return texture;
		}

		/// <summary>Multiplies each pixel's colour by its alpha, in place.</summary>
		public static void PreMultiplyAlphas(Texture2D texture)
		{
			Color[] data = new Color[texture.Width * texture.Height];
			texture.GetData(data);
			for (int i = 0; i < data.Length; i++)
			{
				Color c = data[i];
				data[i] = new Color((byte)(c.R * c.A / 255), (byte)(c.G * c.A / 255), (byte)(c.B * c.A / 255), c.A);
			}
			texture.SetData(data);
		}

		public static void BeginSpriteBatch(DrawingBlendingType blendingType = DrawingBlendingType.AlphaBlend, Matrix? transformMatrix = null)
		{
			BlendState blendState = blendingType == DrawingBlendingType.Additive ? BlendState.Additive
				: (blendingType == DrawingBlendingType.Opaque ? BlendState.Opaque : BlendState.AlphaBlend);
			SpriteBatch.Begin(SpriteSortMode.Deferred, blendState, null, null, null, null, transformMatrix ?? Matrix.Identity);
			DrawingLayerTypeInUse = blendingType;
		}

		public static void EndSpriteBatch()
		{
			SpriteBatch.End();
			DrawingLayerTypeInUse = null;
		}

		public static void DrawFilledRectangle(int layer, Vector2 position, Vector2 size, Color color, DrawingBlendingType blendingType = DrawingBlendingType.AlphaBlend)
		{
		}

		public static void DrawRectangleOutline(int layer, Vector2 position, Vector2 size, float lineWidth, Color color, bool inside = false)
		{
		}

		public static void DrawLine(int layer, Vector2 start, Vector2 end, float lineWidth, Color color)
		{
		}

		/// <summary>Starts a frame: clears the back buffer and places the viewport.</summary>
		public static void BeginFrame(GraphicsDevice device)
		{
			if (device == null)
				return;
			if (!IgnoreClearBeforeRendering)
				device.Clear(ClearColor);
			PresentationParameters pp = device.PresentationParameters;
			if (pp != null && !DrawSceneOnRenderTarget)
				UpdateViewPort(pp.BackBufferWidth, pp.BackBufferHeight);
		}

		/// <summary>
		/// Goes through the visible layers in order and raises BeforeLayerDrawing for each, with
		/// the layer's camera matrix (nothing else is drawn).
		/// </summary>
		public static void RenderLayers()
		{
			Camera camera = null;
			IceScene scene = SceneManager.ActiveScene;
			if (scene != null && scene.ActiveCameras.Count > 0)
				camera = scene.ActiveCameras[0];

			for (int layer = 1; layer < LayersCount; layer++)
			{
				if (!layerVisible[layer])
					continue;

				BeforeLayerDrawingMatrix = camera == null ? Matrix.Identity : camera.GetMatrix(layerParallax[layer], layerIgnoreCamera[layer]);

				if (BeforeLayerDrawing != null)
					BeforeLayerDrawing(layer, EventArgs.Empty);
			}

			DrawSceneOnRenderTarget = false;
		}

		private static ContentManager fallbackContent;

		/// <summary>The font of that name from the content (a blank placeholder font: no font files ship).</summary>
		public static SpriteFont LoadFont(string name)
		{
			ContentManager content = SceneManager.GlobalDataHolder.ContentManager;
			if (content == null)
			{
				if (fallbackContent == null)
					fallbackContent = new ContentManager(null, "Content");
				content = fallbackContent;
			}
			return content.Load<SpriteFont>("Fonts/" + name);
		}
	}
}

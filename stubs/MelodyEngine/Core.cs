// Stand-in for the game's engine core (namespace MelodyEngine): the Game base class, the
// engine clock (IceCore), frame counters (IceCounter), math helpers (IceMath), the 2D camera
// and the small shared enums. Written from the callers in the game and the studio.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelodyEngine.Drawing;
using MelodyEngine.Input;

namespace MelodyEngine
{
	/// <summary>
	/// The engine's game: an XNA Game that runs input, the engine clock and the scenes on each
	/// update and the drawing manager on each draw.
	/// </summary>
	public class Game : Microsoft.Xna.Framework.Game
	{
		public GraphicsDeviceManager graphics;
		public Color DefaultClearColor = Color.CornflowerBlue;
		public bool IsUsingGamePad;

		private Point nativeResolution;

		public Point NativeResolution
		{
			get { return nativeResolution; }
		}

		public Game(Point nativeResolution, bool resolutionIndependence)
		{
			this.nativeResolution = nativeResolution;
			DrawingManager.NativeResolution = nativeResolution;
			DrawingManager.EnableResolutionIndependence = resolutionIndependence;

			graphics = new GraphicsDeviceManager(this);
			graphics.PreferredBackBufferWidth = nativeResolution.X;
			graphics.PreferredBackBufferHeight = nativeResolution.Y;

			Content.RootDirectory = "Content";
		}

		public void SetVideoResolution(int width, int height, bool fullScreen, bool vsync)
		{
			graphics.PreferredBackBufferWidth = width;
			graphics.PreferredBackBufferHeight = height;
			graphics.IsFullScreen = fullScreen;
			graphics.SynchronizeWithVerticalRetrace = vsync;
			graphics.ApplyChanges();

			DrawingManager.UpdateViewPort(width, height);
		}

		protected override void Initialize()
		{
			DrawingManager.Intialize();
			base.Initialize();
		}

		protected override void LoadContent()
		{
			DrawingManager.LoadContent(GraphicsDevice);
			SceneManager.InitializeEmbedded(Services);
			SceneManager.InitializeGlobal(Services, true, Content.RootDirectory);

			PresentationParameters pp = GraphicsDevice.PresentationParameters;
			DrawingManager.UpdateViewPort(pp.BackBufferWidth, pp.BackBufferHeight);

			base.LoadContent();
		}

		protected override void Update(GameTime gameTime)
		{
			InputCore.Update();
			IceCore.Update((float)gameTime.ElapsedGameTime.TotalSeconds);

			base.Update(gameTime);
		}

		protected override void Draw(GameTime gameTime)
		{
			DrawingManager.ClearColor = DefaultClearColor;
			IceCore.DrawIceCreamScene(GraphicsDevice, (float)gameTime.ElapsedGameTime.TotalSeconds, SceneManager.ActiveScene);
			IceCore.RenderIceCream();

			base.Draw(gameTime);
		}
	}

	/// <summary>
	/// The engine clock: the scaled seconds of the current frame and the scene update.
	/// </summary>
	public static class IceCore
	{
		/// <summary>Seconds of the current frame, already scaled by GlobalSpeedFactor.</summary>
		public static float Elapsed = 1f / 60f;
		/// <summary>The current frame in 60 Hz frames (what counters count in).</summary>
		internal static float FrameFactor = 1f;
		public static float GlobalSpeedFactor = 1f;
		public static bool IsUsingFixedTimeStep = true;
		/// <summary>Set when SceneManager.ActiveScene changes; the caller clears it.</summary>
		public static bool ActiveSceneChanged;

		public static void Update(float elapsedSeconds)
		{
			Elapsed = elapsedSeconds * GlobalSpeedFactor;
			FrameFactor = IsUsingFixedTimeStep ? GlobalSpeedFactor : Elapsed * 60f;

			SceneManager.Update(Elapsed);
		}

		/// <summary>
		/// Starts the frame and draws the visible items of that scene and of the scenes that
		/// render while not active (the items' own Draw; the engine itself draws nothing).
		/// </summary>
		public static void DrawIceCreamScene(GraphicsDevice device, float elapsed, IceScene scene)
		{
			DrawingManager.BeginFrame(device);

			IceScene[] scenes;
			lock (SceneManager.Scenes)
				scenes = SceneManager.Scenes.ToArray();

			foreach (IceScene other in scenes)
			{
				if (other != scene && other.WillRenderNotActive)
					other.Draw(elapsed);
			}
			if (scene != null)
				scene.Draw(elapsed);
		}

		public static void RenderIceCream()
		{
			DrawingManager.RenderLayers();
		}
	}

	/// <summary>
	/// A count-down in 60 Hz frames that follows the engine clock (and its speed factor).
	/// </summary>
	public class IceCounter
	{
		public float MaxValue;
		public float CurrentValue;

		public IceCounter(float maxValue)
		{
			MaxValue = maxValue;
			CurrentValue = maxValue;
		}

		/// <summary>Counts one frame of the engine clock down; true once the counter is at zero.</summary>
		public bool Decrement()
		{
			CurrentValue -= IceCore.FrameFactor;
			if (CurrentValue <= 0f)
			{
				CurrentValue = 0f;
				return true;
			}
			return false;
		}

		public void Reset()
		{
			CurrentValue = MaxValue;
		}

		/// <summary>Gives the counter a new length and starts it full.</summary>
		public void ResetTo(float maxValue)
		{
			MaxValue = maxValue;
			CurrentValue = maxValue;
		}

		public void Empty()
		{
			CurrentValue = 0f;
		}

		/// <summary>0 when full (just reset), 1 when empty.</summary>
		public float GetLerpProgress()
		{
			if (MaxValue <= 0f)
				return 1f;
			return MathHelper.Clamp(1f - CurrentValue / MaxValue, 0f, 1f);
		}
	}

	public static class IceMath
	{
		public static int Clamp(int value, int min, int max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static float Lerp(float from, float to, float amount, bool clamp = false)
		{
			if (clamp)
				amount = Clamp(amount, 0f, 1f);
			return from + (to - from) * amount;
		}

		public static Vector2 Lerp(Vector2 from, Vector2 to, float amount, bool clamp = false)
		{
			return new Vector2(Lerp(from.X, to.X, amount, clamp), Lerp(from.Y, to.Y, amount, clamp));
		}

		public static Color Lerp(Color from, Color to, float amount, bool clamp = false)
		{
			return new Color(LerpByte(from.R, to.R, amount, clamp), LerpByte(from.G, to.G, amount, clamp),
				LerpByte(from.B, to.B, amount, clamp), LerpByte(from.A, to.A, amount, clamp));
		}

		public static byte LerpByte(byte from, byte to, float amount, bool clamp = false)
		{
			return (byte)Clamp((int)Math.Round(Lerp(from, to, amount, clamp)), 0, 255);
		}

		public static int LerpInt(int from, int to, float amount, bool clamp = false)
		{
			return (int)Math.Round(Lerp(from, to, amount, clamp));
		}

		public static int GetEnumValuesCount(Type enumType)
		{
			return Enum.GetValues(enumType).Length;
		}

		public static bool IsPointInsideRectangle(Point point, Rectangle rectangle)
		{
			return IsPointInsideRectangle(point.X, point.Y, rectangle);
		}

		private static bool IsPointInsideRectangle(float x, float y, Rectangle rectangle)
		{
			return x >= rectangle.X && x < rectangle.X + rectangle.Width
				&& y >= rectangle.Y && y < rectangle.Y + rectangle.Height;
		}

		public static float CosFromRadians(float radians)
		{
			return (float)Math.Cos(radians);
		}

		public static float SinFromRadians(float radians)
		{
			return (float)Math.Sin(radians);
		}
	}

	/// <summary>A 2D camera: Position is the centre of the view.</summary>
	public class Camera
	{
		public Vector2 Position;
		public Vector2 Zoom = Vector2.One;
		public float Rotation;

		public float PositionX
		{
			get { return Position.X; }
			set { Position.X = value; }
		}

		public float PositionY
		{
			get { return Position.Y; }
			set { Position.Y = value; }
		}

		/// <summary>The view matrix for a layer with this parallax (1 = moves with the camera).</summary>
		public Matrix GetMatrix(Vector3 parallax, bool ignoreCamera)
		{
			Point native = DrawingManager.NativeResolution;
			if (ignoreCamera)
				return Matrix.Identity;
			return Matrix.CreateTranslation(-Position.X * parallax.X, -Position.Y * parallax.Y, 0f)
				* Matrix.CreateRotationZ(Rotation)
				* Matrix.CreateScale(Zoom.X, Zoom.Y, 1f)
				* Matrix.CreateTranslation(native.X / 2f, native.Y / 2f, 0f);
		}
	}

	/// <summary>How long a loaded asset is kept.</summary>
	public enum AssetScope
	{
		Local,
		Track,
		Singleton,
		System
	}

	/// <summary>Horizontal placement of an item within its area (int values, used as item tags).</summary>
	public static class MDrawingPartition
	{
		public const int Left = 0;
		public const int Center = 2;
	}

	public static class Randomizer
	{
		private static Random random = new Random();

		/// <summary>A random float in [min, max).</summary>
		public static float Float(float min, float max)
		{
			lock (random)
				return min + (float)random.NextDouble() * (max - min);
		}

	}

	/// <summary>Helpers the engine adds to the XNA types.</summary>
	public static class ExtensionMethods
	{
		/// <summary>The angle of the vector from the X axis, in radians.</summary>
		public static float Angle(this Vector2 vector)
		{
			return (float)Math.Atan2(vector.Y, vector.X);
		}

		public static Vector2 ToVector2(this Vector3 vector)
		{
			return new Vector2(vector.X, vector.Y);
		}

		/// <summary>The colour with its red, green and blue multiplied by its alpha (premultiplied).</summary>
		public static Color MultiplyAlpha(this Color color)
		{
			return new Color((byte)(color.R * color.A / 255), (byte)(color.G * color.A / 255), (byte)(color.B * color.A / 255), color.A);
		}

		/// <summary>
		/// Smooths the polyline in place: between each inner pair of points (those with a point
		/// before and after them) it inserts that many Catmull-Rom points. The first point and the
		/// last two stay as they are.
		/// </summary>
		public static void CatmullRomSmooth(this List<Vector2> points, int segments)
		{
			if (points.Count < 4)
				return;

			List<Vector2> smoothed = new List<Vector2>();
			smoothed.Add(points[0]);
			float step = 1f / (segments + 1);
			for (int i = 1; i < points.Count - 2; i++)
			{
				smoothed.Add(points[i]);
				for (int j = 0; j < segments; j++)
					smoothed.Add(CatmullRom(points[i - 1], points[i], points[i + 1], points[i + 2], (j + 1) * step));
			}
			smoothed.Add(points[points.Count - 2]);
			smoothed.Add(points[points.Count - 1]);

			points.Clear();
			points.AddRange(smoothed);
		}

		/// <summary>The Catmull-Rom point at t (0..1) between p1 and p2.</summary>
		private static Vector2 CatmullRom(Vector2 p0, Vector2 p1, Vector2 p2, Vector2 p3, float t)
		{
			float t2 = t * t;
			float t3 = t2 * t;
			return 0.5f * ((2f * p1) + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
		}
	}
}

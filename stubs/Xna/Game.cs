// Stand-in for XNA 4.0's Microsoft.Xna.Framework Game, GameTime, GameWindow, GraphicsDeviceManager and
// GameServiceContainer (see README). The window is a real Windows Forms form; Run() shows it and drives
// Update/Draw from its message loop (a Forms timer) at the fixed or variable time step until Exit() or the
// form is closed. Keyboard and mouse states are fed by the form's events.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework
{
	public class GameTime
	{
		public GameTime() { }

		public GameTime(TimeSpan totalGameTime, TimeSpan elapsedGameTime)
		{
			TotalGameTime = totalGameTime;
			ElapsedGameTime = elapsedGameTime;
		}

		public TimeSpan TotalGameTime { get; set; }
		public TimeSpan ElapsedGameTime { get; set; }
	}

	public class GameServiceContainer : IServiceProvider
	{
		private readonly Dictionary<Type, object> services = new Dictionary<Type, object>();

		public void AddService(Type type, object provider) { services.Add(type, provider); }

		public object GetService(Type type)
		{
			object service;
			return services.TryGetValue(type, out service) ? service : null;
		}
	}

	/// <summary>The form behind the game window: every key reaches its key events (no dialog keys).</summary>
	internal sealed class GameForm : Form
	{
		protected override bool IsInputKey(System.Windows.Forms.Keys keyData) { return true; }
	}

	public class GameWindow
	{
		private readonly GameForm form;
		private bool allowUserResizing;

		internal GameWindow()
		{
			form = new GameForm();
			form.StartPosition = FormStartPosition.Manual;
			form.FormBorderStyle = FormBorderStyle.FixedSingle;
			form.MaximizeBox = false;
			form.KeyDown += (s, e) => Keyboard.SetKey(e.KeyCode, true);
			form.KeyUp += (s, e) => Keyboard.SetKey(e.KeyCode, false);
			form.MouseMove += (s, e) => Mouse.OnMove(e.X, e.Y);
			form.MouseDown += (s, e) => { Mouse.OnMove(e.X, e.Y); Mouse.OnButton(e.Button, true); };
			form.MouseUp += (s, e) => { Mouse.OnMove(e.X, e.Y); Mouse.OnButton(e.Button, false); };
			form.MouseWheel += (s, e) => Mouse.OnWheel(e.Delta);
			form.Deactivate += (s, e) => { Keyboard.ReleaseAll(); Mouse.ReleaseAll(); };
		}

		internal Form Form { get { return form; } }

		public IntPtr Handle { get { return form.Handle; } }

		public string Title
		{
			get { return form.Text; }
			set { form.Text = value; }
		}

		/// <summary>The client area, in screen coordinates.</summary>
		public Rectangle ClientBounds
		{
			get
			{
				System.Drawing.Rectangle r = form.RectangleToScreen(form.ClientRectangle);
				return new Rectangle(r.X, r.Y, r.Width, r.Height);
			}
		}

		public bool AllowUserResizing
		{
			get { return allowUserResizing; }
			set
			{
				allowUserResizing = value;
				if (form.FormBorderStyle != FormBorderStyle.None)
					form.FormBorderStyle = value ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
				form.MaximizeBox = value;
			}
		}

		/// <summary>Windowed: bordered, client area of the back buffer size, centred. Full screen: borderless over the primary screen.</summary>
		internal void ApplySize(int width, int height, bool fullScreen)
		{
			if (fullScreen)
			{
				form.FormBorderStyle = FormBorderStyle.None;
				form.Bounds = Screen.PrimaryScreen.Bounds;
			}
			else
			{
				if (form.FormBorderStyle == FormBorderStyle.None)
					form.FormBorderStyle = allowUserResizing ? FormBorderStyle.Sizable : FormBorderStyle.FixedSingle;
				form.ClientSize = new System.Drawing.Size(width, height);
				// Centred here rather than by the form at its first show, so bounds the game sets afterwards are kept.
				form.Location = new System.Drawing.Point((Screen.PrimaryScreen.Bounds.Width - form.Width) / 2, (Screen.PrimaryScreen.Bounds.Height - form.Height) / 2);
			}
		}
	}

	public class GraphicsDeviceManager : IGraphicsDeviceService
	{
		public static readonly int DefaultBackBufferWidth = 800;
		public static readonly int DefaultBackBufferHeight = 480;

		private readonly Game game;

		public GraphicsDeviceManager(Game game)
		{
			this.game = game;
			PreferredBackBufferWidth = DefaultBackBufferWidth;
			PreferredBackBufferHeight = DefaultBackBufferHeight;
			SynchronizeWithVerticalRetrace = true;
			game.graphicsDeviceManager = this;
			game.Services.AddService(typeof(IGraphicsDeviceService), this);
		}

		public GraphicsDevice GraphicsDevice { get; private set; }
		public int PreferredBackBufferWidth { get; set; }
		public int PreferredBackBufferHeight { get; set; }
		public bool IsFullScreen { get; set; }
		public bool SynchronizeWithVerticalRetrace { get; set; }
		public bool PreferMultiSampling { get; set; }

		/// <summary>Creates the device on first use; sizes the window and the back buffer from the preferred settings.</summary>
		public void ApplyChanges()
		{
			PresentationParameters parameters = new PresentationParameters
			{
				BackBufferWidth = PreferredBackBufferWidth,
				BackBufferHeight = PreferredBackBufferHeight,
				IsFullScreen = IsFullScreen,
				DeviceWindowHandle = game.Window.Handle
			};
			game.Window.ApplySize(parameters.BackBufferWidth, parameters.BackBufferHeight, IsFullScreen);
			if (GraphicsDevice == null)
				GraphicsDevice = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile.Reach, parameters);
			else
				GraphicsDevice.Reset(parameters);
		}
	}

	public class Game
	{
		/// <summary>Longest step taken at once; a longer pause (a debugger, a modal dialog) is not caught up.</summary>
		private static readonly TimeSpan MaxElapsedTime = TimeSpan.FromMilliseconds(500);
		private static readonly TimeSpan RefreshInterval = TimeSpan.FromTicks(TimeSpan.TicksPerSecond / 60);

		internal GraphicsDeviceManager graphicsDeviceManager;
		private readonly Stopwatch clock = new Stopwatch();
		private TimeSpan lastTime, accumulated, totalGameTime;
		private GameTime gameTime = new GameTime();
		private System.Windows.Forms.Timer timer;
		private bool exitRequested, exited, isActive, isMouseVisible = true;
		private Exception loopException;

		public Game()
		{
			Services = new GameServiceContainer();
			Content = new ContentManager(Services);
			Window = new GameWindow();
			IsFixedTimeStep = true;
			TargetElapsedTime = TimeSpan.FromTicks(166667);
			Window.Form.Activated += (s, e) => isActive = true;
			Window.Form.Deactivate += (s, e) => isActive = false;
			Window.Form.FormClosed += (s, e) => OnClosed();
		}

		public GameWindow Window { get; private set; }
		public GameServiceContainer Services { get; private set; }
		public ContentManager Content { get; set; }
		public GraphicsDevice GraphicsDevice { get { return graphicsDeviceManager == null ? null : graphicsDeviceManager.GraphicsDevice; } }
		public bool IsFixedTimeStep { get; set; }
		public TimeSpan TargetElapsedTime { get; set; }
		public bool IsActive { get { return isActive; } }

		public bool IsMouseVisible
		{
			get { return isMouseVisible; }
			set
			{
				if (value == isMouseVisible)
					return;
				isMouseVisible = value;
				if (value)
					Cursor.Show();
				else
					Cursor.Hide();
			}
		}

		/// <summary>
		/// Creates the device, initializes (which loads content), shows the window and runs the loop until the game
		/// exits. An exception thrown by Update or Draw ends the loop and is thrown again from here.
		/// </summary>
		public void Run()
		{
			if (GraphicsDevice == null && graphicsDeviceManager != null)
				graphicsDeviceManager.ApplyChanges();
			Initialize();
			if (!exitRequested)
			{
				timer = new System.Windows.Forms.Timer { Interval = 1 };
				timer.Tick += (s, e) => Tick();
				Window.Form.Shown += (s, e) =>
				{
					isActive = true;
					clock.Start();
					timer.Start();
				};
				Application.Run(Window.Form);
				timer.Stop();
			}
			OnClosed();
			UnloadContent();
			if (loopException != null)
				ExceptionDispatchInfo.Capture(loopException).Throw();
		}

		/// <summary>Runs one frame: waits for the frame's time (the target step at the fixed step; a 60 Hz refresh at
		/// the variable step with vertical sync), runs the updates due (one per target step at the fixed step, or one
		/// for the time passed), then Draw.</summary>
		private void Tick()
		{
			if (exitRequested)
				return;
			try
			{
				bool vsync = graphicsDeviceManager != null && graphicsDeviceManager.SynchronizeWithVerticalRetrace;
				TimeSpan frameTime = IsFixedTimeStep ? TargetElapsedTime : (vsync ? RefreshInterval : TimeSpan.Zero);
				AdvanceClock();
				while (accumulated < frameTime)
				{
					// Wait for the frame's time, as a device waits for the refresh.
					Thread.Sleep(frameTime - accumulated);
					AdvanceClock();
				}

				if (IsFixedTimeStep)
				{
					while (accumulated >= TargetElapsedTime && !exitRequested)
					{
						accumulated -= TargetElapsedTime;
						totalGameTime += TargetElapsedTime;
						gameTime = new GameTime(totalGameTime, TargetElapsedTime);
						Update(gameTime);
					}
				}
				else
				{
					totalGameTime += accumulated;
					gameTime = new GameTime(totalGameTime, accumulated);
					accumulated = TimeSpan.Zero;
					Update(gameTime);
				}

				if (!exitRequested)
				{
					Draw(gameTime);
					if (GraphicsDevice != null)
						GraphicsDevice.Present();
				}
			}
			catch (Exception ex)
			{
				loopException = ex;
				Exit();
			}
		}

		private void AdvanceClock()
		{
			TimeSpan now = clock.Elapsed;
			accumulated += now - lastTime;
			lastTime = now;
			if (accumulated > MaxElapsedTime)
				accumulated = MaxElapsedTime;
		}

		/// <summary>Ends Run: the window closes and OnExiting is called.</summary>
		public void Exit()
		{
			exitRequested = true;
			Form form = Window.Form;
			if (form.IsHandleCreated && form.InvokeRequired)
				form.BeginInvoke(new Action(form.Close));
			else if (form.Visible)
				form.Close();
		}

		private void OnClosed()
		{
			exitRequested = true;
			if (timer != null)
				timer.Stop();
			if (!exited)
			{
				exited = true;
				OnExiting(this, EventArgs.Empty);
			}
		}

		protected virtual void Initialize()
		{
			LoadContent();
		}

		protected virtual void LoadContent() { }
		protected virtual void UnloadContent() { }
		protected virtual void Update(GameTime gameTime) { }
		protected virtual void Draw(GameTime gameTime) { }

		/// <summary>Called once when the game ends (Exit, or the window closed).</summary>
		protected virtual void OnExiting(object sender, EventArgs args) { }
	}
}

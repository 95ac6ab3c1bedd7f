using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using MelodyEscape;
using Microsoft.Xna.Framework;
using Xunit;

namespace MelodyEscape.Tests
{
	/// <summary>
	/// The start: command-line options applied to the window, and Alt+Enter's full-screen toggle.
	/// </summary>
	public class StartTests : IDisposable
	{
		private readonly string folder;

		public StartTests()
		{
			folder = TestGame.CreateFolder("StartTests_");
		}

		public void Dispose()
		{
			if (MGame.Instance != null && MGame.Instance.Window != null)
				Control.FromHandle(MGame.Instance.Window.Handle).Dispose();
			MGame.Instance = null;
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// The shared test game with its window and graphics device (what Run creates before Initialize)
		/// and the drag and drop handler.
		/// </summary>
		internal static MGame CreateWindowedGame(string localDir, CLIOptions options)
		{
			MGame game = TestGame.Create(localDir);
			game.CLIOptions = options;
			game.CurrentWindowMode = 1;
			typeof(Microsoft.Xna.Framework.Game).GetProperty("Services").SetValue(game, new GameServiceContainer());
			typeof(Microsoft.Xna.Framework.Game).GetProperty("Window").SetValue(game, Activator.CreateInstance(typeof(GameWindow), true));
			game.graphics = new GraphicsDeviceManager(game);
			game.graphics.ApplyChanges();
			TestGame.Invoke(game, "InitDragDropHandler");
			return game;
		}

		[Fact]
		public void CommandLineOptionsOverrideTheSavedVideoSettings()
		{
			MethodInfo parseArgs = typeof(MGame).Assembly.GetType("MelodyEscape.Program").GetMethod("ParseArgs", BindingFlags.Static | BindingFlags.NonPublic);
			CLIOptions options = (CLIOptions)parseArgs.Invoke(null, new object[] { new[] { "-width=1024", "-height=600", "-window_mode=2", "-fixed_timestep", "-audio_update_after_game" } });

			Assert.True(options.UseFixedTimeStep);
			Assert.True(options.UseAudioUpdateAfterGame);
			Assert.False(options.UseSoftwareAudioSampling);

			MGame game = CreateWindowedGame(folder, options);
			game.ApplyVideoSettings();

			// Borderless window of the given size in the top-left corner; the saved settings keep theirs.
			Form form = (Form)Control.FromHandle(game.Window.Handle);
			Assert.Equal(1024, game.GraphicsDevice.PresentationParameters.BackBufferWidth);
			Assert.Equal(600, game.GraphicsDevice.PresentationParameters.BackBufferHeight);
			Assert.Equal(FormBorderStyle.None, form.FormBorderStyle);
			Assert.Equal(new System.Drawing.Rectangle(0, 0, 1024, 600), form.Bounds);
			Assert.Equal(2, game.CurrentWindowMode);
			Assert.Equal(1, game.Settings.WindowMode);
			Assert.Equal(1280, game.Settings.ResolutionWidth);
		}

		[Fact]
		public void AltEnterTogglesFullScreenAndSavesTheWindowMode()
		{
			string settingsFile = Path.Combine(folder, "settings.xml");
			MGame game = CreateWindowedGame(folder, new CLIOptions());
			game.ApplyVideoSettings();
			Assert.False(game.graphics.IsFullScreen);

			// What Update calls on Alt+Enter.
			TestGame.Invoke(game, "ToggleFullScreen");
			Assert.True(game.graphics.IsFullScreen);
			Assert.Equal(0, game.CurrentWindowMode);
			Assert.Contains("<WindowMode>0</WindowMode>", File.ReadAllText(settingsFile));

			TestGame.Invoke(game, "ToggleFullScreen");
			Assert.False(game.graphics.IsFullScreen);
			Assert.Equal(1, game.CurrentWindowMode);
			Assert.Equal(new System.Drawing.Size(1280, 720), ((Form)Control.FromHandle(game.Window.Handle)).ClientSize);
			Assert.Contains("<WindowMode>1</WindowMode>", File.ReadAllText(settingsFile));
		}
	}
}

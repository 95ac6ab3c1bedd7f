using System;
using System.IO;
using System.Windows.Forms;
using MelodyEscape;
using MelodyEscape.Drawing.GUI;
using MelodyEscape.Gameplay;
using MelodyEscape.SceneComponents;
using Xunit;

using Reactor = MelodyReactor.Reactor;

namespace MelodyEscape.Tests
{
	/// <summary>
	/// The main menu with its difficulty choice, the custom difficulty, the dual-GPU warning and the
	/// low-FPS prompt.
	/// </summary>
	public class MenuTests : IDisposable
	{
		private readonly string folder;
		private readonly string settingsFile;
		private MGame game;

		public MenuTests()
		{
			folder = TestGame.CreateFolder("MenuTests_");
			settingsFile = Path.Combine(folder, "settings.xml");
			CreateGame(new MelodySettings());
		}

		public void Dispose()
		{
			if (game.Window != null)
				Control.FromHandle(game.Window.Handle).Dispose();
			MGame.Instance = null;
			Directory.Delete(folder, true);
		}

		/// <summary>
		/// The shared game without its window, or the given one with its window; a restart
		/// passes the settings read back.
		/// </summary>
		private void CreateGame(MelodySettings settings, MGame windowed = null)
		{
			game = TestGame.Create(folder, settings, windowed);
			game.Settings.MainMenuMusicMode = 0;
			game.RefreshWorkshop = true;
			game.MelodyReactor = new Reactor();
			TestGame.LoadMenus(game);
			// As the constructor and Initialize do.
			DifficultyRules.InitializeDefaultDifficulties();
			game.ApplyCustomDifficultySettings();
		}

		[Fact]
		public void MainMenuItemsReachTheirScreensAndTheDifficultyChoiceIsSaved()
		{
			MainMenuComponent menu = TestGame.Show<MainMenuComponent>(game, GameScene.MainMenu, "MainMenu");
			Assert.True(menu.DifficultyMenu.Items[(int)Difficulty.Medium].IsSelected);

			menu.MainMenu.ConfirmItemChoice(1);
			Assert.Equal(GameScene.ModLoading, game.SceneDirector.NextScene);
			menu.MainMenu.ConfirmItemChoice(2);
			Assert.Equal(GameScene.Options, game.SceneDirector.NextScene);
			menu.MainMenu.ConfirmItemChoice(3);
			Assert.Equal(GameScene.Credits, game.SceneDirector.NextScene);

			// PLAY opens the difficulty menu; INTENSE leads to the music selection and is saved.
			menu.MainMenu.ConfirmItemChoice(0);
			Assert.Same(menu.DifficultyMenu, menu.ActiveMenu);
			menu.DifficultyMenu.ConfirmItemChoice(2);
			Assert.Equal(Difficulty.Intense, game.CurrentDifficulty);
			Assert.Equal(GameScene.MusicSelection, game.SceneDirector.NextScene);
			Assert.Contains("<LastDifficulty>2</LastDifficulty>", File.ReadAllText(settingsFile));

			// EXIT GAME ends the game once the menu has faded out.
			menu.MainMenu.SetFadeStatus(MenuFadeStatus.Visible);
			menu.MainMenu.ConfirmItemChoice(4);
			for (int i = 0; i < 60; i++)
				menu.MainMenu.Update(1 / 60f);
			Assert.True(game.ExitGameAtNextUpdate);

			// Restart: the saved difficulty is the one selected.
			CreateGame(MelodySettings.LoadSettings());
			menu = TestGame.Show<MainMenuComponent>(game, GameScene.MainMenu, "MainMenu");
			Assert.True(menu.DifficultyMenu.Items[(int)Difficulty.Intense].IsSelected);
		}

		[Fact]
		public void CustomDifficultyIsSavedAndUsedForTheTrack()
		{
			CustomDifficultyComponent custom = TestGame.Show<CustomDifficultyComponent>(game, GameScene.CustomDifficulty, "CustomDifficulty");
			((GUIArrowList)custom.MainMenu.Items[4]).SelectItem((int)TempoAdjustments.ExtremeDensity);
			((GUIArrowList)custom.MainMenu.Items[5]).SelectItem(2);
			custom.MainMenu.ConfirmItemChoice(custom.MainMenu.Items.Count - 1);

			Assert.Equal(GameScene.MusicSelection, game.SceneDirector.NextScene);
			Assert.Contains("<CustomDifficultyTempoAdjustments>3</CustomDifficultyTempoAdjustments>", File.ReadAllText(settingsFile));
			Assert.Contains("<CustomDifficultyEnergyPeaksAdjustments>2</CustomDifficultyEnergyPeaksAdjustments>", File.ReadAllText(settingsFile));

			// After a restart the custom rules are those the track is built with and cached under.
			CreateGame(MelodySettings.LoadSettings());
			DifficultyRules rules = DifficultyRules.DefaultDifficulties[(int)Difficulty.Custom];
			Assert.Equal(TempoAdjustments.ExtremeDensity, rules.TempoAdjustments);
			Assert.Equal("E32", Track.GetDifficultyRulesHeaderID(SyncMethod.EnergyPeaks, rules));
		}

		[Fact]
		public void DualGPUWarningContinuesOrIsIgnoredForGood()
		{
			game.IsIntegratedGPU = true;
			game.IsDedicatedGPUAvailable = true;
			DualGPUMenuComponent warning = TestGame.Show<DualGPUMenuComponent>(game, GameScene.DualGPUWarning, "DualGPU");
			int continueID = warning.AAMenu.Items.FindIndex(i => i.Name.StartsWith("CONTINUE"));
			int ignoreID = warning.AAMenu.Items.FindIndex(i => i.Name.StartsWith("IGNORE"));

			// After the splash screen the warning shows; continue leaves it on.
			TestGame.Invoke(game, "OnSplashScreenEnd");
			Assert.Equal(GameScene.DualGPUWarning, game.SceneDirector.NextScene);
			warning.AAMenu.ConfirmItemChoice(continueID);
			Assert.Equal(GameScene.MainMenu, game.SceneDirector.NextScene);
			Assert.False(game.Settings.IgnoreDualGPUWarning);

			warning.AAMenu.ConfirmItemChoice(ignoreID);
			Assert.Contains("<IgnoreDualGPUWarning>true</IgnoreDualGPUWarning>", File.ReadAllText(settingsFile));

			CreateGame(MelodySettings.LoadSettings());
			game.IsIntegratedGPU = true;
			game.IsDedicatedGPUAvailable = true;
			TestGame.Invoke(game, "OnSplashScreenEnd");
			Assert.Equal(GameScene.MainMenu, game.SceneDirector.NextScene);
		}

		[Fact]
		public void LowFPSPromptLowersSettingsOrStopsAsking()
		{
			// The prompt names the video adapter: the game needs its device.
			CreateGame(new MelodySettings(), StartTests.CreateWindowedGame(folder, new CLIOptions()));
			game.Settings.ResumeDelay = false;

			LowFPSMenuComponent prompt = TestGame.Show<LowFPSMenuComponent>(game, GameScene.LowFPS, "LowFPS");
			int lowerID = prompt.AAMenu.Items.FindIndex(i => i.Name.StartsWith("LOWER"));
			int ignoreID = prompt.AAMenu.Items.FindIndex(i => i.Name.StartsWith("IGNORE"));

			prompt.AAMenu.ConfirmItemChoice(lowerID);
			Assert.Equal(GameScene.Track, game.SceneDirector.NextScene);
			string saved = File.ReadAllText(settingsFile);
			Assert.Contains("<EnableAntiAliasing>false</EnableAntiAliasing>", saved);
			Assert.Contains("<PostProcess>2</PostProcess>", saved);
			Assert.Contains("<IgnorePerformanceOptimizationSuggestions>false</IgnorePerformanceOptimizationSuggestions>", saved);

			prompt.AAMenu.ConfirmItemChoice(ignoreID);
			Assert.Contains("<IgnorePerformanceOptimizationSuggestions>true</IgnorePerformanceOptimizationSuggestions>", File.ReadAllText(settingsFile));
		}
	}
}

using System;
using System.IO;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Threading;
using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyEscape;
using MelodyEscape.Drawing;
using MelodyEscape.Drawing.GUI;
using MelodyEscape.Gameplay;
using MelodyEscape.SceneComponents;
using Microsoft.Xna.Framework;
using Steamworks;
using Xunit;

namespace MelodyEscape.Tests
{
	/// <summary>
	/// Customize appearance, latency calibration, the Workshop through the Steam stand-in (mod upload
	/// and mod loading) and achievement progress.
	/// </summary>
	public class ModsTests : IDisposable
	{
		private readonly string folder;
		private readonly string startDirectory;
		private MGame game;

		public ModsTests()
		{
			folder = TestGame.CreateFolder("ModsTests_");
			// The game finds ./Mods/ under its working directory, the stand-in its folder from the variable.
			startDirectory = Environment.CurrentDirectory;
			Environment.CurrentDirectory = folder;
			Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", Path.Combine(folder, "steam"));
			SteamAPI.RestartAppIfNecessary(new AppId_t(480));

			// The shared game without its window, with the default mods data.
			CreateGame(null);
		}

		private void CreateGame(MGame created)
		{
			game = TestGame.Create(folder, null, created);
			game.AppID_t = SteamUtils.GetAppID();
			game.SteamAppID = game.AppID_t.m_AppId;
			TestGame.LoadMenus(game);
			game.ModsManager = new ModsManager();
			game.ModsManager.SkinsManager.LoadDefaultSkins(new IceScene("Track"));
			game.ModsManager.HairStylesManager.LoadDefaultHairStyles(new IceScene("Track"));
			game.ModsManager.ColorPalettesManager.LoadDefaultColorPalettes();
		}

		public void Dispose()
		{
			if (game.Window != null)
				System.Windows.Forms.Control.FromHandle(game.Window.Handle).Dispose();
			MGame.Instance = null;
			Environment.CurrentDirectory = startDirectory;
			Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", null);
			Directory.Delete(folder, true);
		}

		/// <summary>Hands the stand-in's finished calls to the game, as MGame.Update does each frame.</summary>
		private static void RunCallbacks()
		{
			for (int i = 0; i < 20; i++)
				SteamAPI.RunCallbacks();
		}

		/// <summary>
		/// A start as MGame's loading does it: the track scene and its content, the default mods data,
		/// the Melody entity, then the mods in ./Mods/ and the appearance from the settings.
		/// </summary>
		private void StartGame(MelodySettings settings)
		{
			CreateGame(StartTests.CreateWindowedGame(folder, new CLIOptions()));
			game.Settings = settings;
			game.Settings.MainMenuMusicMode = 0;
			game.MelodyReactor = new MelodyReactor.Reactor();
			game.SceneDirector.InterfaceBackgroundSprite = SceneItem.CreateBlank<Sprite>("Background");
			MRenderTargetsManager.LoadContent(game.GraphicsDevice);
			game.TrackScene = game.SceneDirector.LoadScene(GameScene.Track, "Content/Scenes/Track.icescene");
			Track.LoadContent(game.GraphicsDevice);
			game.ModsManager.LoadDefaultData();
			CompositeEntity melodyEntity = game.TrackScene.CreateCopy<CompositeEntity>("Melody");
			melodyEntity.AddComponent(new Melody());
			game.Melody = melodyEntity.GetComponent<Melody>();
			game.TrackScene.RegisterSceneItemNow(melodyEntity);
			game.ModsManager.CheckForMods();
			game.Melody.ApplyAppearanceSettings(game.Settings);
			game.SceneDirector.LoadScene(GameScene.MainMenu, "Content/Scenes/MainMenu.icescene");
		}

		/// <summary>The mod folder ./Mods/Neon/ with a skin, its sprite areas and a palette.</summary>
		private static string WriteNeonMod()
		{
			string modDir = Path.Combine("Mods", "Neon");
			Directory.CreateDirectory(modDir);
			TestGame.WritePng(Path.Combine(modDir, "character_skin.png"), 64, 32);
			File.WriteAllText(Path.Combine(modDir, "skin_sprites_areas.xml"), "<Areas><Area Key=\"head\" X=\"0\" Y=\"0\" W=\"32\" H=\"32\" PX=\"16\" PY=\"16\" /></Areas>");
			File.WriteAllLines(Path.Combine(modDir, "colors.txt"), Enumerable.Range(0, 20).Select(i => i == 18 ? "Description = Neon" : "Color = 10," + i + ",200"));
			return modDir;
		}

		[Fact]
		public void SkinHairStyleAndPaletteFromAModAreSavedAndAppliedAfterARestart()
		{
			string modDir = WriteNeonMod();
			new MelodyHairStyle.HairStyleData().Save(Path.Combine(modDir, "hairstyle.xml"));

			StartGame(new MelodySettings());
			SkinsSelectionMenuComponent menu = TestGame.Show<SkinsSelectionMenuComponent>(game, GameScene.SkinSelection, "SkinSelection");
			GUIArrowList skins = (GUIArrowList)menu.MainMenu.Items[0];
			GUIArrowList hairStyles = (GUIArrowList)menu.MainMenu.Items[1];
			GUIArrowList palettes = (GUIArrowList)menu.MainMenu.Items[2];
			Assert.Equal("Neon", skins.Items.Last());

			// The mod's skin and hair style, and a default palette, then ACCEPT CHANGES.
			skins.SelectItem(skins.Items.Length - 1);
			hairStyles.SelectItem(hairStyles.Items.Length - 1);
			palettes.SelectItem(Array.IndexOf(palettes.Items, "Dark"));
			menu.MainMenu.ConfirmItemChoice(4);
			Assert.Equal(GameScene.MainMenu, game.SceneDirector.CurrentScene);
			string saved = File.ReadAllText(Path.Combine(folder, "settings.xml"));
			Assert.Contains("<Skin>Neon</Skin>", saved);
			Assert.Contains("<HairStyle>Neon</HairStyle>", saved);
			Assert.Contains("<ColorPalette>Dark</ColorPalette>", saved);

			// Restart: the saved choice is applied and selected again.
			StartGame(MelodySettings.LoadSettings());
			Assert.Equal(skins.Items.Length - 1, game.Melody.CurrentSkinID);
			Assert.Equal(hairStyles.Items.Length - 1, game.Melody.CurrentHairStyleID);
			Assert.Equal(new Color(40, 65, 109), game.InterfaceBackgroundColor);
			menu = TestGame.Show<SkinsSelectionMenuComponent>(game, GameScene.SkinSelection, "SkinSelection");
			Assert.Equal("Dark", ((GUIArrowList)menu.MainMenu.Items[2]).Items[((GUIArrowList)menu.MainMenu.Items[2]).SelectedItemID]);

			// VISIT THE STEAM WORKSHOP goes back to the main menu, with nothing to open the page here.
			menu.MainMenu.ConfirmItemChoice(7);
			Assert.Equal(GameScene.MainMenu, game.SceneDirector.CurrentScene);
			Assert.True(game.RefreshWorkshop);
		}

		/// <summary>A key pressed and released on the game window, one frame each, as the player taps it.</summary>
		private void Tap(CalibrationMenuComponent calibration, System.Windows.Forms.Keys key)
		{
			System.Windows.Forms.Control form = System.Windows.Forms.Control.FromHandle(game.Window.Handle);
			foreach (string handler in new[] { "OnKeyDown", "OnKeyUp" })
			{
				typeof(System.Windows.Forms.Control).GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic)
					.Invoke(form, new object[] { new System.Windows.Forms.KeyEventArgs(key) });
				MelodyEngine.Input.InputCore.Update();
				game.MelodyReactor.AudioEngine.Update(0);
				calibration.Update(1 / 60f);
			}
		}

		/// <summary>Waits until the clock is next the given time past a beat of the 120 BPM tests.</summary>
		private static void WaitForBeatPhase(Func<double> seconds, double phase)
		{
			while (Math.Abs(seconds() % 0.5 - phase) <= 0.004)
				Thread.Sleep(1);
			while (Math.Abs(seconds() % 0.5 - phase) > 0.004)
				Thread.Sleep(1);
		}

		[Fact]
		public void CalibrationTapsGiveLatenciesThatAcceptSaves()
		{
			// The calibration sounds are under the test folder, ./Calibration/.
			Environment.CurrentDirectory = startDirectory;
			CreateGame(StartTests.CreateWindowedGame(folder, new CLIOptions()));
			game.MelodyReactor = new MelodyReactor.Reactor();
			TestGame.Invoke(game, "InitMelodyReactor");
			game.SceneDirector.LoadScene(GameScene.MainMenu, "Content/Scenes/MainMenu.icescene");
			game.SceneDirector.LoadScene(GameScene.LatencyCalibration, "Content/Scenes/Calibration.icescene").RegisterComponent(new CalibrationMenuComponent());
			CalibrationMenuComponent calibration = game.SceneDirector.Scenes[(int)GameScene.LatencyCalibration].GetComponent<CalibrationMenuComponent>();
			// Four taps a test instead of forty, to keep the test short.
			typeof(CalibrationMenuComponent).GetField("MinNumberOfTests", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(calibration, 4);
			game.SceneDirector.ShowScene(GameScene.LatencyCalibration, true);

			// Audio: S pressed 100 ms after each beat of the tone.
			MelodyReactor.AudioEngine engine = game.MelodyReactor.AudioEngine;
			for (int i = 0; i < 4; i++)
			{
				WaitForBeatPhase(() => { engine.Update(0); return engine.MusicData.MusicInfo.PlayheadPosition; }, 0.1);
				Tap(calibration, System.Windows.Forms.Keys.S);
			}
			// Video: W pressed 200 ms after each flash, timed from the start of the video test.
			Stopwatch videoClock = Stopwatch.StartNew();
			for (int i = 0; i < 4; i++)
			{
				WaitForBeatPhase(() => videoClock.Elapsed.TotalSeconds, 0.2);
				Tap(calibration, System.Windows.Forms.Keys.W);
			}

			// Results: ACCEPT CHANGES saves the measured values and goes back to the main menu.
			GUIMenu results = calibration.Owner.SceneItems.OfType<GUIMenu>().Single();
			results.ConfirmItemChoice(5);
			Assert.Equal(GameScene.MainMenu, game.SceneDirector.NextScene);
			MelodySettings saved = MelodySettings.LoadSettings();
			Assert.InRange(saved.AudioLatencyInMs, 90, 115);
			Assert.InRange(saved.VideoLatencyInMs, 190, 215);
		}

		[Fact]
		public void ModFolderIsUploadedAndLoadedBackIntoItsWorkshopFolder()
		{
			string modDir = WriteNeonMod();
			File.WriteAllText(Path.Combine(modDir, "notes.txt"), "not part of the mod");

			// Upload: the mod is chosen in the list and UPLOAD TO WORKSHOP confirmed.
			ModUploadComponent upload = TestGame.Show<ModUploadComponent>(game, GameScene.ModUpload, "ModUpload");
			GUIMenu menu = upload.Owner.SceneItems.OfType<GUIMenu>().Single();
			((GUIScrollList)menu.Items[0]).SelectCell(0);
			menu.ConfirmItemChoice(1);
			RunCallbacks();
			ulong id = ulong.Parse(File.ReadAllText(Path.Combine(modDir, ModUploadComponent.WS_PUBLISHED_DATA_FILENAME)));
			Assert.True(id > 0);

			// Loading: the subscribed item is downloaded and unpacked, then skin selection follows.
			game.SceneDirector.LoadScene(GameScene.SkinSelection, "Content/Scenes/SkinSelection.icescene");
			TestGame.Show<ModLoadingComponent>(game, GameScene.ModLoading, "LoadingMods");
			RunCallbacks();
			Assert.Equal(GameScene.SkinSelection, game.SceneDirector.CurrentScene);

			string installed = Path.Combine("Mods", "workshop-" + id, "Neon");
			Assert.Equal(new[] { "character_skin.png", "colors.txt", "skin_sprites_areas.xml" },
				Directory.GetFiles(installed).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
			foreach (string file in Directory.GetFiles(installed))
				Assert.Equal(File.ReadAllBytes(Path.Combine(modDir, Path.GetFileName(file))), File.ReadAllBytes(file));

			// The installed mod is offered under its Workshop id, which the settings keep.
			int skinID = game.ModsManager.SkinsManager.GetSkinID(id.ToString());
			Assert.Equal("Neon [ws]", game.ModsManager.SkinsManager.Skins[skinID].Name);
			Assert.Equal(new Color(10, 14, 200), game.ModsManager.ColorPalettesManager.ColorPalettes[
				game.ModsManager.ColorPalettesManager.GetColorPaletteID(id.ToString())].InterfaceTextColor);
		}

		[Fact]
		public void AchievementProgressIsStoredAndReadBack()
		{
			AchievementsManager.Initialize();
			RunCallbacks();
			AchievementsManager.AddNewPlayedTrackStat();
			AchievementsManager.AddNewPlayedTrackStat();
			AchievementsManager.Unlock(AchievementType.ACH_PLAY_1TRACK);
			AchievementsManager.StoreChanges();
			RunCallbacks();

			// A new start of the client reads its folder again (the same folder, named another way).
			Directory.CreateDirectory(Path.Combine(folder, "again"));
			Environment.SetEnvironmentVariable("STEAM_STANDIN_DIR", Path.Combine(folder, "again", "..", "steam"));
			AchievementsManager.Initialize();
			Assert.Equal(0, AchievementsManager.TracksPlayed);
			RunCallbacks();

			Assert.Equal(2, AchievementsManager.TracksPlayed);
			bool earned;
			SteamUserStats.GetAchievement(AchievementType.ACH_PLAY_1TRACK.ToString(), out earned);
			Assert.True(earned);
			SteamUserStats.GetAchievement(AchievementType.ACH_PLAY_10TRACKS.ToString(), out earned);
			Assert.False(earned);
		}
	}
}

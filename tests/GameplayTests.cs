using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using MelodyEngine;
using MelodyEscape;
using MelodyEscape.Audio;
using MelodyEscape.Drawing.GUI;
using MelodyEscape.Gameplay;
using MelodyEscape.SceneComponents;
using Microsoft.Xna.Framework;
using Xunit;

using Reactor = MelodyReactor.Reactor;
using BassAudioEngine = MelodyReactor.AudioEngines.BassAudioEngine;
using XnaKeys = Microsoft.Xna.Framework.Input.Keys;

namespace MelodyEscape.Tests
{
	/// <summary>
	/// A generated track played with the keyboard, paused and resumed through the pause menu; the
	/// crash report of a game that can't start.
	/// </summary>
	public class GameplayTests : IDisposable
	{
		private readonly string folder;
		private readonly MGame game;
		private readonly Form form;

		public GameplayTests()
		{
			folder = TestGame.CreateFolder("GameplayTests_");

			// The game with its window (its key events feed the keyboard) and the Track scene.
			game = StartTests.CreateWindowedGame(folder, new CLIOptions());
			form = (Form)Control.FromHandle(game.Window.Handle);
			game.MouseIdleCounter = new IceCounter(120f);
			game.MelodyReactor = new Reactor();
			game.MelodyReactor.Initialize(new BassAudioEngine(IntPtr.Zero));
			DifficultyRules.InitializeDefaultDifficulties();
			TrackTests.LoadTrackScene(game, game.GraphicsDevice);
			game.UISFXManager = new UISFXManager();
			game.UISFXManager.LoadContent();
			game.SceneDirector.LoadBaseInterfaceScene("Content/Scenes/InterfaceBackground.icescene");
			game.SceneDirector.LoadScene(GameScene.MainMenu, "Content/Scenes/MainMenu.icescene");
		}

		public void Dispose()
		{
			game.MelodyReactor.AudioEngine.UnloadLiveStream();
			form.Dispose();
			MGame.Instance = null;
			Directory.Delete(folder, true);
		}

		/// <summary>A generated track shown as the game starts it once the player pressed a key.</summary>
		private Track StartTrack(Difficulty difficulty)
		{
			var data = TrackTests.Analyse(game, TrackTests.WriteClickTrack(folder));
			Track track = new Track(game.Melody, game.MelodyReactor, data, difficulty, DifficultyRules.DefaultDifficulties[(int)difficulty], SyncMethod.Tempo);
			track.MusicFileName = data.MusicInfo.FilenameWithoutExt;
			track.Generate();
			game.Track = track;
			game.CurrentDifficulty = difficulty;
			track.Initialize();
			game.SceneDirector.ShowScene(GameScene.Track, true);
			return track;
		}

		/// <summary>One frame of the game loop.</summary>
		private void Frame()
		{
			typeof(MGame).GetMethod("Update", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(game, new object[] { new GameTime(TimeSpan.Zero, TimeSpan.FromSeconds(1 / 60.0)) });
			Thread.Sleep(1);
		}

		/// <summary>A key going down or up on the game window.</summary>
		private void Key(XnaKeys key, bool down)
		{
			typeof(Control).GetMethod(down ? "OnKeyDown" : "OnKeyUp", BindingFlags.Instance | BindingFlags.NonPublic)
				.Invoke(form, new object[] { new KeyEventArgs((Keys)(int)key) });
		}

		/// <summary>Runs frames until the music reaches the sample.</summary>
		private void PlayTo(int sampleID)
		{
			DateTime timeout = DateTime.Now.AddSeconds(30);
			while (game.Track.MusicData.MusicInfo.CurrentSampleID < sampleID)
			{
				Assert.True(DateTime.Now < timeout, "The track does not play on");
				Frame();
			}
		}

		/// <summary>Runs frames until the scene is shown.</summary>
		private void WaitForScene(GameScene scene)
		{
			for (int i = 0; i < 300 && game.SceneDirector.CurrentScene != scene; i++)
				Frame();
			Assert.Equal(scene, game.SceneDirector.CurrentScene);
		}

		/// <summary>Plays eight times faster up to a sample, then on at the normal speed.</summary>
		private void FastForwardTo(int sampleID)
		{
			game.MelodyReactor.AudioEngine.SetPlaybackSpeed(8);
			PlayTo(sampleID);
			game.MelodyReactor.AudioEngine.SetPlaybackSpeed(1);
		}

		/// <summary>The key of the obstacle's colour, or of the next colour.</summary>
		private XnaKeys ColorKey(Obstacle obstacle, int shift = 0)
		{
			return game.Track.VirtualPad.KeyboardKeys[((int)obstacle.InputColorButton + shift) % 4];
		}

		/// <summary>A key pressed for two frames, as long as the game needs to see it down.</summary>
		private void Tap(XnaKeys key)
		{
			Key(key, true);
			Frame();
			Frame();
			Key(key, false);
		}

		/// <summary>The obstacle's key tapped that many samples from its start; plays on until it is judged.</summary>
		private void Hit(Obstacle obstacle, int offset)
		{
			PlayTo(obstacle.StartSampleID + offset);
			Tap(ColorKey(obstacle));
			PlayTo(obstacle.RenderingEndSampleID + 2);
		}

		[Fact]
		public void PauseMenuResumesRestartsAndLeadsToTheOtherScreens()
		{
			string settingsFile = Path.Combine(folder, "settings.xml");
			PauseMenuComponent pause = new PauseMenuComponent();
			game.SceneDirector.LoadScene(GameScene.TrackPause, "Content/Scenes/TrackPauseMenu.icescene").RegisterComponent(pause);
			game.SceneDirector.LoadScene(GameScene.TrackResume, "Content/Scenes/TrackResume.icescene").RegisterComponent(new TrackResumeComponent());
			OptionsMenuComponent options = new OptionsMenuComponent();
			game.SceneDirector.LoadScene(GameScene.Options, "Content/Scenes/Options.icescene").RegisterComponent(options);
			Track track = StartTrack(Difficulty.Medium);
			// The track is the first of a dropped playlist.
			game.PlaylistMusicFilenames = new List<string> { Path.Combine(folder, "clicks.wav"), Path.Combine(folder, "next.ogg") };
			game.CurrentPlaylistMusicIndex = 0;
			var info = track.MusicData.MusicInfo;

			// Escape pauses the track and its music.
			PlayTo(30);
			Tap(XnaKeys.Escape);
			WaitForScene(GameScene.TrackPause);
			Assert.Equal(GameState.TrackPause, game.GameState);
			Assert.Equal(MelodyReactor.SongState.Paused, info.State);
			int pausedAt = info.CurrentSampleID;

			// RESUME: a countdown, then the track plays on from where it was.
			pause.MainMenu.ConfirmItemChoice(0);
			WaitForScene(GameScene.TrackResume);
			for (int i = 0; i < 120; i++)
				Frame();
			Assert.Equal(GameScene.TrackResume, game.SceneDirector.CurrentScene);
			WaitForScene(GameScene.Track);
			Assert.Equal(GameState.Gameplay, game.GameState);
			Assert.Equal(MelodyReactor.SongState.Playing, info.State);
			Assert.InRange(info.CurrentSampleID, pausedAt, pausedAt + 5);
			PlayTo(pausedAt + 10);

			// RESTART: from the start, without a countdown.
			Tap(XnaKeys.Escape);
			WaitForScene(GameScene.TrackPause);
			pause.MainMenu.ConfirmItemChoice(1);
			Assert.Equal(GameScene.Track, game.SceneDirector.NextScene);
			Assert.Equal(0, track.Score);
			WaitForScene(GameScene.Track);
			for (int i = 0; i < 200 && track.State != TrackState.Playing; i++)
				Frame();
			Assert.InRange(info.CurrentSampleID, 0, 5);

			// HELP & OPTIONS: the options screen as in-game options, back to the pause menu.
			Tap(XnaKeys.Escape);
			WaitForScene(GameScene.TrackPause);
			pause.MainMenu.ConfirmItemChoice(3);
			WaitForScene(GameScene.Options);
			Assert.Equal(GameState.InGameOptions, game.GameState);
			options.MainMenu.BackRequest(options.MainMenu, EventArgs.Empty);
			WaitForScene(GameScene.TrackPause);

			// CHANGE DIFFICULTY: the current one can't be chosen; another is saved and loaded.
			pause.MainMenu.ConfirmItemChoice(2);
			Assert.Same(pause.DifficultyMenu, pause.ActiveMenu);
			Assert.False(pause.DifficultyMenu.Items[(int)Difficulty.Medium].IsEnabled);
			pause.DifficultyMenu.ConfirmItemChoice((int)Difficulty.Intense);
			Assert.Equal(Difficulty.Intense, game.CurrentDifficulty);
			Assert.Contains("<LastDifficulty>2</LastDifficulty>", File.ReadAllText(settingsFile));
			Assert.Equal(GameScene.TrackLoading, game.SceneDirector.NextScene);

			// SKIP TO NEXT SONG loads the playlist's next file; BACK TO MUSIC SELECTION; EXIT GAME.
			pause.MainMenu.ConfirmItemChoice(4);
			Assert.Equal(Path.Combine(folder, "next.ogg"), game.MusicFilename);
			Assert.True(game.FileDragged);
			pause.MainMenu.ConfirmItemChoice(5);
			Assert.Equal(GameScene.MusicSelection, game.SceneDirector.NextScene);
			pause.MainMenu.SetFadeStatus(MenuFadeStatus.Visible);
			pause.MainMenu.ConfirmItemChoice(6);
			for (int i = 0; i < 60; i++)
				pause.MainMenu.Update(1 / 60f);
			Assert.True(game.ExitGameAtNextUpdate);
		}

		[Fact]
		public void KeysInTimeScoreAndChainAndWrongKeysAndMissesBreakIt()
		{
			// Medium: colour keys only, a short respawn grace.
			Track track = StartTrack(Difficulty.Medium);
			var obstacles = track.Obstacles;
			for (int i = 0; i < 200 && track.State != TrackState.Playing; i++)
				Frame();

			// Light orbs hit on time, early and late: graded, scored, each adds one to the chain.
			Hit(obstacles[0], 0);
			Assert.Equal(1, track.TimingCounts[(int)ObstacleTiming.Perfect]);
			Assert.Equal(1, track.Chain);
			Assert.True(track.Score > 0);
			Hit(obstacles[1], -4);
			Assert.Equal(1, track.TimingCounts[(int)ObstacleTiming.OkEarly]);
			Hit(obstacles[2], 3);
			Assert.Equal(1, track.TimingCounts[(int)ObstacleTiming.OkLate]);
			Assert.Equal(3, track.Chain);
			// A tenth of the track's full chain earns the first heart.
			Assert.Equal(1, track.HeartsCount);

			// A wrong key fails the obstacle even if the right one follows: the chain breaks,
			// nothing is scored, the heart earned is kept.
			int score = track.Score;
			PlayTo(obstacles[3].StartSampleID);
			Tap(ColorKey(obstacles[3], 1));
			Tap(ColorKey(obstacles[3]));
			PlayTo(obstacles[3].RenderingEndSampleID + 2);
			Assert.Equal(0, track.Chain);
			Assert.Equal(3, track.BestChain);
			Assert.Equal(score, track.Score);
			Assert.Equal(1, track.TimingMissedCount);
			Assert.Equal(1, track.HeartsCount);

			// A miss breaks the chain again.
			Hit(obstacles[4], 0);
			Assert.Equal(1, track.Chain);
			PlayTo(obstacles[5].RenderingEndSampleID + 2);
			Assert.Equal(0, track.Chain);
			Assert.Equal(2, track.TimingMissedCount);

			// A missed obstacle (not an orb) starts the respawn grace: the next one missed within
			// it counts as missed but leaves the chain.
			Obstacle wall = obstacles.First(o => !o.IsLightOrb);
			Obstacle orb = obstacles.First(o => o.StartSampleID > wall.StartSampleID);
			Obstacle graced = obstacles.First(o => !o.IsLightOrb && o.StartSampleID > orb.StartSampleID);
			FastForwardTo(wall.StartSampleID - 12);
			int missed = track.TimingMissedCount;
			PlayTo(wall.RenderingEndSampleID + 2);
			Assert.NotEqual(-1, track.RespawnGraceTimeSampleID);
			Hit(orb, 0);
			Assert.Equal(1, track.Chain);
			PlayTo(graced.StartSampleID + graced.ActionZoneSampleOverFlow + 2);
			Assert.Equal(ObstacleState.FailedGrace, graced.State);
			Assert.Equal(1, track.Chain);
			Assert.Equal(missed + 2, track.TimingMissedCount);
		}

		[Fact]
		public void HeldNoteKeptToItsEndOrReleasedEarly()
		{
			Track track = StartTrack(Difficulty.Medium);
			Obstacle held = track.Obstacles.Single(o => o.Size > 1);
			XnaKeys key = ColorKey(held);

			// Held to its end: chained and scored, the fill goes on.
			FastForwardTo(held.StartSampleID - 20);
			int chain = track.Chain;
			int score = track.Score;
			PlayTo(held.StartSampleID);
			Key(key, true);
			PlayTo(held.EndSampleID);
			Assert.Equal(ObstacleState.Activated, held.State);
			Assert.Equal(chain + 2, track.Chain);
			Assert.True(track.Score > score);
			Key(key, false);
			PlayTo(held.EndSampleID + 2);
			Assert.Equal(chain + 2, track.Chain);

			// Played again, released halfway: the fill is interrupted and the chain broken.
			track.Restart();
			FastForwardTo(held.StartSampleID - 20);
			PlayTo(held.StartSampleID);
			Key(key, true);
			PlayTo((held.StartSampleID + held.EndSampleID) / 2);
			Assert.Equal(ObstacleState.Activated, held.State);
			Key(key, false);
			Frame();
			Frame();
			Assert.Equal(ObstacleState.ActivatedFillInterrupted, held.State);
			Assert.Equal(0, track.Chain);
		}

		[Fact]
		public void TandemObstacleTakesBothItsKeys()
		{
			// Overload: obstacles (not orbs) take their colour and direction keys together.
			Track track = StartTrack(Difficulty.Overload);
			Obstacle[] tandems = track.Obstacles.Where(o => !o.IsLightOrb && o.Size == 1).Take(2).ToArray();
			FastForwardTo(tandems[0].StartSampleID - 12);
			int missed = track.TimingMissedCount;

			// The colour key alone: missed.
			Hit(tandems[0], 0);
			Assert.Equal(missed + 1, track.TimingMissedCount);
			Assert.Equal(0, track.Chain);

			// Both keys: chained.
			XnaKeys direction = track.VirtualPad.KeyboardKeys[(int)tandems[1].InputDirectionButton + 4];
			PlayTo(tandems[1].StartSampleID);
			Key(direction, true);
			Hit(tandems[1], 0);
			Key(direction, false);
			Assert.Equal(2, track.Chain);
		}

		/// <summary>Closes the crash dialog once it shows (runs in the game's application domain).</summary>
		private static void CloseCrashDialogWhenShown()
		{
			new Thread(() =>
			{
				while (true)
				{
					Thread.Sleep(100);
					foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Text == "Crash Report").ToArray())
						dialog.BeginInvoke((Action)dialog.Close);
				}
			}) { IsBackground = true }.Start();
		}

		[Fact]
		public void FatalErrorAtStartWritesACrashReport()
		{
			// The game started as a user starts it, in its own application domain, with its local
			// files directory where a file stands: the game can't start.
			string workDir = Path.Combine(folder, "run");
			Directory.CreateDirectory(workDir);
			string configFile = Path.Combine(folder, "config");
			File.WriteAllText(configFile, "");
			string binDir = AppDomain.CurrentDomain.BaseDirectory;
			string oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			string oldDir = Environment.CurrentDirectory;
			AppDomain domain = AppDomain.CreateDomain("MelodyEscape", null, new AppDomainSetup { ApplicationBase = binDir });
			try
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configFile);
				Environment.CurrentDirectory = workDir;
				domain.DoCallBack(CloseCrashDialogWhenShown);
				domain.ExecuteAssembly(Path.Combine(binDir, "MelodyEscape.exe"), new string[0]);
			}
			finally
			{
				Environment.CurrentDirectory = oldDir;
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", oldConfig);
				AppDomain.Unload(domain);
			}

			string report = File.ReadAllText(Path.Combine(workDir, "crash_report.txt"));
			Assert.Contains("Type: System.IO.IOException", report);
			Assert.Contains("Game.Run() terminated (Exception)", File.ReadAllText(Path.Combine(workDir, "log.txt")));
		}
	}
}

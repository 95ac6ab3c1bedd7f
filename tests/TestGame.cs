using System;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyEscape;
using MelodyEscape.Audio;
using MelodyEscape.Gameplay;
using MelodyEscape.SceneComponents;
using Microsoft.Xna.Framework;

namespace MelodyEscape.Tests
{
	/// <summary>
	/// The setup the test classes share: a temporary folder for the game's local files and a game
	/// without its window (the MGame constructor needs the entry assembly, null under xunit).
	/// </summary>
	internal static class TestGame
	{
		/// <summary>A new empty folder under the temporary directory; the test deletes it.</summary>
		internal static string CreateFolder(string prefix)
		{
			string folder = Path.Combine(Path.GetTempPath(), prefix + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(folder);
			return folder;
		}

		/// <summary>
		/// An MGame without a window, or the given one, as far as the code under test needs one: its
		/// local files directory, settings, scene director and interface particles.
		/// </summary>
		internal static MGame Create(string localDir, MelodySettings settings = null, MGame game = null)
		{
			game = game ?? (MGame)FormatterServices.GetUninitializedObject(typeof(MGame));
			MGame.Instance = game;
			game.LocalFilesDirectory = localDir;
			game.Settings = settings ?? new MelodySettings();
			game.SceneDirector = new SceneDirector(GameScene.GameLoading);
			game.SceneDirector.InterfaceBackgroundParticles = SceneItem.CreateBlank<ParticleEffect>("Particles");
			return game;
		}

		/// <summary>What the menu screens also use: the mouse idle counter, the scene content and the interface sounds.</summary>
		internal static void LoadMenus(MGame game)
		{
			game.MouseIdleCounter = new IceCounter(120f);
			SceneManager.InitializeGlobal(new GameServiceContainer(), true, "Content");
			game.UISFXManager = new UISFXManager();
			game.UISFXManager.LoadContent();
		}

		/// <summary>Loads a scene with its component and shows it, as the game does on the way to that screen.</summary>
		internal static T Show<T>(MGame game, GameScene scene, string file) where T : MBaseSceneComponent, new()
		{
			game.SceneDirector.LoadScene(scene, "Content/Scenes/" + file + ".icescene").RegisterComponent(new T());
			game.SceneDirector.ShowScene(scene, true);
			return game.SceneDirector.Scenes[(int)scene].GetComponent<T>();
		}

		/// <summary>The high score collections, as the MGame constructor loads them: one file per difficulty.</summary>
		internal static void LoadHighScores(MGame game)
		{
			game.HighScores = new HighScoresCollection[5];
			for (int i = 0; i < game.HighScores.Length; i++)
				game.HighScores[i] = new HighScoresCollection("hs_" + i + ".mel");
		}

		/// <summary>The results screen of a finished track, shown with its difficulty, file name and scores.</summary>
		internal static void ShowEndStats(Difficulty difficulty, string fileName, int score, int hearts)
		{
			IceScene scene = new IceScene("TrackEndStats");
			TrackEndStatsComponent stats = new TrackEndStatsComponent();
			scene.RegisterComponent(stats);
			stats.Difficulty = difficulty;
			stats.FileName = fileName;
			stats.Score = score;
			stats.HeartsScore = hearts;
			stats.Activate();
		}

		/// <summary>A blank PNG image of the given size.</summary>
		internal static void WritePng(string path, int width, int height)
		{
			using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(width, height))
				bitmap.Save(path, System.Drawing.Imaging.ImageFormat.Png);
		}

		/// <summary>Calls one of MGame's methods, private ones too.</summary>
		internal static void Invoke(MGame game, string method, params object[] args)
		{
			typeof(MGame).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(game, args);
		}
	}
}

using System;
using System.Collections.Generic;
using System.IO;
using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyEscape;
using MelodyEscape.Drawing;
using MelodyEscape.Drawing.GUI;
using MelodyEscape.Gameplay;
using MelodyHairStyle;
using Microsoft.Xna.Framework;
using Xunit;

// The game keeps its state in statics (MGame.Instance, Track's renderers and colours), so tests
// that set them must not run side by side.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelodyEscape.Tests
{
	/// <summary>
	/// The game's own files: high scores, recents and favourites, hair style mods and palettes,
	/// entity colouring and menu tooltips.
	/// </summary>
	public class GameTests : IDisposable
	{
		private readonly string localDir;

		public GameTests()
		{
			localDir = TestGame.CreateFolder("melody-game-tests-");
		}

		public void Dispose()
		{
			MGame.Instance = null;
			Directory.Delete(localDir, true);
		}

		[Fact]
		public void HighScoresAreSavedPerDifficultyAndFoundByTheMusicSelectionLookup()
		{
			// The end of a track names the file as the music selection looks it up: the file
			// name without its extension (here with the separator of the file format in it).
			string musicFile = Path.Combine(localDir, "Artist; Song.mp3");
			string key = Path.GetFileNameWithoutExtension(musicFile);

			MGame game = TestGame.Create(localDir);
			TestGame.LoadHighScores(game);
			TestGame.ShowEndStats(Difficulty.Intense, key, 1500, 4);
			TestGame.ShowEndStats(Difficulty.Intense, key, 900, 2);
			TestGame.ShowEndStats(Difficulty.Relaxing, key, 300, 6);

			// Restart: the collections read their files again.
			game = TestGame.Create(localDir);
			TestGame.LoadHighScores(game);

			HighScoresCollection intense = game.HighScores[(int)Difficulty.Intense];
			int id = intense.GetHighScoreID(key);
			Assert.NotEqual(-1, id);
			Assert.Equal(1500, intense.HighScores[id].Score);
			Assert.Equal(4, intense.HighScores[id].Hearts);

			HighScoresCollection relaxing = game.HighScores[(int)Difficulty.Relaxing];
			Assert.Equal(300, relaxing.HighScores[relaxing.GetHighScoreID(key)].Score);
			Assert.Equal(-1, game.HighScores[(int)Difficulty.Medium].GetHighScoreID(key));

			// A better score replaces the stored one and is kept across a restart.
			TestGame.ShowEndStats(Difficulty.Intense, key, 2000, 5);
			game = TestGame.Create(localDir);
			TestGame.LoadHighScores(game);
			intense = game.HighScores[(int)Difficulty.Intense];
			Assert.Single(intense.HighScores);
			Assert.Equal(2000, intense.HighScores[intense.GetHighScoreID(key)].Score);
		}

		[Fact]
		public void RecentsAndFavouritesAreKeptAcrossARestart()
		{
			string first = Path.Combine(localDir, "first.ogg");
			string second = Path.Combine(localDir, "second.ogg");
			string gone = Path.Combine(localDir, "gone.ogg");
			File.WriteAllText(first, "");
			File.WriteAllText(second, "");
			File.WriteAllText(gone, "");

			MGame game = TestGame.Create(localDir);
			TestGame.Invoke(game, "LoadRecentsFile");
			TestGame.Invoke(game, "LoadFavoritesFile");
			TestGame.Invoke(game, "AddRecentFile", first);
			TestGame.Invoke(game, "AddRecentFile", gone);
			TestGame.Invoke(game, "AddRecentFile", second);
			TestGame.Invoke(game, "AddRecentFile", first);
			game.AddFavoriteFile(second);
			game.AddFavoriteFile(gone);
			game.AddFavoriteFile(first);
			game.RemoveFavoriteFile(first);
			File.Delete(gone);

			// Restart: the constructor loads both lists again.
			game = TestGame.Create(localDir);
			TestGame.Invoke(game, "LoadRecentsFile");
			TestGame.Invoke(game, "LoadFavoritesFile");

			Assert.Equal(new List<string> { first, second }, game.RecentFiles);
			Assert.Equal(new List<string> { second }, game.FavoriteFiles);
			Assert.True(game.IsFavoriteFile(second));
		}

		private static void WritePalette(string path)
		{
			// 20 "key = R,G,B" lines in the order ColorPalettesManager reads them; line 18 is the
			// description.
			List<string> lines = new List<string>();
			for (int i = 0; i < 20; i++)
				lines.Add(i == 18 ? "Description = Test palette" : "Color" + i + " = " + (i * 10) + "," + (i * 5) + "," + (250 - i));
			File.WriteAllLines(path, lines);
		}

		[Fact]
		public void HairStyleModFolderIsLoadedAndItsPaletteApplied()
		{
			string modDir = Path.Combine(localDir, "Mods", "Curls");
			Directory.CreateDirectory(modDir);

			HairStyleData hairStyle = new HairStyleData();
			hairStyle.HideHeadphones = true;
			hairStyle.FrontHairStyle.HairLocks = new List<HairLockDefinition>
			{
				new HairLockDefinition("Lock A", 6, 0.5f, 0, new Vector2(10, 20), new Rectangle(0, 0, 16, 32))
			};
			hairStyle.Save(Path.Combine(modDir, ModsManager.HAIRSTYLE_FILENAMES[1]));
			TestGame.WritePng(Path.Combine(modDir, ModsManager.HAIRSTYLE_FILENAMES[0]), 64, 32);
			WritePalette(Path.Combine(modDir, ModsManager.COLOR_PALETTE_FILENAME));

			MGame game = TestGame.Create(localDir);
			game.ModsManager = new ModsManager();
			game.ModsManager.HairStylesManager.LoadDefaultHairStyles(new IceScene("Track"));
			game.ModsManager.CheckForModFiles(modDir, Directory.GetFiles(modDir), 0);

			HairStylesManager hairStyles = game.ModsManager.HairStylesManager;
			int hairStyleID = hairStyles.GetHairStyleID("Curls");
			Assert.Equal(1, hairStyleID);
			HairStyleData loaded = hairStyles.HairStyles[hairStyleID];
			Assert.True(loaded.HideHeadphones);
			Assert.Equal("Lock A", loaded.FrontHairStyle.HairLocks[0].Name);
			Assert.Equal(64, loaded.Texture.Width);
			Assert.Equal(32, loaded.Texture.Height);

			// The palette chosen in the settings is applied to the track and the interface.
			Track.HUDEntity = SceneItem.CreateBlank<CompositeEntity>("Hud");
			Sprite hudSprite = (Sprite)Track.HUDEntity.SceneItemBank["frame"];
			Track.ScoreMultSprite = SceneItem.CreateBlank<Sprite>("ScoreMultiplier");
			for (int i = 0; i < Track.IndividualHeartsEntities.Length; i++)
				Track.IndividualHeartsEntities[i] = SceneItem.CreateBlank<CompositeEntity>("Heart" + i);
			Track.TagInfoEntity = SceneItem.CreateBlank<CompositeEntity>("TagInfo");
			game.Settings.ColorPalette = "Curls";
			game.ApplyColorPalette();

			Assert.Equal(new Color(80, 40, 242), Track.GroundColor);
			Assert.Equal(new Color(140, 70, 236), game.InterfaceTextColor);
			Assert.Equal(new Color(170, 85, 233), hudSprite.Tint);
			Assert.Equal(new Color(190, 95, 231), Track.ObstacleDirectionColor);
		}

		[Fact]
		public void EntityColouringTintsSpritesAndTextsOnly()
		{
			CompositeEntity entity = SceneItem.CreateBlank<CompositeEntity>("Hud");
			Sprite sprite = (Sprite)entity.SceneItemBank["icon"];
			TextItem text = (TextItem)entity.SceneItemBank["text"];
			ParticleEffect particles = SceneItem.CreateBlank<ParticleEffect>("Sparks");
			entity.SceneItemBank["sparks"] = particles;
			Color color = new Color(12, 34, 56);

			Utils.SetComposityEntityColor(entity, color);

			Assert.Equal(color, sprite.Tint);
			Assert.Equal(color, text.Tint);
			Assert.Equal(Color.White, particles.Tint);
		}

		[Fact]
		public void MenuItemShowsAndHidesItsTooltip()
		{
			TestGame.Create(localDir);
			IceScene scene = new IceScene("Menu");
			GUIMenu menu = new GUIMenu(new Vector2(640, 360));
			scene.RegisterSceneItemNow(menu);
			GUISelectableText item = new GUISelectableText("PLAY", 400, "Starts the selected song");
			menu.AddGUIItem(item);
			menu.FadeStatus = MenuFadeStatus.Visible;

			item.Select(false);
			Assert.Equal(MenuFadeStatus.FadingIn, menu.Tooltip.FadeStatus);
			Assert.Equal("Starts the selected song", menu.Tooltip.TextItem.Text);
			for (int i = 0; i < 30; i++)
				menu.Tooltip.Update(1 / 60f);
			Assert.Equal(MenuFadeStatus.Visible, menu.Tooltip.FadeStatus);
			Assert.True(menu.Tooltip.TextItem.Visible);

			item.UnSelect(false);
			Assert.Equal(MenuFadeStatus.FadingOut, menu.Tooltip.FadeStatus);
			for (int i = 0; i < 30; i++)
				menu.Tooltip.Update(1 / 60f);
			Assert.Equal(MenuFadeStatus.Hidden, menu.Tooltip.FadeStatus);
			Assert.False(menu.Tooltip.TextItem.Visible);
		}
	}
}

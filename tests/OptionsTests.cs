using System;
using System.IO;
using MelodyEscape;
using MelodyEscape.Drawing.GUI;
using MelodyEscape.Gameplay;
using MelodyEscape.SceneComponents;
using MelodyEngine.Input;
using Xunit;

using Reactor = MelodyReactor.Reactor;

namespace MelodyEscape.Tests
{
	/// <summary>
	/// The options screen: settings edited, applied and saved, or cancelled.
	/// </summary>
	public class OptionsTests : IDisposable
	{
		private readonly string folder;
		private readonly MGame game;

		public OptionsTests()
		{
			folder = TestGame.CreateFolder("OptionsTests_");

			// The game without its window: what the options screen and the non-video settings use.
			game = TestGame.Create(folder);
			game.MelodyReactor = new Reactor();
			TestGame.LoadMenus(game);
			game.SceneDirector.LoadScene(GameScene.Options, "Content/Scenes/Options.icescene").RegisterComponent(new OptionsMenuComponent());
		}

		public void Dispose()
		{
			MGame.Instance = null;
			Track.ZoomLevel = 1f;
			InputCore.CurrentDefaultGamePadIndex = 0;
			Directory.Delete(folder, true);
		}

		/// <summary>Shows the options screen from the given state, as the menus do.</summary>
		private OptionsMenuComponent OpenOptionsFrom(GameState state)
		{
			game.GameState = state;
			game.SceneDirector.ShowScene(GameScene.Options, true);
			return game.SceneDirector.Scenes[(int)GameScene.Options].GetComponent<OptionsMenuComponent>();
		}

		private static void Choose(GUIMenu menu, string list, int itemID)
		{
			((GUIArrowList)menu.Items.Find(i => i.Name == list)).SelectItem(itemID);
		}

		[Fact]
		public void AcceptedSettingIsAppliedAndSavedAndBackCancels()
		{
			string settingsFile = Path.Combine(folder, "settings.xml");

			// From the main menu: zoom out, the second game pad, accept.
			OptionsMenuComponent options = OpenOptionsFrom(GameState.MainMenu);
			Choose(options.MainMenu, "Zoom Mode", (int)ZoomModes.ZoomOut);
			Choose(options.MainMenu, "Game Pad", 1);
			options.MainMenu.ConfirmItemChoice(options.MainMenu.Items.FindIndex(i => i.Name == "ACCEPT CHANGES"));

			Assert.Equal((int)ZoomModes.ZoomOut, game.Settings.ZoomMode);
			Assert.Equal(0.75f, Track.ZoomLevel);
			Assert.Contains("<ZoomMode>2</ZoomMode>", File.ReadAllText(settingsFile));
			Assert.Equal(1, game.Settings.GamePadID);
			Assert.Equal(1, InputCore.CurrentDefaultGamePadIndex);
			Assert.Contains("<GamePadID>1</GamePadID>", File.ReadAllText(settingsFile));
			Assert.Equal(GameScene.MainMenu, game.SceneDirector.NextScene);

			// From the pause menu: the lists show the saved value; a change then back leaves it all.
			string saved = File.ReadAllText(settingsFile);
			options = OpenOptionsFrom(GameState.TrackPause);
			Assert.Equal((int)ZoomModes.ZoomOut, ((GUIArrowList)options.MainMenu.Items.Find(i => i.Name == "Zoom Mode")).SelectedItemID);
			Assert.Equal(1, ((GUIArrowList)options.MainMenu.Items.Find(i => i.Name == "Game Pad")).SelectedItemID);
			Choose(options.MainMenu, "Zoom Mode", (int)ZoomModes.ExtremeZoomIn);
			Choose(options.MainMenu, "Music Volume", 3);
			options.MainMenu.BackRequest(options.MainMenu, EventArgs.Empty);

			Assert.Equal((int)ZoomModes.ZoomOut, game.Settings.ZoomMode);
			Assert.Equal(100, game.Settings.MusicVolume);
			Assert.Equal(0.75f, Track.ZoomLevel);
			Assert.Equal(saved, File.ReadAllText(settingsFile));
			Assert.Equal(GameScene.TrackPause, game.SceneDirector.NextScene);
		}
	}
}

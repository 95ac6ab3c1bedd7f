/*
 * Warns the player that the frame rate was low during a track and offers to lower graphics
 * settings or to stop asking. The menu is built once in OnRegister and registered directly with
 * the owner scene; Activate fades it in with no item selected. Either choice updates and saves
 * MGame.Instance.Settings, plays a sound and calls ResumeGame. ResumeGame returns to the track at
 * once or through the TrackResume scene.
 */
using System;
using MelodyEscape.Audio;
using MelodyEscape.Drawing.GUI;

using MelodyEngine;
using Microsoft.Xna.Framework;

namespace MelodyEscape.SceneComponents
{
	public class LowFPSMenuComponent : MBaseSceneComponent
	{
		public GUIMenu AAMenu;
		/// <summary>
		/// Set to AAMenu on register and again on every Activate.
		/// </summary>
		public GUIMenu CurrentMenu;

		public override void Update(float elapsedTime)
		{
			// Menu Shortcut
			AAMenu.IsActive = true;
			// Marked active every frame so HandleInput keeps processing input while this component
			// updates.
			AAMenu.HandleInput();

			base.Update(elapsedTime);
		}

		public GUIMenu BuildPerformanceSuggestionMenu()
		{
			// Enabled here because OnRegister builds the menu through this method.
			Enabled = true;
			var mainMenu = new GUIMenu(new Vector2(640f, 360f), GUIBackButtonTooltipType.None) { DisableInputWhileFadingIn = true, Pivot = new Vector2(0.5f) };
			mainMenu.Name = "FPS too low";
			mainMenu.Size = new Vector2(1000f, 400f);
			Owner.RegisterSceneItemNow(mainMenu); // cannot make SceneItem (GUIMenu's base class) GUIs displayed through SceneComponents

			// Subscribe to events
			mainMenu.ItemConfirmed += OnMainMenuItemConfirmed;

			// List of items
			var menuSizeX = 1000;
			var adapterString = "Unknown";
			// With no adapter the info line reads "Unknown"; otherwise it shows the adapter
			// description in upper case.
			if(MGame.Instance.GraphicsDevice.Adapter != null)
			{
				adapterString = MGame.Instance.GraphicsDevice.Adapter.Description.ToUpperInvariant();
			}

			mainMenu.AddGUIItem(new GUIInfoText("             - Video Adapter: [ " + adapterString + " ]", 0.7f, 0.75f));
			mainMenu.AddGUIItem(new GUIBlankSpace(new Vector2(20.0f, 6f)));
			mainMenu.AddGUIItem(new GUIInfoText("Sorry to interrupt you, but the game has detected low frame-per-second performances during this track!", 0.85f, 0.75f));
			mainMenu.AddGUIItem(new GUIInfoText("Low FPS has a very negative impact on the timing of your input: it makes the game feel unresponsive\nand out of sync with your keys/buttons input.", 0.85f, 0.75f));
			mainMenu.AddGUIItem(new GUIBlankSpace(new Vector2(20.0f, 6f)));
			mainMenu.AddGUIItem(new GUIInfoText("In order to gain performances and provide you with an optimal rhythm experience, we recommend to let\nthe game lower graphics settings for you.", 0.85f, 0.75f));
			mainMenu.AddGUIItem(new GUIBlankSpace(new Vector2(20.0f, 26f)));
			mainMenu.AddGUIItem(new GUISelectableText("LOWER GRAPHICS SETTINGS", menuSizeX), 2);
			mainMenu.AddGUIItem(new GUIBlankSpace(new Vector2(20.0f, 1f)));
			mainMenu.AddGUIItem(new GUISelectableText("IGNORE THIS WARNING (will not ask again)", menuSizeX), 0);

			// Done
			mainMenu.UpdateBoundingSize();
			mainMenu.AutoArrangeLayout();
			return mainMenu;
		}

		public override void OnRegister()
		{
			AAMenu = BuildPerformanceSuggestionMenu();

			// Everything built, we can go.
			CurrentMenu = AAMenu;
		}

		public override void Activate()
		{
			CurrentMenu = AAMenu;
			CurrentMenu.SetFadeStatus(MenuFadeStatus.FadingIn);
			CurrentMenu.UnSelect();
			base.Activate();
		}

		public void OnMainMenuItemConfirmed(object sender, EventArgs eventArgs)
		{
			// Get Reference of the item that was clicked, check our tag
			var item = sender as GUIItem;
			// The confirmed item arrives as sender, and its Tag is unboxed to int.
			var tag = (int)item.Tag;

			// Tag 2 takes the lower-settings path; any other tag is treated as "ignore this
			// warning".
			if(tag == 2)
			{
				MGame.Instance.Settings.EnableAntiAliasing = false;
				MGame.Instance.Settings.PostProcess = 2;

				if(MGame.Instance.IsIntegratedGPU)
				{
					// Background Visualization sucks too on iGPUs, disable that too.
					MGame.Instance.Settings.EnableBackgroundVisualization = false;
				}

				// Applied before saving, so the lower settings take effect immediately, not only
				// on the next launch.
				MGame.Instance.ApplyPerformancesSettings();
				MGame.Instance.Settings.Save();
			}
			else
			{
				// Don't ask again to the player now.
				MGame.Instance.Settings.IgnorePerformanceOptimizationSuggestions = true;
				MGame.Instance.Settings.Save();
			}

			MGame.Instance.UISFXManager.PlaySound(UISFX.SelectDelicate);
			ResumeGame();
		}

		public void OnMainMenuBackRequest(object sender, EventArgs eventArgs)
		{
			MGame.Instance.UISFXManager.PlaySound(UISFX.Back);
			ResumeGame();
		}

		public void ResumeGame()
		{
			// Resumes straight away when ResumeDelay is off, under Autoplay, or when the track is
			// not in the Playing state. Only a playing, non-autoplay track with ResumeDelay on
			// goes through TrackResume.
			if(!MGame.Instance.Settings.ResumeDelay || MGame.Instance.Track.Difficulty == Difficulty.Autoplay || MGame.Instance.Track.State != TrackState.Playing)
			{
				// Run right away
				MGame.Instance.SceneDirector.ShowScene(GameScene.Track, false);
			}
			else
			{
				// Delay, Ready, then Run.
				MGame.Instance.SceneDirector.ShowScene(GameScene.TrackResume, false);
			}
		}
	}
}

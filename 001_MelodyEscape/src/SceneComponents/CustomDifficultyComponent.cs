/*
 * Shows a custom-difficulty menu of arrow lists with a PLAY entry, and writes the chosen values
 * into the game settings when an item is confirmed. OnRegister builds the menu once and registers
 * it directly with the owner scene. Activate resets the lists from a preset and selects PLAY.
 * Picking a template copies that preset into the six setting lists, and confirming reads the lists
 * back in the same order, saves them and moves to music selection. LoadRules and
 * SaveCustomDifficultySettings both depend on the six setting lists sitting at menu indices 2
 * through 7.
 */
using System;
using MelodyEscape.Audio;
using MelodyEscape.Drawing.GUI;
using MelodyEscape.Gameplay;
using MelodyEngine;
using Microsoft.Xna.Framework;

namespace MelodyEscape.SceneComponents
{
	public class CustomDifficultyComponent : MBaseSceneComponent
	{
		public GUIMenu MainMenu;

		public override void Update(float elapsedTime)
		{
			// Menu Shortcut
			MainMenu.IsActive = true;
			// The menu is marked active every frame so HandleInput always processes input while
			// this component updates.
			MainMenu.HandleInput();

			base.Update(elapsedTime);
		}

		public override void OnRegister()
		{
			Enabled = true;
			// A 0.5 pivot centres the menu on (640, 360).
			MainMenu = new GUIMenu(new Vector2(640f, 360f), GUIBackButtonTooltipType.Back) { Pivot = new Vector2(0.5f) };
			MainMenu.Name = "Custom Difficulty Selection";
			Owner.RegisterSceneItemNow(MainMenu); // cannot make SceneItem (GUIMenu's base class) GUIs displayed through SceneComponents

			// Subscribe to events
			MainMenu.ItemConfirmed += OnMainMenuItemConfirmed;
			MainMenu.BackRequest += OnMainMenuBackRequest;

			// List of items
			var menuSizeX = 800;
			var menuSizeY = 400;
			// Entry 0, "[None]", leaves the lists untouched; entries 1 to 4 load
			// DefaultDifficulties[0] to [3] in OnTemplateChanged.
			var templateList = new GUIArrowList("Difficulty Template", new [] { 
					"[None]", 
					"Relaxing", 
					"Medium", 
					"Intense",
					"Overload"
				}, menuSizeX, menuSizeY);
			templateList.OnSelectedItemChanged += OnTemplateChanged;
			MainMenu.AddGUIItem(templateList);
			// This spacer is item 1, which puts the first setting list at index 2, the offset
			// hard-coded in LoadRules and SaveCustomDifficultySettings.
			MainMenu.AddGUIItem(new GUIBlankSpace(new Vector2(24f)));
			// The entry order of each list is the stored value: LoadRules selects by casting the
			// rule's enum to int, and saving stores the selected index.
			MainMenu.AddGUIItem(new GUIArrowList("Input Method", new [] { 
				"One Color",
				"All Colors", 
				"Colors or Direction",
				"Colors and Direction Tandem",
				"Colors and Direction Mix",
			}, menuSizeX, menuSizeY));
			MainMenu.AddGUIItem(new GUIArrowList("Input Timing Window", new [] { 
				"Forgiving",
				"Wide",
				"Regular", 
				"Short"
			}, menuSizeX, menuSizeY));
			MainMenu.AddGUIItem(new GUIArrowList("Tempo Mode Adjustments", new [] { 
				"Halve High Tempos",
				"Regular",
				"Double Low Tempos",
				"Overload!"
			}, menuSizeX, menuSizeY));
			MainMenu.AddGUIItem(new GUIArrowList("Energy Peaks Mode Adjustments", new [] { 
				"Low Density",
				"Regular Density",
				"High Density"
			}, menuSizeX, menuSizeY));
			MainMenu.AddGUIItem(new GUIArrowList("Movement Speed", new [] { 
				"Slow",
				"Medium",
				"Intense"
			}, menuSizeX, menuSizeY));
			MainMenu.AddGUIItem(new GUIArrowList("Respawn Grace Period", new [] { 
				"Long",
				"Short",
				"None"
			}, menuSizeX, menuSizeY));
			MainMenu.AddGUIItem(new GUIBlankSpace(new Vector2(24f)));
			// Item 9, the last one: template, spacer, six lists, spacer, then PLAY, so Items.Count
			// - 1 in Activate lands here.
			MainMenu.AddGUIItem(new GUISelectableText("PLAY", menuSizeX));

			// Done
			MainMenu.UpdateBoundingSize();
			MainMenu.AutoArrangeLayout();
		}

		public override void Activate()
		{
			// Each activation resets the six lists to DefaultDifficulties[4]; the template list
			// keeps whatever it showed before.
			LoadRules(DifficultyRules.DefaultDifficulties[4]);
			MainMenu.SetFadeStatus(MenuFadeStatus.FadingIn);
			MainMenu.SelectItem(MainMenu.Items.Count - 1, false);
			base.Activate();
		}

		/// <summary>
		/// Settings are saved before the scene switch, so music selection sees the new values.
		/// </summary>
		public void OnMainMenuItemConfirmed(object sender, EventArgs eventArgs)
		{
			SaveCustomDifficultySettings();
			MGame.Instance.SceneDirector.ShowScene(GameScene.MusicSelection, false);
			MGame.Instance.UISFXManager.PlaySound(UISFX.SelectDelicate);
		}

		public void OnMainMenuBackRequest(object sender, EventArgs eventArgs)
		{
			MGame.Instance.SceneDirector.ShowScene(GameScene.MainMenu, false);
			MGame.Instance.UISFXManager.PlaySound(UISFX.Back);
		}

		public void OnTemplateChanged(object sender, EventArgs eventArgs)
		{
			var arrowList = (GUIArrowList)sender;
			// Shifts by one so "[None]" (id 0) becomes -1 and is skipped; "Medium" (id 2) loads
			// DefaultDifficulties[1].
			var templateID = arrowList.SelectedItemID - 1;

			if(templateID >= 0)
			{
				var rules = DifficultyRules.DefaultDifficulties[templateID];
				LoadRules(rules);
			}
		}

		// Internal

		private void LoadRules(DifficultyRules rules)
		{
			((GUIArrowList)MainMenu.Items[2]).SelectItem((int)rules.InputMethod);
			((GUIArrowList)MainMenu.Items[3]).SelectItem((int)rules.InputTimingWindow);
			((GUIArrowList)MainMenu.Items[4]).SelectItem((int)rules.TempoAdjustments);
			((GUIArrowList)MainMenu.Items[5]).SelectItem((int)rules.EnergyPeaksAdjustments);
			((GUIArrowList)MainMenu.Items[6]).SelectItem((int)rules.MovementSpeed);
			((GUIArrowList)MainMenu.Items[7]).SelectItem((int)rules.RespawnGracePeriod);
		}

		/// <summary>
		/// Reads the selected index of items 2 to 7 into values[0] to [5]. The order must match the
		/// lists built in OnRegister: input method, timing window, tempo, energy peaks, movement
		/// speed and respawn grace.
		/// </summary>
		private void SaveCustomDifficultySettings()
		{
			const int numCustomSettings = 6;
			const int firstGUIID = 2;
			var values = new int[numCustomSettings];

			for (var settingID = 0; settingID < values.Length; settingID += 1)
			{
				values[settingID] = ((GUIArrowList)MainMenu.Items[settingID + firstGUIID]).SelectedItemID;
			}

			var tempSettings = new MelodySettings
			{
				CustomDifficultyInputMode = values[0],
				CustomDifficultyInputTimingWindow = values[1],
				CustomDifficultyTempoAdjustments = values[2],
				CustomDifficultyEnergyPeaksAdjustments = values[3],
				CustomDifficultyMovementSpeed = values[4],
				CustomDifficultyRespawnGracePeriod = values[5]
			};
			// A temporary MelodySettings carries the six values into the live settings, which are
			// then applied to the game and saved.
			tempSettings.CopyCustomDifficultyValuesTo(MGame.Instance.Settings);
			MGame.Instance.ApplyCustomDifficultySettings();
			MGame.Instance.Settings.Save();
		}
	}
}

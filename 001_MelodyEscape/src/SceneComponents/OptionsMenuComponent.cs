using System;
using System.Linq;
using MelodyEngine.Drawing;
using MelodyEscape.Audio;
using MelodyEscape.Drawing.GUI;
using Microsoft.Xna.Framework;

namespace MelodyEscape.SceneComponents
{
	/// <summary>
	/// Options screen: one list per setting that MGame's Apply methods apply. The lists are edited
	/// on their own; ACCEPT CHANGES copies them into the settings, applies and saves them, and back
	/// leaves the settings as they were. A video change is applied first and kept or reverted from a
	/// second menu. The item tags are GUIItem.GUIItemTag values.
	/// </summary>
	public class OptionsMenuComponent : MBaseSceneComponent
	{
		public GUIMenu MainMenu;
		public GUIMenu VideoMenu;
		public GUIMenu ActiveMenu;

		GUIArrowList zoomModeList, backgroundVisualizationList, hairsSimulationList, antiAliasingList, postProcessList, gamePadList;
		GUIArrowList windowModeList, resolutionList, vsyncList, keepAspectRatioList, musicVolumeList, normalizeMusicVolumeList;
		GUISelectableText calibrationItem;

		/// <summary>
		/// The accepted values waiting for the video change to be kept, and the video values to go
		/// back to if it is reverted.
		/// </summary>
		MelodySettings pendingSettings;
		MelodySettings previousVideoSettings = new MelodySettings();

		public override void Update(float elapsedTime)
		{
			// Only the active menu takes input.
			MainMenu.IsActive = false;
			VideoMenu.IsActive = false;
			ActiveMenu.IsActive = true;
			ActiveMenu.HandleInput();

			base.Update(elapsedTime);
		}

		public override void OnRegister()
		{
			Enabled = true;
			MainMenu = new GUIMenu(new Vector2(640f, 360f), GUIBackButtonTooltipType.BackAndCancel) { Pivot = new Vector2(0.5f) };
			MainMenu.Name = "Options";
			Owner.RegisterSceneItemNow(MainMenu);
			MainMenu.ItemConfirmed += OnItemConfirmed;
			MainMenu.BackRequest += OnMainMenuBackRequest;

			int width = 700;
			int listSize = 300;
			// Items follow the order of the ZoomModes values and of the window modes that
			// ApplyVideoSettings reads (0 fullscreen, 1 window, 2 borderless window).
			MainMenu.AddGUIItem(zoomModeList = new GUIArrowList("Zoom Mode", new[] { "Default", "Slight Zoom Out", "Zoom Out", "Extreme Zoom In" }, width, listSize));
			MainMenu.AddGUIItem(backgroundVisualizationList = new GUIArrowList("Background Visualization", GUIArrowList.EnabledDisabledTextArray, width, listSize));
			MainMenu.AddGUIItem(hairsSimulationList = new GUIArrowList("Hair Simulation", GUIArrowList.EnabledDisabledTextArray, width, listSize));
			MainMenu.AddGUIItem(antiAliasingList = new GUIArrowList("Anti-Aliasing", GUIArrowList.EnabledDisabledTextArray, width, listSize));
			MainMenu.AddGUIItem(postProcessList = new GUIArrowList("Post-Processing", Enum.GetNames(typeof(DrawingManager.PostProcessingQualityType)), width, listSize));
			MainMenu.AddGUIItem(gamePadList = new GUIArrowList("Game Pad", new[] { "1", "2", "3", "4" }, width, listSize));
			MainMenu.AddGUIItem(windowModeList = new GUIArrowList("Window Mode", new[] { "Fullscreen", "Window", "Borderless Window" }, width, listSize));
			MainMenu.AddGUIItem(resolutionList = new GUIArrowList("Resolution", new[] { "1280x720", "1366x768", "1600x900", "1920x1080" }, width, listSize));
			MainMenu.AddGUIItem(vsyncList = new GUIArrowList("VSync", GUIArrowList.EnabledDisabledTextArray, width, listSize));
			MainMenu.AddGUIItem(keepAspectRatioList = new GUIArrowList("Keep Aspect Ratio", GUIArrowList.BooleanTextArray, width, listSize));
			MainMenu.AddGUIItem(musicVolumeList = new GUIArrowList("Music Volume", GUIArrowList.PercentageTextArray, width, listSize));
			MainMenu.AddGUIItem(normalizeMusicVolumeList = new GUIArrowList("Normalize Music Volume", GUIArrowList.BooleanTextArray, width, listSize));
			MainMenu.AddGUIItem(new GUIBlankSpace(new Vector2(20f)));
			MainMenu.AddGUIItem(calibrationItem = new GUISelectableText("LATENCY CALIBRATION", width), (int)GUIItem.GUIItemTag.None);
			MainMenu.AddGUIItem(new GUISelectableText("RESET TO DEFAULT", width), (int)GUIItem.GUIItemTag.Reset);
			MainMenu.AddGUIItem(new GUISelectableText("ACCEPT CHANGES", width), (int)GUIItem.GUIItemTag.Accept);
			MainMenu.UpdateBoundingSize();
			MainMenu.AutoArrangeLayout();

			VideoMenu = new GUIMenu(new Vector2(640f, 360f), GUIBackButtonTooltipType.BackAndCancel) { Pivot = new Vector2(0.5f) };
			VideoMenu.Name = "Keep these video settings?";
			VideoMenu.Layer = MainMenu.Layer;
			Owner.RegisterSceneItemNow(VideoMenu);
			VideoMenu.ItemConfirmed += OnItemConfirmed;
			VideoMenu.BackRequest += OnVideoMenuBackRequest;
			VideoMenu.AddGUIItem(new GUISelectableText("KEEP CHANGES", 400), (int)GUIItem.GUIItemTag.AccceptVideoChanges);
			VideoMenu.AddGUIItem(new GUISelectableText("REVERT", 400), (int)GUIItem.GUIItemTag.DeclineVideoChanges);
			VideoMenu.UpdateBoundingSize();
			VideoMenu.AutoArrangeLayout();

			ActiveMenu = MainMenu;
		}

		/// <summary>
		/// The lists show the current settings each time the screen opens. Calibration ends on the
		/// main menu and plays its own audio, so it is only offered from the main menu.
		/// </summary>
		public override void Activate()
		{
			ActiveMenu = MainMenu;
			VideoMenu.SetFadeStatus(MenuFadeStatus.Hidden);
			LoadValues(MGame.Instance.Settings);
			calibrationItem.IsEnabled = MGame.Instance.GameState != GameState.InGameOptions;
			MainMenu.SetFadeStatus(MenuFadeStatus.FadingIn);
			if (MGame.Instance.MouseIdleCounter.CurrentValue == 0)
			{
				MainMenu.SelectItem(0, false);
			}
			base.Activate();
		}

		public void LoadValues(MelodySettings settings)
		{
			zoomModeList.SelectItem(settings.ZoomMode);
			backgroundVisualizationList.SelectItem(settings.EnableBackgroundVisualization ? 1 : 0);
			hairsSimulationList.SelectItem(settings.EnableHairsSimulation ? 1 : 0);
			antiAliasingList.SelectItem(settings.EnableAntiAliasing ? 1 : 0);
			postProcessList.SelectItem(settings.PostProcess);
			gamePadList.SelectItem(settings.GamePadID);
			windowModeList.SelectItem(settings.WindowMode);
			// A resolution that is not in the list is added to it.
			string resolution = settings.ResolutionWidth + "x" + settings.ResolutionHeight;
			if (resolutionList.GetItemID(resolution) < 0)
			{
				resolutionList.UpdateItems(resolutionList.Items.Concat(new[] { resolution }).ToArray());
			}
			resolutionList.SelectItem(resolutionList.GetItemID(resolution));
			vsyncList.SelectItem(settings.VSync ? 1 : 0);
			keepAspectRatioList.SelectItem(settings.KeepAspectRatio ? 1 : 0);
			musicVolumeList.SelectItem((int)Math.Round(settings.MusicVolume / 10f));
			normalizeMusicVolumeList.SelectItem(settings.NormalizeMusicVolume ? 1 : 0);
		}

		public void SaveValues(MelodySettings settings)
		{
			settings.ZoomMode = zoomModeList.SelectedItemID;
			settings.EnableBackgroundVisualization = backgroundVisualizationList.SelectedItemID == 1;
			settings.EnableHairsSimulation = hairsSimulationList.SelectedItemID == 1;
			settings.EnableAntiAliasing = antiAliasingList.SelectedItemID == 1;
			settings.PostProcess = postProcessList.SelectedItemID;
			settings.GamePadID = gamePadList.SelectedItemID;
			settings.WindowMode = windowModeList.SelectedItemID;
			string[] resolution = resolutionList.Items[resolutionList.SelectedItemID].Split('x');
			settings.ResolutionWidth = int.Parse(resolution[0]);
			settings.ResolutionHeight = int.Parse(resolution[1]);
			settings.VSync = vsyncList.SelectedItemID == 1;
			settings.KeepAspectRatio = keepAspectRatioList.SelectedItemID == 1;
			settings.MusicVolume = musicVolumeList.SelectedItemID * 10;
			settings.NormalizeMusicVolume = normalizeMusicVolumeList.SelectedItemID == 1;
		}

		public void OnItemConfirmed(object sender, EventArgs eventArgs)
		{
			var item = sender as GUIItem;
			MelodySettings settings = MGame.Instance.Settings;

			switch ((GUIItem.GUIItemTag)(int)item.Tag)
			{
				case GUIItem.GUIItemTag.Reset:
					LoadValues(new MelodySettings());
					MGame.Instance.UISFXManager.PlaySound(UISFX.Reset);
					break;

				case GUIItem.GUIItemTag.Accept:
					// Values not shown here keep their current setting.
					pendingSettings = new MelodySettings();
					settings.CopyAllValuesTo(pendingSettings);
					SaveValues(pendingSettings);

					if (pendingSettings.WindowMode != settings.WindowMode || pendingSettings.ResolutionWidth != settings.ResolutionWidth ||
						pendingSettings.ResolutionHeight != settings.ResolutionHeight || pendingSettings.VSync != settings.VSync ||
						pendingSettings.KeepAspectRatio != settings.KeepAspectRatio)
					{
						// The new video mode is shown before it is kept.
						settings.CopyVideoValuesTo(previousVideoSettings);
						pendingSettings.CopyVideoValuesTo(settings);
						MGame.Instance.ApplyVideoSettings();
						VideoMenu.SetFadeStatus(MenuFadeStatus.FadingIn);
						VideoMenu.SelectItem(0, false);
						ActiveMenu = VideoMenu;
						MGame.Instance.UISFXManager.PlaySound(UISFX.SelectDelicate);
					}
					else
					{
						AcceptPendingSettings();
					}
					break;

				case GUIItem.GUIItemTag.AccceptVideoChanges:
					AcceptPendingSettings();
					break;

				case GUIItem.GUIItemTag.DeclineVideoChanges:
					RevertVideoSettings();
					break;

				default: // LATENCY CALIBRATION
					MGame.Instance.SceneDirector.ShowScene(GameScene.LatencyCalibration, false);
					MGame.Instance.UISFXManager.PlaySound(UISFX.SelectDelicate);
					break;
			}
		}

		/// <summary>
		/// Copies the edited groups into the settings, applies and saves them, and leaves. The video
		/// values were applied already when they changed.
		/// </summary>
		void AcceptPendingSettings()
		{
			MelodySettings settings = MGame.Instance.Settings;
			pendingSettings.CopyGeneralValuesTo(settings);
			pendingSettings.CopyPerformancesValuesTo(settings);
			pendingSettings.CopyControlsValuesTo(settings);
			pendingSettings.CopyGamepadValuesTo(settings);
			pendingSettings.CopyVideoValuesTo(settings);
			pendingSettings.CopyAudioValuesTo(settings);

			MGame.Instance.ApplyGeneralSettings();
			MGame.Instance.ApplyPerformancesSettings();
			MGame.Instance.ApplyControlSettings();
			MGame.Instance.ApplyAudioSettings();
			settings.Save();

			GoBack();
			MGame.Instance.UISFXManager.PlaySound(UISFX.Select);
		}

		void RevertVideoSettings()
		{
			previousVideoSettings.CopyVideoValuesTo(MGame.Instance.Settings);
			MGame.Instance.ApplyVideoSettings();
			VideoMenu.SetFadeStatus(MenuFadeStatus.FadingOut);
			MainMenu.SetFadeStatus(MenuFadeStatus.FadingIn);
			ActiveMenu = MainMenu;
			MGame.Instance.UISFXManager.PlaySound(UISFX.Back);
		}

		/// <summary>
		/// Back cancels: the settings were not touched, and the lists are reloaded on the next
		/// visit.
		/// </summary>
		public void OnMainMenuBackRequest(object sender, EventArgs eventArgs)
		{
			GoBack();
			MGame.Instance.UISFXManager.PlaySound(UISFX.Back);
		}

		public void OnVideoMenuBackRequest(object sender, EventArgs eventArgs)
		{
			RevertVideoSettings();
		}

		/// <summary>
		/// Returns to the screen the options were opened from, which MGame.OnSceneActivated
		/// recorded in the game state.
		/// </summary>
		public void GoBack()
		{
			MGame.Instance.SceneDirector.ShowScene(MGame.Instance.GameState == GameState.InGameOptions ? GameScene.TrackPause : GameScene.MainMenu, false);
		}
	}
}

/*
 * Runs the in-game pause screen as two GUIMenu objects: a main menu and a difficulty submenu, both
 * built and registered with the owning scene in OnRegister. ActiveMenu names the one menu that
 * takes input. Update switches both menus off each frame and re-enables only that one, and the
 * confirm and back handlers move ActiveMenu between them. confirmedItemID carries the main-menu
 * choice from ItemConfirmed to FadeOutComplete, which is where EXIT GAME acts. Each path back to
 * play through RESUME, RESTART, Start or Back goes through ResumeGame, which picks the Track or
 * TrackResume scene.
 */
using Microsoft.Xna.Framework;
using MelodyEngine;
using MelodyEngine.Input;
using MelodyEngine.SceneItems;
using MelodyEscape.Audio;
using MelodyEscape.Drawing.GUI;

namespace MelodyEscape.SceneComponents
{
    public class PauseMenuComponent : MBaseSceneComponent
    {
        /// <summary>
        /// Layout id of the last confirmed item, with -1 meaning none. It must be reset before any
        /// fade-out that should not act, because OnMainMenuFadeOutCompleted reads it later.
        /// </summary>
        private int confirmedItemID = -1;
        public GUIMenu MainMenu;
        public GUIMenu DifficultyMenu;
        public GUIMenu ActiveMenu;

        public override void Update(float elapsedTime)
        {
            // Both menus are switched off every frame so that at most one, ActiveMenu, is active
            // and gets HandleInput.
            MainMenu.IsActive = false;
            DifficultyMenu.IsActive = false;

            if (ActiveMenu != null)
            {
                ActiveMenu.IsActive = true;
                ActiveMenu.HandleInput();
            }

            // Start resumes play from either menu, even while the difficulty submenu is open.
            if (InputCore.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.Start))
            {
                MGame.Instance.UISFXManager.PlaySound(UISFX.SelectDelicate);
                ResumeGame(false);
            }

            base.Update(elapsedTime);
        }

        public override void OnRegister()
        {
            Enabled = true;

            MainMenu = new GUIMenu(new Vector2(640, 360), GUIBackButtonTooltipType.ResumeGame);
            MainMenu.Name = "Pause Menu";
            MainMenu.Pivot = new Vector2(0.5f);
            Owner.RegisterSceneItemNow(MainMenu);

            MainMenu.ItemConfirmed += OnMainMenuItemConfirmed;
            MainMenu.FadeOutComplete += OnMainMenuFadeOutCompleted;
            MainMenu.BackRequest += OnMainMenuBackRequest;
            int commonTextLength = 400;
            MainMenu.AddGUIItem(new GUISelectableText("RESUME GAME", commonTextLength));
            MainMenu.AddGUIItem(new GUISelectableText("RESTART", commonTextLength));
            MainMenu.AddGUIItem(new GUISelectableText("CHANGE DIFFICULTY", commonTextLength));
            // Index 2 is CHANGE DIFFICULTY; with this flag off, confirming it does not fade the
            // main menu out while the difficulty submenu opens.
            MainMenu.Items[2].FadeOutMenuOnConfirm = false;
            MainMenu.AddGUIItem(new GUISelectableText("HELP & OPTIONS", commonTextLength));
            MainMenu.AddGUIItem(new GUISelectableText("SKIP TO NEXT SONG", commonTextLength));
            // SKIP TO NEXT SONG starts disabled; Activate recomputes it each time the pause screen
            // opens.
            MainMenu.Items[4].IsEnabled = false;
            MainMenu.AddGUIItem(new GUISelectableText("BACK TO MUSIC SELECTION", commonTextLength));
            MainMenu.AddGUIItem(new GUISelectableText("EXIT GAME", commonTextLength));

            MainMenu.UpdateBoundingSize();
            MainMenu.AutoArrangeLayout();
            ActiveMenu = MainMenu;

            DifficultyMenu = new GUIMenu(new Vector2(880, 241), GUIBackButtonTooltipType.Back);
            DifficultyMenu.TargetSize = new Vector2(256, 400);
            DifficultyMenu.FadeInCounter.ResetTo(12);
            DifficultyMenu.Name = "New Difficulty";
            DifficultyMenu.Layer = MainMenu.Layer;
            Owner.RegisterSceneItemNow(DifficultyMenu);
            DifficultyMenu.ItemConfirmed += OnDifficultyMenuItemConfirmed;
            commonTextLength = 180;
            DifficultyMenu.AddGUIItem(new GUISelectableText("RELAXING", commonTextLength));

            DifficultyMenu.AddGUIItem(new GUISelectableText("MEDIUM", commonTextLength));
            DifficultyMenu.AddGUIItem(new GUISelectableText("INTENSE", commonTextLength));
            DifficultyMenu.AddGUIItem(new GUISelectableText("OVERLOAD", commonTextLength));
            // The blank spacer takes layout id 4, so CUSTOM and AUTOPLAY are ids 5 and 6;
            // OnDifficultyMenuItemConfirmed and ActivateDifficultyItems depend on these positions.
            DifficultyMenu.AddGUIItem(new GUIBlankSpace(new Vector2(20, 20)));
            DifficultyMenu.AddGUIItem(new GUISelectableText("CUSTOM", commonTextLength));
            DifficultyMenu.AddGUIItem(new GUISelectableText("AUTOPLAY", commonTextLength));

            DifficultyMenu.SelectItem(1, false);
            DifficultyMenu.UpdateBoundingSize();
            DifficultyMenu.AutoArrangeLayout();
            DifficultyMenu.BackRequest += OnDifficultyMenuBackRequest;
        }

        public override void Activate()
        {
            // Each time the pause screen opens, it starts on the main menu with the submenu
            // hidden, whatever state it was left in.
            ActiveMenu = MainMenu;

            DifficultyMenu.SetFadeStatus(MenuFadeStatus.Hidden);
            MainMenu.SetFadeStatus(MenuFadeStatus.FadingIn);
            // The first item is preselected only when MouseIdleCounter reads zero; otherwise the
            // selection is left as it was.
            if (MGame.Instance.MouseIdleCounter.CurrentValue == 0)
            {
                MainMenu.SelectItem(0, false);
            }

            // Skipping is offered only in playlist mode and only when the current song is not the
            // last one.
            MainMenu.Items[4].IsEnabled = (MGame.Instance.IsInPlaylistMode() && !MGame.Instance.IsPlayingLastSongInPlaylist());
            base.Activate();
        }

        public void ResumeGame(bool skipCounter)
        {
            // Goes straight back to the Track scene when any of four things holds: the caller asks
            // to skip, the ResumeDelay setting is off, the track is on Autoplay, or its state is
            // not Playing. Otherwise it passes through TrackResume. Example: Medium difficulty,
            // ResumeDelay on, track Playing and skipCounter false give TrackResume.
            if (skipCounter || !MGame.Instance.Settings.ResumeDelay || MGame.Instance.Track.Difficulty == Difficulty.Autoplay || MGame.Instance.Track.State != TrackState.Playing)
            {
                MGame.Instance.SceneDirector.ShowScene(GameScene.Track, false);
            }
            else
            {
                MGame.Instance.SceneDirector.ShowScene(GameScene.TrackResume, false);
            }
        }

        public void OnMainMenuItemConfirmed(object sender, System.EventArgs eventArgs)
        {
            var item = sender as GUIItem;
            // LayoutID follows the order in which items were added in OnRegister, so the cases
            // below match that order.
            confirmedItemID = item.LayoutID;
            switch (confirmedItemID)
            {
                // RESUME
                case 0:
                    ResumeGame(false);
                    break;
                // RESTART
                case 1:
                    MGame.Instance.Track.Restart();
                    // After Restart the track resumes with skipCounter true, so the TrackResume
                    // scene is bypassed.
                    ResumeGame(true);
                    break;
                // NEW DIFFICULTY
                case 2:
                    // The difficulty items are enabled or disabled before the submenu fades in, so
                    // the current difficulty is already unavailable when it appears.
                    ActivateDifficultyItems();
                    DifficultyMenu.SetFadeStatus(MenuFadeStatus.FadingIn);
                    ActiveMenu = DifficultyMenu;
                    break;
                // OPTIONS
                case 3:
                    MGame.Instance.SceneDirector.ShowScene(GameScene.Options, false);
                    break;
                // NEXT SONG
                case 4:
                    if (MGame.Instance.IsPlayingLastSongInPlaylist())
                    {
                        MGame.Instance.SceneDirector.ShowScene(GameScene.MusicSelection, false);
                    }
                    else
                    {
                        MGame.Instance.PlayNextInPlaylist();
                    }
                    break;
                // MUSIC SELECTION
                case 5:
                    MGame.Instance.SceneDirector.ShowScene(GameScene.MusicSelection, false);
                    break;
            }

            // RESTART plays UISFX.Select; every other main-menu choice, EXIT GAME included, plays
            // SelectDelicate.
            if (confirmedItemID == 1)
            {
                MGame.Instance.UISFXManager.PlaySound(UISFX.Select);
            }
            else
            {
                MGame.Instance.UISFXManager.PlaySound(UISFX.SelectDelicate);
            }
        }

        private void ActivateDifficultyItems()
        {
            // Items 0–3 map to Difficulty values by index, so (int)Difficulty must match these
            // positions. The item for the current difficulty is disabled so it cannot be picked
            // again.
            for (int i = 0; i < 4; ++i)
            {
                DifficultyMenu.Items[i].IsEnabled = !(i == (int)MGame.Instance.Track.Difficulty);
            }

            DifficultyMenu.Items[5].IsEnabled = !(MGame.Instance.Track.Difficulty == Difficulty.Custom);
            DifficultyMenu.Items[6].IsEnabled = !(MGame.Instance.Track.Difficulty == Difficulty.Autoplay);

            if (MGame.Instance.MouseIdleCounter.CurrentValue == 0)
            {
                // Picks the first enabled difficulty: Relaxing disables item 0, so item 1 (MEDIUM)
                // is chosen; for any other difficulty item 0 is enabled and chosen.
                int defaultIndex = (MGame.Instance.Track.Difficulty == Difficulty.Relaxing ? 1 : 0);
                DifficultyMenu.SelectItem(defaultIndex, false);
            }
        }

        public void OnMainMenuFadeOutCompleted(object sender, System.EventArgs eventArgs)
        {
            // Only EXIT GAME waits for the fade-out to finish; the other choices act at once in
            // OnMainMenuItemConfirmed.
            switch (confirmedItemID)
            {
                // EXIT GAME
                case 6:
                    MGame.Instance.ExitGameAtNextUpdate = true;
                    break;
            }
        }

        public void OnMainMenuBackRequest(object sender, System.EventArgs eventArgs)
        {
            ResumeGame(false);
            MGame.Instance.UISFXManager.PlaySound(UISFX.Back);
        }

        public void OnDifficultyMenuBackRequest(object sender, System.EventArgs eventArgs)
        {
            // Clears the id 2 recorded when CHANGE DIFFICULTY was confirmed, so no stale choice
            // remains once the player is back on the main menu.
            confirmedItemID = -1;
            DifficultyMenu.SetFadeStatus(MenuFadeStatus.FadingOut);
            ActiveMenu = MainMenu;
            MGame.Instance.UISFXManager.PlaySound(UISFX.Back);
        }

        public void OnDifficultyMenuItemConfirmed(object sender, System.EventArgs eventArgs)
        {
            var item = sender as GUIItem;
            confirmedItemID = item.LayoutID;

            System.Console.WriteLine("Difficulty Selected item: " + confirmedItemID);

            // Maps the layout id to a difficulty: ids 0–3 are cast directly, 5 becomes Custom, and
            // anything else, in practice 6, stays Autoplay. Example: confirming INTENSE gives id 2
            // and (Difficulty)2.
            Difficulty finalDifficulty = Difficulty.Autoplay;
            if (confirmedItemID <= 3)
            {
                finalDifficulty = (Difficulty)confirmedItemID;
            }
            else if (confirmedItemID == 5)
            {
                finalDifficulty = Difficulty.Custom;
            }

            // Reset before the main menu fades out below, so OnMainMenuFadeOutCompleted sees -1
            // and does not take AUTOPLAY's id 6 for EXIT GAME.
            confirmedItemID = -1;

            MGame.Instance.CurrentDifficulty = finalDifficulty;
            // The chosen difficulty is stored as LastDifficulty and the settings are saved at
            // once.
            MGame.Instance.Settings.LastDifficulty = (int)MGame.Instance.CurrentDifficulty;
            MGame.Instance.Settings.Save();

            // The track is reloaded through TrackLoading rather than resumed, and the main menu
            // fades out with the scene change.
            MGame.Instance.SceneDirector.ShowScene(GameScene.TrackLoading, false);
            MainMenu.SetFadeStatus(MenuFadeStatus.FadingOut);
            MGame.Instance.UISFXManager.PlaySound(UISFX.Select);
        }
    }
}

/*
 * Runs the main menu scene with two GUIMenu lists: the main list, and a difficulty list that fades
 * in beside it when PLAY is confirmed. Update activates only ActiveMenu and feeds it input, so the
 * event handlers move focus by reassigning ActiveMenu. The confirm handlers switch on the
 * confirmed item's LayoutID to change scenes, store the chosen difficulty in settings, or exit
 * once the main menu finishes fading. Activate restores the last saved difficulty and tints the
 * logo, the version text and the large character's hair.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MelodyEngine.SceneItems;
using MelodyEngine.Input;
using MelodyEngine;
using MelodyEscape.Gameplay;
using MelodyEscape.Drawing.GUI;
using MelodyEscape.Audio;

namespace MelodyEscape.SceneComponents
{
    public class MainMenuComponent : MBaseSceneComponent
    {
        public GUIMenu MainMenu;
        public GUIMenu DifficultyMenu;
        public GUIMenu ActiveMenu;
        public CompositeEntity LogoEntity;
        public Sprite LogoSprite;
        public CompositeEntity BigMelodyEntity;

        public TextItem VersionTextItem;

        /// <summary>
        /// Carries the main menu choice from the confirm event to the fade-out event; -1 clears it.
        /// </summary>
        int confirmedItemID;
        /// <summary>
        /// Keys into BigMelodyEntity's SceneItemBank; each must name a Sprite there, since the
        /// result is tinted without a null check.
        /// </summary>
        string[] hairSpritesNames = new string[] { "hair_main", "hair_lock_front_A", "hair_lock_front_B", "hair_lock_front_C", "hair_lock_front_D", "hair_lock_front_E", "hair_lock_back_A", "hair_lock_back_B", "hair_lock_back_C", "hair_lock_back_D", "hair_lock_back_E" };

        /// <summary>
        /// Both menus are switched off every frame and then only the active one is switched back
        /// on, so only one menu takes input.
        /// </summary>
        public override void Update(float elapsedTime)
        {
            this.MainMenu.IsActive = false;
            this.DifficultyMenu.IsActive = false;
            if (ActiveMenu != null)
            {
                ActiveMenu.IsActive = true;
                ActiveMenu.HandleInput();
            }
            base.Update(elapsedTime);
        }

        public override void OnRegister()
        {
            this.Enabled = true;
            MainMenu = new GUIMenu(new Vector2(100, 395), GUIBackButtonTooltipType.None);
            MainMenu.Name = "Main Menu";
            Owner.RegisterSceneItemNow(MainMenu);

            MainMenu.ItemConfirmed += new EventHandler(OnMainMenuItemConfirmed);
            MainMenu.FadeOutComplete += new EventHandler(OnMainMenuFadeOutCompleted);
            MainMenu.BackRequest += new EventHandler(OnMainMenuBackRequest);

            int slSize = 400;


            // The handlers read PLAY as 0 through EXIT GAME as 4, so this order must stay in step
            // with their switch cases.
            MainMenu.AddGUIItem(new GUISelectableText("PLAY", slSize), 0);
            // Confirming PLAY leaves the main menu visible beside the difficulty list.
            MainMenu.Items[0].FadeOutMenuOnConfirm = false;
            MainMenu.AddGUIItem(new GUISelectableText("CUSTOMIZE APPEARANCE", slSize), 0);

            MainMenu.AddGUIItem(new GUISelectableText("HELP & OPTIONS", slSize), 0);
            MainMenu.AddGUIItem(new GUISelectableText("CREDITS", slSize), 0);
            MainMenu.AddGUIItem(new GUISelectableText("EXIT GAME", slSize), 0);

            MainMenu.UpdateBoundingSize();
            MainMenu.AutoArrangeLayout();
            ActiveMenu = MainMenu;


            // Placed 420 pixels right of the main menu.
            DifficultyMenu = new GUIMenu(new Vector2(100 + 420, 395), GUIBackButtonTooltipType.Back);
            DifficultyMenu.TargetSize = new Vector2(100, 400);
            DifficultyMenu.FadeInCounter.ResetTo(12);
            DifficultyMenu.Name = "Difficulty";
            DifficultyMenu.Layer = MainMenu.Layer;
            Owner.RegisterSceneItemNow(DifficultyMenu);
            DifficultyMenu.ItemConfirmed += new EventHandler(OnDifficultyMenuItemConfirmed);

            slSize = 180;

            DifficultyMenu.AddGUIItem(new GUISelectableText("RELAXING", slSize, "Relaxing gameplay, only one \"color\" button per intensity section"), 0);
            DifficultyMenu.AddGUIItem(new GUISelectableText("MEDIUM", slSize, "Only requires the 4 \"color\" buttons to play"), 0);
            DifficultyMenu.AddGUIItem(new GUISelectableText("INTENSE", slSize, "The complete gameplay experience!\nRequires \"color\" buttons for orbs but \"DIRECTION\" buttons for solid obstacles"), 0);
            DifficultyMenu.AddGUIItem(new GUISelectableText("OVERLOAD", slSize, "If you're looking for a hardcore experience.\nPress the corresponding \"direction\" and \"color\" buttons simultaneously for solid obstacles"), 0);
            // The spacer takes a layout slot, so the handlers and Activate treat CUSTOM as 5 and
            // AUTOPLAY as 6.
            DifficultyMenu.AddGUIItem(new GUIBlankSpace(new Vector2(20, 20)), 0);
            DifficultyMenu.AddGUIItem(new GUISelectableText("CUSTOM", slSize, "Create your own difficulty with a set of gameplay rules"), 0);
            DifficultyMenu.AddGUIItem(new GUISelectableText("AUTOPLAY", slSize, "Computer controlled Melody (visualization)"), 0);

            // MEDIUM is the default until Activate applies the saved difficulty.
            DifficultyMenu.SelectItem(1, false);
            DifficultyMenu.UpdateBoundingSize();
            DifficultyMenu.AutoArrangeLayout();

            DifficultyMenu.BackRequest += new EventHandler(OnDifficultyMenuBackRequest);

            // The scene must already contain items named "logo", "BigMelody", "BackgroundSquare"
            // and "Version".
            this.LogoEntity = Owner.GetSceneItem<CompositeEntity>("logo");
            this.LogoSprite = (Sprite)LogoEntity.SceneItemBank["root"];
            this.BigMelodyEntity = Owner.GetSceneItem<CompositeEntity>("BigMelody");
            Owner.GetSceneItem<Sprite>("BackgroundSquare").Visible = false;

            this.VersionTextItem = Owner.GetSceneItem<TextItem>("Version");
            this.VersionTextItem.Text = "v" + MGame.Instance.Version;
        }

        public void SetBigMelodyHairColor(Color color)
        {
            for (int i = 0; i < hairSpritesNames.Length; i++)
            {
                Sprite bmSprite = BigMelodyEntity.SceneItemBank[hairSpritesNames[i]] as Sprite;
                bmSprite.Tint = color;
            }
        }

        /// <summary>
        /// A stored value of 0 to 3 selects the same slot. A stored 4 selects slot 5 (CUSTOM),
        /// skipping the spacer. Any other value selects slot 6 (AUTOPLAY).
        /// </summary>
        public override void Activate()
        {
            ActiveMenu = MainMenu;
            DifficultyMenu.SetFadeStatus(MenuFadeStatus.Hidden);
            int lastDiff = MGame.Instance.Settings.LastDifficulty;
            if (lastDiff <= 3)
                DifficultyMenu.SelectItem(lastDiff, false);
            else if (lastDiff == 4)
                DifficultyMenu.SelectItem(5, false);
            else
                DifficultyMenu.SelectItem(6, false);

            SetBigMelodyHairColor(Track.ObstacleColors[2]);

            VersionTextItem.Tint = MGame.Instance.InterfaceTextColor;
            this.LogoSprite.Tint = MGame.Instance.InterfaceTextColor;
            MainMenu.SetFadeStatus(MenuFadeStatus.FadingIn);
            base.Activate();
        }

        /// <summary>
        /// Item 4 (EXIT GAME) has no case here; it is handled once the fade-out completes. The
        /// sound plays for every confirmation.
        /// </summary>
        public void OnMainMenuItemConfirmed(object sender, EventArgs eventArgs)
        {
            GUIItem item = (sender as GUIItem);
            this.confirmedItemID = item.LayoutID;
            switch (confirmedItemID)
            {
                case 0: //Play
                    this.DifficultyMenu.SetFadeStatus(MenuFadeStatus.FadingIn);
                    ActiveMenu = DifficultyMenu;

                    break;
                case 1: //Skins & Themes
                    GameScene skinSelectionSTartScene = GameScene.SkinSelection;
                    bool refreshWorkshop = false;

                    // The refresh flag is consumed here, so the mod loading scene is shown only
                    // once, ahead of skin selection.
                    refreshWorkshop = MGame.Instance.RefreshWorkshop;
                    MGame.Instance.RefreshWorkshop = false;

                    if (refreshWorkshop)
                    {
                        skinSelectionSTartScene = GameScene.ModLoading;
                    }

                    MGame.Instance.SceneDirector.ShowScene(skinSelectionSTartScene, false);
                    break;
                case 2: //Options
                    MGame.Instance.SceneDirector.ShowScene(GameScene.Options, false);
                    break;
                case 3: //Credits
                    MGame.Instance.SceneDirector.ShowScene(GameScene.Credits, false);
                    break;
            }
            MGame.Instance.UISFXManager.PlaySound(UISFX.SelectDelicate);
        }

        /// <summary>
        /// Only EXIT GAME acts here. Backing out of the difficulty list sets the ID to -1, so a
        /// fade-out after that does nothing.
        /// </summary>
        public void OnMainMenuFadeOutCompleted(object sender, EventArgs eventArgs)
        {
            switch (confirmedItemID)
            {
                case 4: //Exit Game
                    MGame.Instance.ExitGameAtNextUpdate = true;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Back on the main menu has no action.
        /// </summary>
        public void OnMainMenuBackRequest(object sender, EventArgs eventArgs)
        {

        }

        /// <summary>
        /// Hides the difficulty list and returns focus to the main menu.
        /// </summary>
        public void OnDifficultyMenuBackRequest(object sender, EventArgs eventArgs)
        {
            confirmedItemID = -1;
            this.DifficultyMenu.SetFadeStatus(MenuFadeStatus.FadingOut);
            ActiveMenu = MainMenu;
            MGame.Instance.UISFXManager.PlaySound(UISFX.Back);
        }

        /// <summary>
        /// Slots 0 to 3 are cast directly to Difficulty, slot 5 becomes Custom, and any other slot
        /// stays Autoplay. Activate maps a stored 4 back to slot 5 and larger values to slot 6, so
        /// the saved round trip depends on the enum values of Custom and Autoplay.
        /// </summary>
        public void OnDifficultyMenuItemConfirmed(object sender, EventArgs eventArgs)
        {
            GUIItem item = (sender as GUIItem);
            this.confirmedItemID = item.LayoutID;

            Difficulty difficulty = Difficulty.Autoplay;

            if (confirmedItemID <= 3)
            {
                difficulty = (Difficulty)confirmedItemID;
            }
            else if (confirmedItemID == 5)
            {
                difficulty = Difficulty.Custom;
            }

            MGame.Instance.CurrentDifficulty = difficulty;
            MGame.Instance.Settings.LastDifficulty = (int)MGame.Instance.CurrentDifficulty;
            MGame.Instance.Settings.Save();
            confirmedItemID = -1;

            if (difficulty == Difficulty.Custom)
            {
                MGame.Instance.SceneDirector.ShowScene(GameScene.CustomDifficulty, false);
            }
            else
            {
                MGame.Instance.SceneDirector.ShowScene(GameScene.MusicSelection, false);
            }
            // The main menu fades out after either scene change.
            MainMenu.SetFadeStatus(MenuFadeStatus.FadingOut);
            MGame.Instance.UISFXManager.PlaySound(UISFX.Select);
        }
    }
}

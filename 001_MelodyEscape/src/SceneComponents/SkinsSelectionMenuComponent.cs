/*
 * A menu scene lets the player pick a skin, a hair style and a color scheme from three arrow
 * lists, shows each change on a character preview, and saves the choices when they are accepted.
 * OnRegister builds the menu and the floating upload label once. Activate refills the lists from
 * the mods managers and selects the stored settings. Update keeps the label pinned to the menu's
 * top-right corner and handles clicks on it. Other methods find items by their position in
 * MainMenu.Items (0 skin, 1 hair, 2 color, 3 info text) and tell confirmations apart by tag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using MelodyEngine;
using MelodyEngine.Input;
using MelodyEngine.SceneItems;
using MelodyEscape.Audio;
using MelodyEscape.Drawing.GUI;

namespace MelodyEscape.SceneComponents
{
    #region class SkinsSelectionMenuComponent

    public class SkinsSelectionMenuComponent : MBaseSceneComponent
    {
        #region Fields

        public const string RANDOM_ITEM_NAME = "{Random per track}";
        /// <summary>
        /// Width values passed unchanged to every arrow list constructor.
        /// </summary>
        int maxSize = 500;
        int arrowSize = 300;

        public GUIMenu MainMenu;
        public GUIMelodyPreview MelodyPreview;
        int confirmedItemID;
        TextItem WorkshopUploadTextItem;
        /// <summary>
        /// Recomputed from scratch every frame in Update and cleared in Activate.
        /// </summary>
        bool isWorkshopUploadItemIsHighlighted;
        const int GO_TO_WORKSHOP_TAG = 44;

        #endregion

        #region Public methods

        public override void Update(float elapsedTime)
        {
            MainMenu.IsActive = true;
            Point mousePos = MGame.Instance.CurrentRelativeMousePos;
            isWorkshopUploadItemIsHighlighted = false;
            // The label highlights only when the game window is active, the menu is fully faded in
            // and the mouse is inside the label's rectangle.
            if (MGame.Instance.IsActive && MainMenu.FadeStatus == MenuFadeStatus.Visible &&
                IceMath.IsPointInsideRectangle(mousePos, WorkshopUploadTextItem.BoundingRect))
            {
                isWorkshopUploadItemIsHighlighted = true;
            }
            // A click on the label replaces menu input for that frame, so the same click is never
            // also handled by the menu.
            if (isWorkshopUploadItemIsHighlighted && InputCore.IsLeftMouseClicked())
            {
                MGame.Instance.SceneDirector.ShowScene(GameScene.ModUpload, false);
            }
            else
            {
                MainMenu.HandleInput();
            }
            // The menu pivot is 0.5, so Position is its center. Adding half the width and
            // subtracting half the height gives the top-right corner: center (640,360) with size
            // (600,400) gives (940,160), then 4 pixels up gives (940,156).
            Vector2 pos = MainMenu.Position;
            pos.X += MainMenu.BoundingRectSize.X * MainMenu.Pivot.X;
            pos.Y -= MainMenu.BoundingRectSize.Y * MainMenu.Pivot.Y;
            WorkshopUploadTextItem.Position = pos + new Vector2(0, -4);
            // Follows the menu fade. At menu opacity 255 this gives 216 when highlighted (216.75
            // truncated) and 127 otherwise (127.5 truncated).
            WorkshopUploadTextItem.Opacity = (byte)(MainMenu.Opacity * (isWorkshopUploadItemIsHighlighted ? 0.85f : 0.5f));
            WorkshopUploadTextItem.Scale = new Vector2(0.5f, 0.5f);
            WorkshopUploadTextItem.Visible = MainMenu.Visible;
            //---
            base.Update(elapsedTime);
        }
        /// <summary>
        /// Names are listed in manager order, so a list index equals the skin ID later passed to
        /// ApplySkin and used to index Skins. The same holds for the hair style and palette lists.
        /// </summary>
        private string[] GetSkins()
        {
            List<string> skinNames = new List<string>();
            foreach (var skin in MGame.Instance.ModsManager.SkinsManager.Skins)
            {
                skinNames.Add(skin.Name);
            }
            return skinNames.ToArray();
        }

        /// <summary>
        /// Hooks the change event so each arrow step re-skins the preview at once, before anything
        /// is accepted.
        /// </summary>
        private GUIArrowList GetSkinArrowList(int maxSize, int arrowSize)
        {
            GUIArrowList arrowList = new GUIArrowList("Skin", GetSkins(), maxSize, arrowSize, "");
            arrowList.OnSelectedItemChanged += OnSkinSelectedItemChanged;
            return arrowList;
        }

        private string[] GetHairStyles()
        {
            List<string> hairStyleNames = new List<string>();
            foreach (var hairStyle in MGame.Instance.ModsManager.HairStylesManager.HairStyles)
            {
                hairStyleNames.Add(hairStyle.Name);
            }
            return hairStyleNames.ToArray();
        }

        private GUIArrowList GetHairStylesArrowList(int maxSize, int arrowSize)
        {
            GUIArrowList arrowList = new GUIArrowList("Hair Style", GetHairStyles(), maxSize, arrowSize, "");
            arrowList.OnSelectedItemChanged += OnHairStyleSelectedItemChanged;
            return arrowList;
        }

        private string[] GetColorThemes()
        {
            List<string> themeNames = new List<string>();
            foreach (var theme in MGame.Instance.ModsManager.ColorPalettesManager.ColorPalettes)
            {
                themeNames.Add(theme.Name);
            }
            return themeNames.ToArray();
        }

        private GUIArrowList GetColorThemesArrowList(int maxSize, int arrowSize)
        {
            GUIArrowList arrowList = new GUIArrowList("Color Scheme", GetColorThemes(), maxSize, arrowSize, "");
            arrowList.OnSelectedItemChanged += OnColorPaletteSelectedItemChanged;
            return arrowList;
        }

        /// <summary>
        /// The order of the AddGUIItem calls fixes the Items indices used elsewhere. Moving the
        /// first four items breaks the casts in Activate, ApplyAppearanceSettings and the handlers.
        /// Tag 0 marks items with no confirm action, 2 accepts and 1 resets.
        /// </summary>
        public override void OnRegister()
        {
            Enabled = true;
            //---
            MainMenu = new GUIMenu(new Vector2(640, 360), GUIBackButtonTooltipType.BackAndCancel);
            MainMenu.Pivot = new Vector2(0.5f);
            MainMenu.Name = "Customize Appearance";
            Owner.RegisterSceneItemNow(MainMenu);
            MainMenu.ItemConfirmed += OnMainMenuItemConfirmed;
            MainMenu.BackRequest += OnMainMenuBackRequest;

            MainMenu.AddGUIItem(GetSkinArrowList(maxSize, arrowSize), 0);
            MainMenu.AddGUIItem(GetHairStylesArrowList(maxSize, arrowSize), 0);
            MainMenu.AddGUIItem(GetColorThemesArrowList(maxSize, arrowSize), 0);
            var infoText = new GUIInfoText("");
            infoText.PositionOffset = new Vector2(0, -2);
            MainMenu.AddGUIItem(infoText, 0);
            MainMenu.AddGUIItem(new GUISelectableText("ACCEPT CHANGES", 400, ""), 2);
            MainMenu.AddGUIItem(new GUISelectableText("RESET TO DEFAULT", 400, ""), 1);
            MainMenu.AddGUIItem(new GUIBlankSpace(new Vector2(4)), 0);
            MainMenu.AddGUIItem(new GUISelectableText("VISIT THE STEAM WORKSHOP", 400, ""), GO_TO_WORKSHOP_TAG);
            // Count - 1 points at the workshop item only because this line directly follows its
            // AddGUIItem call.
            MainMenu.Items[MainMenu.Items.Count - 1].FadeOutMenuOnConfirm = false;
            //---
            MelodyPreview = new GUIMelodyPreview();
            MainMenu.AddGUIItem(MelodyPreview, 0);
            // Runs after every item is added, so size and layout cover the whole menu including
            // the preview.
            MainMenu.UpdateBoundingSize();
            MainMenu.AutoArrangeLayout();
            //---
            WorkshopUploadTextItem = Owner.CreateCopy<TextItem>("GUIMenuTitle");
            WorkshopUploadTextItem.Position = new Vector2(930, 38);
            WorkshopUploadTextItem.Pivot = new Vector2(1, 1);
            WorkshopUploadTextItem.IsPivotRelative = true;
            WorkshopUploadTextItem.Text = "[" + "Workshop Upload" + "]";
            Owner.RegisterSceneItemNow(WorkshopUploadTextItem);
        }

        /// <summary>
        /// The lists are refilled on each activation, so selection IDs from the stored settings are
        /// checked against the current entries before ApplyAppearanceSettings selects them.
        /// </summary>
        public override void Activate()
        {
            isWorkshopUploadItemIsHighlighted = false;
            //---
            MainMenu.SetFadeStatus(MenuFadeStatus.FadingIn);
            ((GUIArrowList)MainMenu.Items[0]).UpdateItems(GetSkins());
            ((GUIArrowList)MainMenu.Items[1]).UpdateItems(GetHairStyles());
            ((GUIArrowList)MainMenu.Items[2]).UpdateItems(GetColorThemes());
            ApplyAppearanceSettings(MGame.Instance.Settings);
            MelodyPreview.Activate();
            //---
            base.Activate();
        }

        /// <summary>
        /// Used both for the saved settings and for fresh defaults on reset. The preview shows skin
        /// and hair directly, and the color only through the list selection.
        /// </summary>
        private void ApplyAppearanceSettings(MelodySettings settings)
        {
            int skinID = MGame.Instance.ModsManager.SkinsManager.GetSkinID(settings.Skin);
            int hairStyleID = MGame.Instance.ModsManager.HairStylesManager.GetHairStyleID(settings.HairStyle);
            int colorPaletteID = MGame.Instance.ModsManager.ColorPalettesManager.GetColorPaletteID(settings.ColorPalette);
            // A negative ID means the stored name was not found. Each such lookup falls back to
            // the first entry, index 0.
            if (skinID < 0) { skinID = 0; }
            if (hairStyleID < 0) { hairStyleID = 0; }
            if (colorPaletteID < 0) { colorPaletteID = 0; }
            MelodyPreview.Melody.ApplySkin(skinID);
            MelodyPreview.Melody.ApplyHairStyle(hairStyleID);
            ((GUIArrowList)MainMenu.Items[0]).SelectItem(skinID);
            ((GUIArrowList)MainMenu.Items[1]).SelectItem(hairStyleID);
            ((GUIArrowList)MainMenu.Items[2]).SelectItem(colorPaletteID);
            SetColorPaletteDescription(colorPaletteID);
        }

        private void SetColorPaletteDescription(int colorPaletteID)
        {
            int maxCharsPerLine = 70;
            // Indexes the palette list directly, so colorPaletteID must already be a valid index.
            var selectedPalette = MGame.Instance.ModsManager.ColorPalettesManager.ColorPalettes[colorPaletteID];
            string description = selectedPalette.Description;
            // Descriptions are cut without an ellipsis: a 100-character text keeps only its first
            // 70 characters.
            if (description.Length > maxCharsPerLine)
            {
                description = description.Substring(0, maxCharsPerLine);
            }
            ((GUIInfoText)MainMenu.Items[3]).SetValue(description);
        }

        /// <summary>
        /// The palette is applied game-wide while browsing, and the background, particles, label
        /// and menu are recolored to match. OnMainMenuBackRequest reapplies the saved palette when
        /// the player leaves without accepting.
        /// </summary>
        public void OnColorPaletteSelectedItemChanged(object sender, EventArgs eventArgs)
        {
            GUIArrowList arrowList = (GUIArrowList)sender;
            MGame.Instance.ApplyCustomColorPalette(arrowList.SelectedItemID);
            SetColorPaletteDescription(arrowList.SelectedItemID);
            MelodyPreview.UpdateCharacterColor(ObstacleType.LightOrbLeft);
            MGame.Instance.SceneDirector.InterfaceBackgroundSprite.Tint = MGame.Instance.InterfaceBackgroundColor;
            WorkshopUploadTextItem.Tint = MGame.Instance.InterfaceTextColor;
            Utils.SetParticleEffectColor(MGame.Instance.SceneDirector.InterfaceBackgroundParticles, MGame.Instance.InterfaceTextColor);
            MainMenu.SetColors();
        }
        #endregion

        #region Events

        public void OnMainMenuItemConfirmed(object sender, EventArgs eventArgs)
        {
            GUIItem item = sender as GUIItem;
            // Set here but not read in this class.
            confirmedItemID = item.LayoutID;
            // Item tags must be boxed ints, or this cast throws.
            int itemTag = (int)item.Tag;
            if (itemTag == 2)
            {
                // The chosen IDs become the preview's current ones. Each entry's ToString result
                // is then stored in the settings and saved before returning to the main menu.
                MelodyPreview.Melody.CurrentSkinID = ((GUIArrowList)MainMenu.Items[0]).SelectedItemID;
                MelodyPreview.Melody.CurrentHairStyleID = ((GUIArrowList)MainMenu.Items[1]).SelectedItemID;
                int colorPaletteID = ((GUIArrowList)MainMenu.Items[2]).SelectedItemID;
                MGame.Instance.Settings.Skin = MGame.Instance.ModsManager.SkinsManager.Skins[
                    MelodyPreview.Melody.CurrentSkinID].ToString();
                MGame.Instance.Settings.HairStyle = MGame.Instance.ModsManager.HairStylesManager.HairStyles[
                    MelodyPreview.Melody.CurrentHairStyleID].ToString();
                MGame.Instance.Settings.ColorPalette = MGame.Instance.ModsManager.ColorPalettesManager.ColorPalettes[
                    colorPaletteID].ToString();
                MGame.Instance.Settings.Save();
                MGame.Instance.SceneDirector.ShowScene(GameScene.MainMenu, true);
                MGame.Instance.UISFXManager.PlaySound(UISFX.Select);
            }
            else if (itemTag == 1)
            {
                // A fresh settings object carries the default values. They change only the lists
                // and the preview, and are persisted only if the player then accepts.
                MelodySettings settings = new MelodySettings();
                ApplyAppearanceSettings(settings);
                MGame.Instance.UISFXManager.PlaySound(UISFX.Reset);
            }
            else if (itemTag == GO_TO_WORKSHOP_TAG)
            {
                // Opens the workshop page for the game's app ID, returns to the main menu and
                // flags the workshop content for refresh.
                Utils.OpenSteamPage("steam://url/SteamWorkshopPage/" + MGame.Instance.AppID_t.m_AppId);
                MGame.Instance.UISFXManager.PlaySound(UISFX.SelectDelicate);
                MGame.Instance.SceneDirector.ShowScene(GameScene.MainMenu, true);
                MGame.Instance.RefreshWorkshop = true;
            }
        }

        public void OnMainMenuBackRequest(object sender, EventArgs eventArgs)
        {
            // Discards the previewed palette by reapplying the saved one. Skin and hair choices
            // are simply not written to the settings.
            MGame.Instance.ApplyColorPalette();
            MGame.Instance.SceneDirector.ShowScene(GameScene.MainMenu, true);
            MGame.Instance.UISFXManager.PlaySound(UISFX.Back);
        }

        public void OnSkinSelectedItemChanged(object sender, EventArgs eventArgs)
        {
            GUIArrowList arrowList = (GUIArrowList)sender;
            MelodyPreview.Melody.ApplySkin(arrowList.SelectedItemID);
        }

        public void OnHairStyleSelectedItemChanged(object sender, EventArgs eventArgs)
        {
            GUIArrowList arrowList = (GUIArrowList)sender;
            // The first hair change made while the menu is fully visible turns on hair simulation
            // and saves it. A selection made while the menu is still fading in, as in Activate,
            // does not turn it on.
            if (MGame.Instance.Settings.EnableHairsSimulation == false
                && MainMenu.FadeStatus == MenuFadeStatus.Visible)
            {
                MGame.Instance.Settings.EnableHairsSimulation = true; 
                MGame.Instance.Settings.Save();
                MGame.Instance.Melody.SelectHairSprites(true);
            }
            MelodyPreview.Melody.ApplyHairStyle(arrowList.SelectedItemID);
        }

        #endregion
    }

    #endregion

}

/*
 * Shows a centred warning menu naming the integrated GPU the game started on and the dedicated GPU
 * also present, then returns to the main menu. OnRegister builds the menu once through BuildMenu,
 * Activate resets its fade and selection each time the scene is shown, and Update feeds it input
 * every frame. Confirming either selectable entry or going back leads to the main menu; only a
 * confirmed entry whose tag differs from MBP.Center also saves the setting to skip this warning.
 */
using System;
using Microsoft.Xna.Framework;
using MelodyEngine;

using MelodyEscape.Drawing;
using MelodyEscape.Drawing.GUI;

using MelodyEscape.Audio;

using MBP = MelodyEngine.MDrawingPartition;

namespace MelodyEscape.SceneComponents
{
    public class DualGPUMenuComponent : MBaseSceneComponent
    {
        /// <summary>
        /// Built once in OnRegister; Update and Activate dereference it, so both rely on
        /// registration having happened first.
        /// </summary>
        public GUIMenu AAMenu;
        public GUIMenu CurrentMenu;

        public override void Update(float elapsedTime)
        {
            // Set before HandleInput on each frame so the menu is marked active whenever input is
            // read.
            AAMenu.IsActive = true;

            AAMenu.HandleInput();

            base.Update(elapsedTime);
        }



        public GUIMenu BuildMenu()
        {
            this.Enabled = true;

            GUIMenu menu = new GUIMenu(new Vector2(640,360), GUIBackButtonTooltipType.BackToMainMenu);
            menu.DisableInputWhileFadingIn = true;

            menu.Pivot = new Vector2(0.5f);


            menu.Name = "Dual GPU System Warning";
            menu.Size = new Vector2(1000, 400);
            this.Owner.RegisterSceneItemNow(menu);

            menu.ItemConfirmed += OnMainMenuItemConfirmed;
            menu.BackRequest += OnMainMenuBackRequest;

            int fontsize = 1000;

			// Both adapter names are upper-cased with the invariant culture, so the result does
			// not depend on the user's locale; a null name would throw here.
			var siGPU = Program.GPUAdapter.ToUpperInvariant ();
			var reGPU = Program.OptionalGPUAdapter.ToUpperInvariant ();

            menu.AddGUIItem(new GUIInfoText("Your computer's video drivers have launched the game with this integrated GPU:", 0.85f, 0.75f), MBP.Left);
			menu.AddGUIItem(new GUIInfoText("    - Integrated GPU: [ " + siGPU + " ]", 0.85f, 0.75f), MBP.Left);
			menu.AddGUIItem(new GUIBlankSpace(new Vector2(20, 6)), MBP.Left);
			menu.AddGUIItem(new GUIInfoText("However your system is also equipped with a dedicated \"gaming\" GPU:", 0.85f, 0.75f), MBP.Left);
			menu.AddGUIItem(new GUIInfoText("    - Dedicated GPU: [ " + reGPU + " ]", 0.85f, 0.75f), MBP.Left);
            menu.AddGUIItem(new GUIInfoText("We strongly recommend you to configure your video drivers (via the Control Panel) to\nuse this dedicated GPU instead with Melody's Escape, as it should be more powerful and\nallow you to select the highest graphics settings and to experience smoother gameplay.", 0.85f, 0.75f), MBP.Left);
			menu.AddGUIItem(new GUIBlankSpace(new Vector2(20, 26)), MBP.Left);
            menu.AddGUIItem(new GUIInfoText("        [ Early Access Feedback Request ]\nIn order to help with the development of the game, could please e-mail a screenshot of\nthis screen to support@studio.example, or post it on the forum? Thank you in advance!", 0.85f, 0.75f), MBP.Left);
            menu.AddGUIItem(new GUIBlankSpace(new Vector2(20, 26)), MBP.Left);
			// The CONTINUE entry goes into the Center partition and the IGNORE entry into Left,
			// and OnMainMenuItemConfirmed compares against MBP.Center to tell them apart.
			menu.AddGUIItem(new GUISelectableText("CONTINUE TO MAIN MENU", fontsize, ""), MBP.Center);
			menu.AddGUIItem(new GUIBlankSpace(new Vector2(20, 1)), MBP.Left);
            menu.AddGUIItem(new GUISelectableText("IGNORE THIS WARNING (will not ask again)", fontsize, ""), MBP.Left);

            // The bounding size is recomputed from all items added above before AutoArrangeLayout
            // positions them.
            menu.UpdateBoundingSize();
            menu.AutoArrangeLayout();

            return menu;
        }


        public override void OnRegister()
        {

            AAMenu = BuildMenu();

            CurrentMenu = AAMenu;
        }

        public override void Activate()
        {

            // Each activation starts from the same state: AAMenu, fading in, nothing selected.
            CurrentMenu = AAMenu;
            CurrentMenu.SetFadeStatus(MenuFadeStatus.FadingIn);
            CurrentMenu.UnSelect();

            base.Activate();
        }

        public void OnMainMenuItemConfirmed(object sender, EventArgs eventArgs)
        {
            // The sender must be a GUIItem whose Tag is a boxed int; otherwise the as-cast yields
            // null and the Tag access throws, or the unboxing throws InvalidCastException.
            GUIItem item = (sender as GUIItem);
            int id = (int)(item.Tag);

            
            // Any tag other than the CONTINUE entry's stores the "ignore" setting and saves it.
            if (id != MBP.Center)
            {
                MGame.Instance.Settings.IgnoreDualGPUWarning = true;
                MGame.Instance.Settings.Save();
            }

            MGame.Instance.UISFXManager.PlaySound(UISFX.SelectDelicate);
            MGame.Instance.SceneDirector.ShowScene(GameScene.MainMenu, false);

        }

        public void OnMainMenuBackRequest(object sender, EventArgs eventArgs)
        {

            // Going back plays a different sound and leaves IgnoreDualGPUWarning unchanged.
            MGame.Instance.UISFXManager.PlaySound(UISFX.Back);
            MGame.Instance.SceneDirector.ShowScene(GameScene.MainMenu, false);

        }


    }
}

/*
 * Hosts the color scheme editor's drawing surface in a Windows Forms control, driving the shared
 * MelodyModStudio instance and MelodyEngine on each redraw. Draw runs a fixed-step Update, which
 * picks the interface or track scene from IsInterfaceMode. It then renders hairs, draws a sample
 * menu panel in interface mode, and renders the active scene. ShowTab and HideTab toggle the
 * shared character and HUD when the tab changes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace MHairStyleStudio.GraphicsDeviceControls
{
    public class ColorSchemeEditorViewControl : GraphicsDeviceControl
    {
        public SpriteBatch SpriteBatch;

        /// <summary>
        /// Mouse position from the last press or left-button drag move; null once the button is
        /// released.
        /// </summary>
        private Vector2? dragStartPos = null;

        /// <summary>
        /// Content loading is skipped when ContentLoaded is already set, so controls sharing
        /// MelodyModStudio.Instance do not load it again; the tab notification comes after the
        /// SpriteBatch exists and IsInitialized is set.
        /// </summary>
        protected override void Initialize()
        {
            if (!MelodyModStudio.ContentLoaded)
            {
                MelodyModStudio.Instance.LoadContent(this.GraphicsDevice, this.Services);
            }

            this.SpriteBatch = new SpriteBatch(this.GraphicsDevice);

            this.IsInitialized = true;

            MelodyModStudio.Instance.OnNewTabSelected(2);
        }

        protected override void OnClick(EventArgs e)
        {
            this.Focus();

            base.OnClick(e);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            this.dragStartPos = new Vector2(e.X, e.Y);

            base.OnMouseDown(e);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            this.dragStartPos = null;
            base.OnMouseUp(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Only left-button moves that follow a press in this control are tracked, and each one
            // replaces the stored position with the current cursor point.
            if (e.Button == MouseButtons.Left && this.dragStartPos != null)
            {
                Vector2 newMouse = new Vector2(e.X, e.Y);

                this.dragStartPos = newMouse;
            }

            base.OnMouseMove(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        #region TAB

        /// <summary>
        /// Chooses which scene Update activates: true for InterfaceScene, false for TrackScene.
        /// </summary>
        public bool IsInterfaceMode = true;

        public void ShowTab()
        {
            MelodyModStudio.Instance.CheckerPatternSprite.Visible = false;
            MelodyModStudio.Instance.CrossPatternSprite.Visible = false;

            MelodyModStudio.Instance.Melody.Owner.Visible = true;
            MelodyModStudio.Instance.Melody.Owner.Position = new Vector2(400f, 359f);

            MelodyModStudio.Instance.SetHUDVisible(true);
        }

        public void HideTab()
        {
            MelodyModStudio.Instance.CheckerPatternSprite.Visible = false;
            MelodyModStudio.Instance.CrossPatternSprite.Visible = false;

            MelodyModStudio.Instance.Melody.Owner.Visible = false;
        }
        #endregion

        #region GAME LOOP

        private void Update(float elapsedTime)
        {
            if (MelodyEngine.SceneManager.ActiveScene == null)
                return;

            // The scene is reassigned only when Enabled disagrees with IsInterfaceMode, so a mode
            // change takes effect on the next frame.
            if (MelodyModStudio.Instance.InterfaceScene.Enabled != this.IsInterfaceMode)
            {
                MelodyModStudio.Instance.InterfaceScene.Enabled = this.IsInterfaceMode;
                MelodyEngine.SceneManager.ActiveScene = this.IsInterfaceMode ? MelodyModStudio.Instance.InterfaceScene : MelodyModStudio.Instance.TrackScene;
            }

            MelodyEngine.IceCore.ActiveSceneChanged = false;
            MelodyEngine.IceCore.Update(elapsedTime);
        }

        /// <summary>
        /// Manejo de redibujado de la pantalla de Monogame.
        /// </summary>
        protected override void Draw()
        {
            // Nothing is updated or drawn while the application has no active form or this control
            // is hidden, so the scene does not advance in the background.
            if (Form.ActiveForm == null || this.Visible == false)
                return;

            Update(1f / 60f);

            MelodyModStudio.Instance.HairRenderer.RenderHairs();

            MelodyEngine.Drawing.DrawingManager.DrawSceneOnRenderTarget = true;

            if (this.IsInterfaceMode)
            {
                Vector2 lastPos = new Vector2(200, 300);
                Vector2 size = new Vector2(500, 300);

                Microsoft.Xna.Framework.Color bkg = MelodyModStudio.Instance.CurrentColorPaletteData.InterfaceMenuBackgroundColor;
                // Alpha 51 of 255 makes the panel background about 20 percent opaque over the
                // scene.
                bkg.A = 51;
                MelodyEngine.Drawing.DrawingManager.DrawFilledRectangle(3, lastPos, size, bkg);
                MelodyEngine.Drawing.DrawingManager.DrawRectangleOutline(3, lastPos, size, 2, MelodyModStudio.Instance.CurrentColorPaletteData.InterfaceTextColor, false);

                // Sample texts sit 30 pixels in from the panel's left edge, stacked 30 pixels
                // apart: with the panel at (200, 300) they land at x 230 and y 330, 360, 390 and
                // 420.
                MelodyModStudio.Instance.InterfaceSampleTextSelected.Position = lastPos + new Vector2(30, 30);
                MelodyModStudio.Instance.InterfaceSampleTextRegular.Position = lastPos + new Vector2(30, 60);
                MelodyModStudio.Instance.InterfaceSampleTextRegular2.Position = lastPos + new Vector2(30, 90);
                MelodyModStudio.Instance.InterfaceSampleTextSpecial.Position = lastPos + new Vector2(30, 120);
            }

            MelodyEngine.IceCore.DrawIceCreamScene(this.GraphicsDevice, 0.16f, MelodyEngine.SceneManager.ActiveScene);
            MelodyEngine.IceCore.RenderIceCream();
        }
        #endregion
    }
}

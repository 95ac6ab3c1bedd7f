/*
 * Hosts the skin editor's drawing surface in a Windows Forms control, redrawing the shared
 * MelodyEngine scene through MelodyModStudio.Instance. Draw runs a fixed 1/60-second Update on
 * whatever scene is active, renders hairs, then draws the scene. ShowTab and HideTab show or hide
 * the shared character and apply or discard the hair toggle state when the tab changes.
 */
using System;
using System.Windows.Forms;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;


namespace MHairStyleStudio.GraphicsDeviceControls
{
    public class SkinEditorViewControl : GraphicsDeviceControl
    {
        public SpriteBatch SpriteBatch;

        /// <summary>
        /// Mouse position from the last press or left-button drag move; null once the button is
        /// released.
        /// </summary>
        private Vector2? dragStartPos = null;

        protected override void Initialize()
        {
            if (!MelodyModStudio.ContentLoaded)
            {
                MelodyModStudio.Instance.LoadContent(this.GraphicsDevice, this.Services);
            }

            this.SpriteBatch = new SpriteBatch(this.GraphicsDevice);

            this.IsInitialized = true;

            // This control reports tab index 0, where the color scheme editor reports 2.
            MelodyModStudio.Instance.OnNewTabSelected(0);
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

        public void ShowTab()
        {
            MelodyModStudio.Instance.CheckerPatternSprite.Visible = false;
            MelodyModStudio.Instance.CrossPatternSprite.Visible = false;

            MelodyModStudio.Instance.Melody.Owner.Visible = true;
            MelodyModStudio.Instance.Melody.Owner.Position = new Vector2(400f, 359f);

            MelodyModStudio.Instance.SetHUDVisible(false);

            // Paired with DiscardHairToggleStatus in HideTab, so each show applies the hair
            // toggles and each hide discards them.
            MelodyModStudio.Instance.ApplyHairToogleStatus();
        }

        public void HideTab()
        {
            MelodyModStudio.Instance.CheckerPatternSprite.Visible = false;
            MelodyModStudio.Instance.CrossPatternSprite.Visible = false;

            MelodyModStudio.Instance.Melody.Owner.Visible = false;

            MelodyModStudio.Instance.DiscardHairToggleStatus();
        }
        #endregion

        #region GAME LOOP

        private void Update(float elapsedTime)
        {
            // Unlike the color scheme control, no scene switching happens here: the engine updates
            // whichever scene is already active, and nothing runs when there is none.
            if (MelodyEngine.SceneManager.ActiveScene == null)
                return;

            MelodyEngine.IceCore.ActiveSceneChanged = false;
            MelodyEngine.IceCore.Update(elapsedTime);
        }

        /// <summary>
        /// Manejo de redibujado de la pantalla de Monogame.
        /// </summary>
        protected override void Draw()
        {
            // Drawing and updating stop while the application has no active form or this control
            // is hidden.
            if (Form.ActiveForm == null || this.Visible == false)
                return;

            // The engine steps a fixed 1/60 second per redraw rather than the measured elapsed
            // time.
            Update(1f / 60f);

            MelodyModStudio.Instance.HairRenderer.RenderHairs();

            MelodyEngine.Drawing.DrawingManager.DrawSceneOnRenderTarget = true;

            MelodyEngine.IceCore.DrawIceCreamScene(this.GraphicsDevice, 0.16f, MelodyEngine.SceneManager.ActiveScene);
            MelodyEngine.IceCore.RenderIceCream();
        }
        #endregion
    }
}

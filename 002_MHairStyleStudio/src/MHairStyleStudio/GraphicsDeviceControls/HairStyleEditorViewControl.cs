/*
 * Hosts the hair style editor as a graphics-device control. Initialize loads the shared studio
 * content if needed, builds two head sprites, a sprite that shows the hair render target and two
 * hidden preview sprites, and registers them all in the studio's TrackScene. Each Draw advances
 * the engine by a fixed step, renders the hairs, outlines the hair area and draws the active
 * scene. Mouse drags and arrow keys shift the selected hair lock's anchor, which reloads the hair
 * style. The remaining methods switch visibility between tabs and editor mode, highlight a haircut
 * or lock in red and toggle translucency, all through the MelodyModStudio.Instance singleton and
 * the sprites held here.
 */
using System;
using System.Windows.Forms;

using Microsoft.Xna.Framework.Graphics;

using Microsoft.Xna.Framework;
using MelodyEngine;
using MelodyEngine.Drawing;

using MelodyEscape.Gameplay;

namespace MHairStyleStudio.GraphicsDeviceControls
{
    public class HairStyleEditorViewControl : GraphicsDeviceControl
    {
        public SpriteBatch SpriteBatch;
        IceCounter[] AnimCounters = new IceCounter[3];
        Vector2[] AnimDelta = new Vector2[3];

        MelodyEngine.SceneItems.Sprite HairRTSprite;


        MelodyEngine.SceneItems.Sprite HeadSprite;

        MelodyEngine.SceneItems.Sprite HeadSpriteBack;

        bool _refreshSceneItemProperties = false;

        /// <summary>
        /// Two sprites that each show one 512-pixel-wide half of the hair render target at the
        /// head's position; they start hidden.
        /// </summary>
        MelodyEngine.SceneItems.Sprite[] PreviewSprites = new MelodyEngine.SceneItems.Sprite[2];
        protected override void Initialize()
        {
            // Shared studio content is loaded here only when the ContentLoaded flag shows it has
            // not been loaded yet.
            if (!MelodyModStudio.ContentLoaded)
            {
                MelodyModStudio.Instance.LoadContent(GraphicsDevice, Services);
            }

            AnimCounters[0] = new IceCounter(40);
            AnimCounters[1] = new IceCounter(25);
            AnimCounters[2] = new IceCounter(20);

            AnimDelta[0] = new Vector2(-2, 5);
            AnimDelta[1] = new Vector2(-20, 0);
            AnimDelta[2] = new Vector2(-40, 10);

            SpriteBatch = new SpriteBatch(GraphicsDevice);

            HeadSprite = new MelodyEngine.SceneItems.Sprite();
            HeadSprite.Layer = 2;
            HeadSprite.Name = "HeadSprite";
            HeadSprite.IsPivotRelative = true;
            HeadSprite.Pivot = new Vector2(0, 0);
            HeadSprite.IsPivotRelative = false;
            HeadSprite.Position = new Vector2(276, 200);
            HeadSprite.SourceRectangle = null;
            HeadSprite.Scale = Vector2.One * 2;
            HeadSprite.Visible = true;
            HeadSprite.Tint = Color.White;
            
            MelodyModStudio.Instance.TrackScene.RegisterSceneItemNow(HeadSprite);

            HeadSpriteBack = new MelodyEngine.SceneItems.Sprite();
            HeadSpriteBack.Layer = 1;
            HeadSpriteBack.Name = "HeadSpriteBack";
            HeadSpriteBack.IsPivotRelative = true;
            HeadSpriteBack.Pivot = new Vector2(0, 0);
            HeadSpriteBack.IsPivotRelative = false;
            // The back head sits 512 pixels to the right of the front head (788 = 276 + 512), the
            // same offset as the divider drawn at +512 across the hair render target sprite.
            HeadSpriteBack.Position = new Vector2(788, 200);
            HeadSpriteBack.SourceRectangle = null;
            HeadSpriteBack.Scale = Vector2.One * 2;
            HeadSpriteBack.Visible = true;
            HeadSpriteBack.Tint = Color.White;

            MelodyModStudio.Instance.TrackScene.RegisterSceneItemNow(HeadSpriteBack);
            // Runs only after both head sprites exist, because SetupHeadSprite assigns materials
            // to both but checks only HeadSprite for null.
            SetupHeadSprite();
            
            HairRTSprite = new MelodyEngine.SceneItems.Sprite();
            HairRTSprite.Layer = 2;
            HairRTSprite.Name = "DebugHairSprite";
            // The material wraps the studio's hair render target, so this sprite shows whatever
            // was last rendered into that target.
            HairRTSprite.Material = new MelodyEngine.Material("DebugHairSpriteMat", MelodyModStudio.Instance.HairRendererRenderTarget, AssetScope.Local);
            HairRTSprite.IsPivotRelative = true;
            HairRTSprite.Pivot = new Vector2(0, 0);
            HairRTSprite.Position = new Vector2(20, 20);
            // The 1024x440 source covers both 512-wide halves; Draw outlines this area and splits
            // it at x + 512.
            HairRTSprite.SourceRectangle = new Rectangle(0, 0, 1024, 440);
            HairRTSprite.Visible = true;
            HairRTSprite.Opacity = 255;
            HairRTSprite.Tint = MelodyModStudio.Instance.HairColor;
            MelodyModStudio.Instance.TrackScene.RegisterSceneItemNow(HairRTSprite);


            for (int i = 0; i < PreviewSprites.Length; ++i)
            {
                PreviewSprites[i] = new MelodyEngine.SceneItems.Sprite();
                PreviewSprites[i].Layer = i == 0 ? 1 : 3;
                PreviewSprites[i].Name = "PreviewHairSprite" + i;
                PreviewSprites[i].Material = new MelodyEngine.Material("DebugHairSpriteMat", MelodyModStudio.Instance.HairRendererRenderTarget, AssetScope.Local);
                PreviewSprites[i].IsPivotRelative = true;
                // The scale works out to 0.5 * (2, 2) = (1, 1), so each preview half is drawn at
                // its source size around the pivot (256, 180).
                PreviewSprites[i].Pivot = new Vector2(256, 180);
                PreviewSprites[i].IsPivotRelative = false;
                PreviewSprites[i].Position = HeadSprite.Position;
                PreviewSprites[i].Scale = Vector2.One* 0.5f * HeadSprite.Scale;
                // With i = 0 the source covers x 0 to 511, the left half; with i = 1 it covers x
                // 512 to 1023, the right half.
                PreviewSprites[i].SourceRectangle = new Rectangle(i * 512 - 0, 0, 512, 440);
                PreviewSprites[i].Visible = false;
                PreviewSprites[i].Tint = MelodyModStudio.Instance.HairColor;
                MelodyModStudio.Instance.TrackScene.RegisterSceneItemNow(PreviewSprites[i]);
            }
            MelodyModStudio.Instance.SetHairStyleEditorMode(true);
            

            IsInitialized = true;
            MelodyModStudio.Instance.OnNewTabSelected(1);
        }

        /// <summary>
        /// Re-applies the current skin material's "head_A" area to both heads; before Initialize,
        /// HeadSprite is null and nothing changes.
        /// </summary>
        public void SetupHeadSprite()
        {
            if (HeadSprite != null)
            {
                HeadSprite.Material = MelodyModStudio.Instance.CurrentSkinData.Material;
                HeadSprite.MaterialArea = "head_A";
                HeadSprite.ApplyMaterialArea("head_A");
                HeadSpriteBack.Material = MelodyModStudio.Instance.CurrentSkinData.Material;
                HeadSpriteBack.MaterialArea = "head_A";
                HeadSpriteBack.ApplyMaterialArea("head_A");
            }
            
        }

        protected override void OnClick(EventArgs e)
        {
            // Taking focus on click lets this control receive the arrow keys handled in OnKeyDown.
            this.Focus();
            base.OnClick(e);
        }

        Vector2? dragStartPos = null;
        protected override void OnMouseDown(MouseEventArgs e)
        {
            dragStartPos = new Vector2(e.X, e.Y);
            base.OnMouseDown(e);
        }


        protected override void OnMouseUp(MouseEventArgs e)
        {
            // Clearing the start position ends the drag, and the property grid is refreshed once
            // on release rather than on every move.
            dragStartPos = null;
            MelodyModStudio.Instance.RefreshHairStylePropertyGrid();
            base.OnMouseUp(e);
        }

        private void MoveSelectedHairLock(Vector2 delta)
        {
            if (MelodyModStudio.Instance.SelectedHairLock == null)
            {
                return;
            }
            // The anchor moves by the raw control-pixel delta, and the hair style is reloaded so
            // the change shows up.
            MelodyModStudio.Instance.SelectedHairLock.AnchorPosition += delta;
            MelodyModStudio.Instance.ReloadHairStyle();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == System.Windows.Forms.MouseButtons.Left)
            {
                if (dragStartPos != null)
                {
                    Vector2 currPos = new Vector2(e.X, e.Y);
                    // The delta is measured from the last handled position, not from the press
                    // point: pressing at (100, 50) and moving to (103, 48) gives (3, -2), and a
                    // further move to (105, 48) gives (2, 0).
                    Vector2 delta = currPos - dragStartPos.Value;
                    if (MelodyModStudio.Instance.SelectedHairLock != null)
                    {
                        MoveSelectedHairLock(delta);
                    }
                    dragStartPos = currPos;
                }
            }
            base.OnMouseMove(e);
        }


        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Only Shift held on its own gives a 10-pixel step; Shift with Ctrl, for example, is
            // not equal to Keys.Shift and gives 1.
            float moveSpeed = e.Modifiers == Keys.Shift ? 10 : 1;
            if (e.KeyCode == Keys.Down)
            {
                // The property grid is refreshed even when no lock is selected, since
                // MoveSelectedHairLock returns early in that case.
                MoveSelectedHairLock(new Vector2(0, moveSpeed));
                MelodyModStudio.Instance.RefreshHairStylePropertyGrid();
            }
            else if (e.KeyCode == Keys.Up)
            {
                MoveSelectedHairLock(new Vector2(0, -moveSpeed));
                MelodyModStudio.Instance.RefreshHairStylePropertyGrid();
            }

            // Vertical and horizontal keys are tested in separate chains, and a single KeyCode can
            // match at most one branch.
            if (e.KeyCode == Keys.Left)
            {
                MoveSelectedHairLock(new Vector2(-moveSpeed, 0));
                MelodyModStudio.Instance.RefreshHairStylePropertyGrid();
            }
            else if (e.KeyCode == Keys.Right)
            {
                MoveSelectedHairLock(new Vector2(moveSpeed, 0));
                MelodyModStudio.Instance.RefreshHairStylePropertyGrid();
            }
            base.OnKeyDown(e);
        }

        public void ShowTab()
        {
            HairRTSprite.Visible = true;
            HeadSprite.Visible = true;
            HeadSpriteBack.Visible = HeadSprite.Visible;
            MelodyModStudio.Instance.CheckerPatternSprite.Visible = true;
            MelodyModStudio.Instance.CrossPatternSprite.Visible = true;
            MelodyModStudio.Instance.Melody.Owner.Visible = true;
            MelodyModStudio.Instance.SetHUDVisible(false);
        }

        public void HideTab()
        {
            HeadSprite.Visible = false;
            HairRTSprite.Visible = false;
            HeadSpriteBack.Visible = HeadSprite.Visible;
            // Leaving the tab also clears the hair lock selection.
            MelodyModStudio.Instance.UnSelectHairLock();
            MelodyModStudio.Instance.CheckerPatternSprite.Visible = false;
            MelodyModStudio.Instance.CrossPatternSprite.Visible = false;
            MelodyModStudio.Instance.Melody.Owner.Visible = false;
        }

        public void SetHairColor(Color color)
        {
            // All of these sprites are created in Initialize, so this one null check guards
            // against calls made before it has run.
            if (PreviewSprites[0] != null)
            {
                HairRTSprite.Tint = color;
                PreviewSprites[0].Tint = color;
                PreviewSprites[1].Tint = color;
            }
        }

        /// <summary>
        /// Does nothing when there is no active scene; otherwise it clears ActiveSceneChanged
        /// before advancing IceCore by elapsedTime.
        /// </summary>
        private void Update(float elapsedTime)
        {

            if (SceneManager.ActiveScene == null)
            {
                return;
            }

            IceCore.ActiveSceneChanged = false;

            IceCore.Update(elapsedTime);


            if (_refreshSceneItemProperties)
            {
                _refreshSceneItemProperties = false;
            }

        }

        protected override void Draw()
        {
            // Skips the frame when none of the application's forms is active or the control is
            // hidden, so no engine time passes then.
            if (Form.ActiveForm == null || !Visible)
            {
                return;
            }

            

            // Every drawn frame advances the engine by a fixed 1/60 s, whatever real time has
            // passed.
            Update(1f / 60f);
            // The viewport size is copied from the control on each frame, so resizes take effect
            // on the next draw.
            DrawingManager.ViewPortSize = new Point(Width, Height);



            
            MelodyModStudio.Instance.HairRenderer.RenderHairs();

            // Restores the back buffer as the target after RenderHairs, so later drawing is not
            // sent into a render target left bound by that call.
            GraphicsDevice.SetRenderTarget(null);


            // draw border around the drawn hair to show its borders
            if (HairRTSprite.Visible)
            {
                MelodyEngine.Drawing.DrawingManager.DrawRectangleOutline(2, HairRTSprite.Position, HairRTSprite.BoundingRectSize, 1, Color.Black);
                // The vertical line at x + 512 marks the border between the two 512-wide halves of
                // the hair render target.
                MelodyEngine.Drawing.DrawingManager.DrawLine(2, HairRTSprite.Position + new Vector2(512, 0), HairRTSprite.Position + new Vector2(512, HairRTSprite.BoundingRectSize.Y), 1, Color.Black);
            }


            DrawingManager.DrawSceneOnRenderTarget = true;
            IceCore.DrawIceCreamScene(GraphicsDevice, 0.16f, SceneManager.ActiveScene);
            IceCore.RenderIceCream();

            
        }

        /// <summary>
        /// Switches between hair editing, where the flat hair sprite and heads are shown, and the
        /// normal view, where the Melody entity is shown and every highlight is cleared.
        /// </summary>
        public void SetHairStyleEditorMode(bool enabled)
        {

            if (enabled)
            {
                MelodyModStudio.Instance.PlayAnim(Anim.Idle);
                HairRTSprite.Visible = true;
                HeadSprite.Position = new Vector2(276, 200);
                // Keeps the heads in step with the current translucency: with the hair fully
                // opaque the front head is set to 255, otherwise the back head is set to 170, the
                // value ToggleTranslucency uses.
                if (HairRTSprite.Opacity == 255)
                {
                    HeadSprite.Opacity = 255;
                }
                else
                {
                    HeadSpriteBack.Opacity = 170;
                }
                MelodyModStudio.Instance.MelodyEntity.Visible = false;
                MelodyModStudio.Instance.ReloadHairStyle();
            }
            else
            {
                ResetVolumeColors();
                HairRTSprite.Visible = false;
                HeadSprite.Position = new Vector2(256, 180);
                HeadSprite.Opacity = 255;
                MelodyModStudio.Instance.MelodyEntity.Visible = true;
            }
            // The patterns and both heads follow HairRTSprite.Visible, so the heads are shown only
            // in editor mode.
            MelodyModStudio.Instance.CheckerPatternSprite.Visible = HairRTSprite.Visible;
            MelodyModStudio.Instance.CrossPatternSprite.Visible = HairRTSprite.Visible;
            HeadSprite.Visible = HairRTSprite.Visible;
            HeadSpriteBack.Visible = HeadSprite.Visible;
        }

        public void ResetVolumeColors()
        {
            ResetHaircutVolumeColors(MelodyModStudio.Instance.HairRenderer.HaircutFront);
            ResetHaircutVolumeColors(MelodyModStudio.Instance.HairRenderer.HaircutBack);
        }


        /// <summary>
        /// Whitens the whole haircut and each of its locks, which removes any red highlight set by
        /// SelectHairCut or SelectLock.
        /// </summary>
        private void ResetHaircutVolumeColors(MelodyHairStyle.Haircut hairCut)
        {
            hairCut.Color = Color.White;
            foreach (var hairLock in hairCut.HairLocks)
            {
                hairLock.VolumeColor = Color.White;
            }
        }


        /// <summary>
        /// Clears all highlights first, so only the chosen haircut is tinted red.
        /// </summary>
        public void SelectHairCut(bool isFront)
        {
            ResetVolumeColors();
            var hairCut = isFront?  MelodyModStudio.Instance.HairRenderer.HaircutFront : MelodyModStudio.Instance.HairRenderer.HaircutBack;
            hairCut.Color = new Color(1f, 0f, 0f);
        }
        public void SelectLock(bool isFront, int lockID)
        {
            ResetVolumeColors();
            var hairCut = isFront ? MelodyModStudio.Instance.HairRenderer.HaircutFront : MelodyModStudio.Instance.HairRenderer.HaircutBack;
            // lockID is used directly as an index into HairLocks of the chosen front or back
            // haircut.
            var hairLock = hairCut.HairLocks[lockID];
            hairLock.VolumeColor = new Color(1f, 0f, 0f);
        }


        /// <summary>
        /// Works only while the hair sprite is visible, and flips the hair sprite and back head
        /// together: 255 goes to 170, and any value below 255 goes back to 255.
        /// </summary>
        public void ToggleTranslucency()
        {
            if (HairRTSprite.Visible)
            {
                if (HairRTSprite.Opacity < 255)
                {
                    HairRTSprite.Opacity = 255;
                    HeadSpriteBack.Opacity = 255;
                }
                else
                {
                    HairRTSprite.Opacity = 170;
                    HeadSpriteBack.Opacity = 170;
                }
            }
        }
    }
}

/*
 * Shows a named scene sprite as a non-interactive menu item. Load copies and registers the sprite
 * and sizes the item's bounds from the sprite scaled by Scale. Position and opacity are mirrored
 * onto the sprite, and the opacity is halved while the item is disabled and
 * TransparentWhenDisabled is set. The constructor disables the item, so setting that flag alone
 * dims it.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyEngine.Input;

namespace MelodyEscape.Drawing.GUI
{
    public class GUISprite : GUIItem
    {
        private String SpriteName = null;
        public Sprite Sprite = null;

        public bool TransparentWhenDisabled = false;

        public GUISprite(String spriteName)
        {
            Name = spriteName;
            SpriteName = spriteName;

            IsConfirmable = false;
            IsEnabled = false;
            TransparentWhenDisabled = false;
        }

        public override void Load(IceScene scene)
        {
            Sprite = scene.CreateCopy<Sprite>(SpriteName);
            Sprite.Scale = Scale;
            Sprite.Layer = Layer;
            Sprite.Position = Position;
            scene.RegisterSceneItemNow(Sprite);

            BoundingRectSize = Sprite.BoundingRectSize * Scale;

            Idle();

            base.Load(scene);
        }

        public override void SetPosition(Vector2 position)
        {
            base.SetPosition(position);
            Sprite.Position = position;
        }

        /// <summary>
        /// Switches which area of the sprite's material is shown. The bounds computed in Load are
        /// not updated.
        /// </summary>
        public void SelectSpriteArea(String area)
        {
            Sprite.MaterialArea = area;
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            // Opacity is copied after base.Update, so the halving applies on top of the value the
            // base class settles on for this frame.
            Sprite.Opacity = Opacity;
            if (IsEnabled == false && TransparentWhenDisabled == true)
            {
                Sprite.Opacity /= 2;
            }
        }
    }
}

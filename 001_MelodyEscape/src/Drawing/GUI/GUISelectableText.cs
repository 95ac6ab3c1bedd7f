/*
 * A selectable menu entry drawn from a copy of the "GUISelectableText" composite entity, with
 * MaxWidth passed to its text item as the auto-scale width. Select, UnSelect and Idle play entity
 * animations: 1 and 2 for select and unselect by non-mouse input, 3 and 4 for mouse input, and 0
 * for idle. Every method after the constructor uses TextEntity, so Load must run first.
 */
using MelodyEngine;
using MelodyEngine.Drawing;
using MelodyEngine.SceneItems;
using Microsoft.Xna.Framework;
using System;

namespace MelodyEscape.Drawing.GUI
{
    public class GUISelectableText : GUIItem
    {
        string Label;
        public CompositeEntity TextEntity;
        public TextItem TextItem;
        
        public float MaxWidth;

        public GUISelectableText(string label, int maxWidth = 400, string tooltip = "")
        {
            // The label doubles as the item's name.
            base.Name = (label);
            this.Label = label;
            this.MaxWidth = maxWidth;
            this.TooltipText = tooltip;
        }

        public override void Load(IceScene scene)
        {
            this.TextEntity = scene.CreateCopy<CompositeEntity>("GUISelectableText");
            this.TextEntity.Layer = Layer;

            this.TextItem = (TextItem)(TextEntity.SceneItemBank["text"]);

            this.TextItem.ForceIntegerPosition = true;
            this.TextItem.MaxWidthAutoScale = this.MaxWidth;
            this.TextItem.Text = Label;

            // Uses the position known at Load time. Later moves go through SetPosition.
            this.TextEntity.Position = this.Position;

            scene.RegisterSceneItemNow(this.TextEntity);

            // The bounding width is capped at MaxWidth and the height is reduced by 10. For
            // example, text measuring 520x40 with MaxWidth 400 gives 400x30.
            this.BoundingRectSize = new Vector2(Math.Min(this.TextItem.BoundingRectSize.X, this.MaxWidth), this.TextItem.BoundingRectSize.Y - 10);

            // Starts on the idle animation before the base item finishes loading.
            Idle();

            base.Load(scene);
        }

        public void SetText(string text)
        {
            this.TextItem.Text = text;
            this.TextItem.UpdateBoundingRect();
            // Repeats the Load sizing rule for the new text, then refreshes the base item's
            // bounding rectangle.
            this.BoundingRectSize = new Vector2(Math.Min(this.TextItem.BoundingRectSize.X, this.MaxWidth), this.TextItem.BoundingRectSize.Y - 10);
            this.UpdateBoundingRect();
        }

        public override void UpdateColors()
        {
            Utils.SetComposityEntityColor(TextEntity, ParentMenu.TextColor);
        }

        public override void SetPosition(Vector2 position)
        {
            base.SetPosition(position);
            this.TextEntity.Position = position;
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            this.TextEntity.Visible = Visible;
            this.TextEntity.Opacity = Opacity;

            if (!IsEnabled)
            {
                // Disabled entries draw at half the copied opacity, for example 200 becomes 100.
                this.TextEntity.Opacity /= 2;
            }
        }

        /// <summary>
        /// Select this menu item
        /// </summary>
        public override void Select(bool isMouse)
        {
            TextEntity.PlayAnimationID(isMouse ? 3 : 1, 0);
            base.Select(isMouse);
        }

        /// <summary>
        /// Unselect this menu item
        /// </summary>
        public override void UnSelect(bool isMouse)
        {
            TextEntity.PlayAnimationID(isMouse ? 4 : 2, 0);
            base.UnSelect(isMouse);
        }

        /// <summary>
        /// Put this menu item in its idle state
        /// </summary>
        public override void Idle()
        {
            TextEntity.PlayAnimationID(0, 0);
            base.Idle();
        }
    }
}

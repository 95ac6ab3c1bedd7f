/*
 * A menu line that only displays text and is cut down with a trailing "..." when it would be wider
 * than the parent menu. Load creates and registers the text item and then applies the text, so
 * ParentMenu must be set before Load. Update multiplies the item's opacity by a fixed factor, 0.5
 * by default.
 */
using MelodyEngine;
using MelodyEngine.Drawing;
using MelodyEngine.SceneItems;
using Microsoft.Xna.Framework;

namespace MelodyEscape.Drawing.GUI
{
    public class GUIInfoText : GUIItem
    {
        private const string SHORTENED_SUFFIX = "...";

        public TextItem TextItem;
        float opacityModifier;

        string text;
        public Vector2 PositionOffset;

        float scale;
        float opacity;

        public GUIInfoText(string text)
            : this(text, 0.66f, 0.5f)
        {
        }

        public GUIInfoText(string text, float scale, float opacity)
        {
            this.text = text;
            // Flagged neither confirmable nor enabled: it only shows information.
            this.IsConfirmable = false;
            this.IsEnabled = false;
            this.PositionOffset = Vector2.Zero;
            this.scale = scale;
            this.opacity = opacity;
        }

        public override void Load(IceScene scene)
        {
            TextItem = scene.CreateCopy<TextItem>("GUIListText");
            TextItem.Pivot = new Vector2(0, 0);
            TextItem.Scale = new Vector2(scale);
            scene.RegisterSceneItemNow(TextItem);
            SetValue(text);

            opacityModifier = opacity;

            base.Load(scene);
        }

        public void SetValue(string text)
        {
            // Null or empty input becomes a single space, so there is always a string to measure.
            if (string.IsNullOrEmpty(text)) text = " ";

            float xAdjust = 10.5f;
            // Text counts as too wide above the menu width minus 20. Trimming then continues until
            // the text fits 10.5 less, leaving room for the suffix. For example, a 300-wide menu
            // trims to 269.5 or less.
            float width = ParentMenu.Size.X - 20;
            float adjusteWidth = width - xAdjust;
            float textWidth = TextItem.Font.Font.MeasureString(text).X * TextItem.Scale.X;

            if (textWidth > width)
            {
                // Stops at one character, so a very narrow menu cannot empty the string.
                while (textWidth > adjusteWidth && text.Length > 1)
                {
                    // shorten the text
                    text = text.Substring(0, text.Length - 1);

                    // measure width once again
                    textWidth = TextItem.Font.Font.MeasureString(text).X * TextItem.Scale.X;
                }

                text += SHORTENED_SUFFIX;
            }

            TextItem.Text = text;
            this.TextItem.UpdateBoundingRect();
            BoundingRectSize = TextItem.BoundingRectSize * TextItem.Scale;
        }

        public override void UpdateColors()
        {
            TextItem.Tint = ParentMenu.TextColor;
        }

        public override void SetPosition(Vector2 position)
        {
            base.SetPosition(position);
            TextItem.Position = position + new Vector2(0, -1) + PositionOffset;
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);
            // For example, an item opacity of 255 and a factor of 0.5 give 127 after the byte cast
            // truncates.
            TextItem.Opacity = (byte)((Opacity) * opacityModifier);
        }

    }
}

/*
 * A scroll-list row showing one line of text, trimmed with "..." to fit the row and drawn brighter
 * while selected. The constructor creates and registers the text item in the list's scene. Update
 * combines the list's opacity, its enabled state and the label opacity (170 when unselected, 255
 * when selected) into the text's opacity.
 */
using MelodyEngine;
using MelodyEngine.Drawing;
using MelodyEngine.SceneItems;
using Microsoft.Xna.Framework;

namespace MelodyEscape.Drawing.GUI
{
    public class GUITextCell : GUIListCell
    {
        public TextItem TextItem;
        float xMargin = 10;

        private const string SHORTENED_SUFFIX = "...";

        public byte labelOpacity = 170;

        public GUITextCell(GUIScrollList list)
            : base(list)
        {
            TextItem = list.SceneParent.CreateCopy<TextItem>("GUIListText");
            TextItem.Pivot = new Vector2(0, 0);
            TextItem.Scale = new Vector2(0.75f);
            list.SceneParent.RegisterSceneItemNow(TextItem);

            // The row spans the list's width minus the scroll area, with a fixed height of 24.
            this.Size.X = list.Size.X - GUIScrollList.SCROLL_AREA_WIDTH;
            this.Size.Y = 24;
        }

        public override void SetValue(int itemID, string text)
        {
            base.SetValue(itemID, text);

            float xAdjust = 10.5f;
            // Text counts as too wide above the row width minus both 10-pixel margins, then is
            // trimmed to 10.5 less. For example, a 250-wide row trims to 219.5 or less once the
            // text exceeds 230.
            float width = Size.X - xMargin * 2;
            float adjusteWidth = width - xAdjust;
            float textWidth = TextItem.Font.Font.MeasureString(text).X * TextItem.Scale.X;

            if (textWidth > width)
            {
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
        }

        public override void UpdateColors()
        {
            TextItem.Tint = ParentList.ParentMenu.TextColor;
            base.UpdateColors();
        }

        public override void SetPosition(Vector2 position)
        {
            base.SetPosition(position);
            // The text sits 10 pixels in from the left edge of the row and 1 pixel up.
            TextItem.Position = position + new Vector2(xMargin, -1);
        }

        public override void Show()
        {
            this.TextItem.Visible = true;
            base.Show();
        }

        public override void Hide()
        {
            this.TextItem.Visible = false;
            base.Hide();
        }

        public override void Select()
        {
            labelOpacity = 255;
            base.Select();
        }

        public override void UnSelect()
        {
            labelOpacity = 170;
            base.UnSelect();
        }

        public override void Update()
        {
            base.Update();

            // For example, a label opacity of 170 with a list opacity of 255 gives 170, or 85 when
            // the list is disabled.
            float opacity = ParentList.Opacity / 255f;
            if (!ParentList.IsEnabled) opacity /= 2f;
            TextItem.Opacity = (byte)(labelOpacity * opacity);
        }

    }
}

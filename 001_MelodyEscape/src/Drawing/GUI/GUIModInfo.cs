/*
 * Displays a bordered, non-interactive panel with a title and four labelled text rows for a mod:
 * name, skin, hairstyle and color palette. Load creates and registers the child text items from
 * scene templates, so it must run before SetPosition, Update, OnUpdateColors or Draw, which all
 * dereference them. SetPosition lays the rows out relative to the panel. Each frame Update copies
 * the panel's visibility and opacity onto every child, and OnUpdateColors tints them from the
 * parent menu's text color.
 */
using MelodyEngine;
using MelodyEngine.Drawing;

using Microsoft.Xna.Framework;
using MelodyEngine.SceneItems;
using MelodyEngine.Input;
using Microsoft.Xna.Framework.Input;


namespace MelodyEscape.Drawing.GUI
{
    public class GUIModInfo : GUIItem
    {
        private string Label;

        public string ModName;
        public string ModPath;
        public ulong PublishedItemID;

        public bool[] Tags = new bool[3];

        public TextItem MenuTitleTextItem;
        public CompositeLabelledText TagNameTextItem;
        public CompositeLabelledText TagSkinTextItem;
        public CompositeLabelledText TagHairStyleTextItem;
        public CompositeLabelledText TagColorPaletteTextItem;

        public Vector2 Size = new Vector2(300, 600);
        public float Height = 400;

        public GUIModInfo(string label, Vector2 size) : base()
        {
            // The panel is disabled and not confirmable from construction, and nothing in this
            // class changes either flag afterwards.
            IsEnabled = false;
            IsConfirmable = false;

            this.Name = label;
            // Name keeps the raw label while the title text gets a trailing ": ", so "Mod" becomes
            // "Mod: ".
            this.Label = label + ": ";
            this.Size = size;
            this.BoundingRectSize = Size;
        }

        public override void Load(IceScene scene)
        {
            // Each child is copied from a named scene template and registered immediately, so it
            // exists in the scene before Idle and base.Load run.
            MenuTitleTextItem = scene.CreateCopy<TextItem>("GUIMenuTitle");
            MenuTitleTextItem.Layer = this.Layer;
            MenuTitleTextItem.Text = Label;
            scene.RegisterSceneItemNow(MenuTitleTextItem);

            // All four rows share the "GUIModInfoText" template and differ only in the label
            // passed to CompositeLabelledText.
            TagNameTextItem = new CompositeLabelledText(scene.CreateCopy<CompositeEntity>("GUIModInfoText"), "Name");
            TagSkinTextItem = new CompositeLabelledText(scene.CreateCopy<CompositeEntity>("GUIModInfoText"), "Skin");
            TagHairStyleTextItem = new CompositeLabelledText(scene.CreateCopy<CompositeEntity>("GUIModInfoText"), "Hairstyle");
            TagColorPaletteTextItem = new CompositeLabelledText(scene.CreateCopy<CompositeEntity>("GUIModInfoText"), "Color Palette");

            scene.RegisterSceneItemNow(TagNameTextItem.CompositeEntity);
            scene.RegisterSceneItemNow(TagSkinTextItem.CompositeEntity);
            scene.RegisterSceneItemNow(TagHairStyleTextItem.CompositeEntity);
            scene.RegisterSceneItemNow(TagColorPaletteTextItem.CompositeEntity);

            Idle();
            base.Load(scene);
        }

        public override void SetPosition(Vector2 position)
        {
            base.SetPosition(position);
            // The title sits at the pivot-adjusted top-left, nudged 2 left and 4 up, while the
            // rows below are offset from Position itself.
            MenuTitleTextItem.Position = this.Position - GetAbsolutePivot(true) + new Vector2(-2, -4);
            // Rows are inset 10 pixels and spaced 60 pixels apart vertically, at y offsets 10, 70,
            // 130 and 190.
            TagNameTextItem.CompositeEntity.Position = this.Position + new Vector2(10, 10);
            TagSkinTextItem.CompositeEntity.Position = this.Position + new Vector2(10, 70);
            TagHairStyleTextItem.CompositeEntity.Position = this.Position + new Vector2(10, 130);
            TagColorPaletteTextItem.CompositeEntity.Position = this.Position + new Vector2(10, 190);
        }

        public override void HandleInput()
        {
            base.HandleInput();
        }

        /// <summary>
        /// Shortens text from its end so it fits inside the panel with 10 pixels of padding on each
        /// side, appending "..." only when it had to cut.
        /// </summary>
        public void SetItemText(TextItem textItem, string text)
        {
            float padding = 10;
            float labelMaxWidth = 10.5f;
            float maxWidth = Size.X - padding * 2;
            float allowedMaxWidth = maxWidth - labelMaxWidth;
            float width = textItem.Font.Font.MeasureString(text).X * textItem.Scale.X;
            // Trimming starts only when the text is wider than maxWidth, but then continues until
            // it fits allowedMaxWidth, leaving 10.5 pixels for the ellipsis. With Size.X = 300,
            // maxWidth is 280 and allowedMaxWidth is 269.5, so a 290-pixel string loses one
            // character at a time until it is at most 269.5 wide, then gets "...". At least one
            // character is kept.
            if (width > maxWidth)
            {
                while (width > allowedMaxWidth && text.Length > 1)
                {
                    text = text.Substring(0, text.Length - 1);
                    width = (textItem.Font.Font.MeasureString(text).X * textItem.Scale.X);
                }
                text += "...";
            }

            textItem.Text = text;
        }

        public override void Update(float elapsed)
        {
            MenuTitleTextItem.Visible = this.Visible;
            TagNameTextItem.CompositeEntity.Visible = this.Visible;
            TagSkinTextItem.CompositeEntity.Visible = this.Visible;
            TagHairStyleTextItem.CompositeEntity.Visible = this.Visible;
            TagColorPaletteTextItem.CompositeEntity.Visible = this.Visible;

            // The title peaks at 192 of 255 and scales with the panel opacity: Opacity 255 gives
            // 192, and Opacity 128 gives 192 × 128/255 ≈ 96.
            MenuTitleTextItem.Opacity = (byte)(192 * ((float)this.Opacity / (float)255));

            TagNameTextItem.CompositeEntity.Opacity = this.Opacity;
            TagSkinTextItem.CompositeEntity.Opacity = this.Opacity;
            TagHairStyleTextItem.CompositeEntity.Opacity = this.Opacity;
            TagColorPaletteTextItem.CompositeEntity.Opacity = this.Opacity;

            base.Update(elapsed);
        }

        /// <summary>
        /// Not an override, and it reads ParentMenu, so the panel must already belong to a menu and
        /// have been loaded.
        /// </summary>
        public void OnUpdateColors()
        {
            MenuTitleTextItem.Tint = ParentMenu.TextColor;

            TagNameTextItem.SetColor(ParentMenu.TextColor);
            TagSkinTextItem.SetColor(ParentMenu.TextColor);
            TagHairStyleTextItem.SetColor(ParentMenu.TextColor);
            TagColorPaletteTextItem.SetColor(ParentMenu.TextColor);
        }

        public override void Draw(float elapsed)
        {
            if (Visible)
            {
                Vector2 TopLeft = GetAbsolutePivot(true);
                Color fillColor = ParentMenu.FillColor;
                Color lineColor = ParentMenu.LineColor;

                // At full opacity both colors keep their own alpha; otherwise each alpha is scaled
                // by Opacity/255, so a fill alpha of 200 at Opacity 128 becomes 100.
                if (Opacity != 255)
                {
                    fillColor.A = (byte)(fillColor.A * ((float)Opacity / (float)255));
                    lineColor.A = (byte)(lineColor.A * ((float)Opacity / (float)255));
                }

                Vector2 drawPos = Position - TopLeft;
                // The filled panel and its 2-pixel outline share the same rectangle, starting from
                // the pivot-adjusted top-left.
                DrawingManager.DrawFilledRectangle(Layer, drawPos, BoundingRectSize, fillColor);
                DrawingManager.DrawRectangleOutline(Layer, drawPos, BoundingRectSize, 2f, lineColor, true);
            }
            base.Draw(elapsed);
        }
    }
}

/*
 * Shows, in a menu, why a song failed to load: a title plus labelled rows for the file name and
 * the error message. Load copies and registers the template items, so it must run before the other
 * members use them. SetPosition places the rows, Update passes Visible and Opacity to them each
 * frame, OnUpdateColors applies the parent menu's colors, and Draw paints the framed box behind
 * them.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelodyEngine;
using MelodyEngine.Drawing;
using MelodyEngine.Input;
using MelodyEngine.SceneItems;
using MelodyEscape;
using MelodyEscape.SceneComponents;
using MelodyEscape.Drawing;

namespace MelodyEscape.Drawing.GUI
{
    public class GUIMusicLoadErrorInfo : GUIItem
    {
        /// <summary>
        /// The constructor's label with ": " appended, used as the title text.
        /// </summary>
        String Label;

        public TextItem MenuTitleTextItem;

        public CompositeLabelledText FileNameTextItem;
        public CompositeLabelledText ErrorTitleTextItem;

        public Vector2 Size = new Vector2(300, 600);
        public float Height = 400;

        public GUIMusicLoadErrorInfo(String label, Vector2 size)
        {
            IsEnabled = false;
            IsConfirmable = false;
            Name = label;
            Label = label + ": ";
            Size = size;
            // The drawn box and the text width limit in SetItemText both come from this size.
            BoundingRectSize = Size;
        }

        public override void Load(IceScene scene)
        {
            MenuTitleTextItem = scene.CreateCopy<TextItem>("GUIMenuTitle");
            MenuTitleTextItem.Layer = Layer;
            MenuTitleTextItem.Text = Label;
            scene.RegisterSceneItemNow(MenuTitleTextItem);

            FileNameTextItem = new CompositeLabelledText(scene.CreateCopy<CompositeEntity>("GUIMusicInfoText"), "Filename");
            ErrorTitleTextItem = new CompositeLabelledText(scene.CreateCopy<CompositeEntity>("GUIMusicInfoText"), "Error message");

            scene.RegisterSceneItemNow(FileNameTextItem.CompositeEntity);
            scene.RegisterSceneItemNow(ErrorTitleTextItem.CompositeEntity);

            Idle(); //Make sure all the stuff is in their initial state...

            base.Load(scene);
        }

        public override void SetPosition(Vector2 position)
        {
            base.SetPosition(position);

            // The title sits at the box's top-left corner, nudged 2 left and 4 up; the two rows
            // sit 20 and 80 below Position.
            MenuTitleTextItem.Position = Position - GetAbsolutePivot(true) + new Vector2(-2f, -4f);

            FileNameTextItem.CompositeEntity.Position = Position + new Vector2(10f, 20f);
            ErrorTitleTextItem.CompositeEntity.Position = Position + new Vector2(10f, 80f);
        }

        public override void HandleInput()
        {
            base.HandleInput();
        }

        /// <summary>
        /// The title, the box and the text rows fade together.
        /// </summary>
        public override void Update(float elapsed)
        {
            // The title takes the item's full opacity.
            MenuTitleTextItem.Visible = Visible;
            MenuTitleTextItem.Opacity = Opacity;

            FileNameTextItem.CompositeEntity.Visible = Visible;
            ErrorTitleTextItem.CompositeEntity.Visible = Visible;

            FileNameTextItem.CompositeEntity.Opacity = Opacity;
            ErrorTitleTextItem.CompositeEntity.Opacity = Opacity;

            base.Update(elapsed);
        }

        public void OnUpdateColors()
        {
            MenuTitleTextItem.Tint = ParentMenu.TextColor;
            FileNameTextItem.SetColor(ParentMenu.TextColor);
            ErrorTitleTextItem.SetColor(ParentMenu.TextColor);
            (ErrorTitleTextItem.TextItem).Tint = ParentMenu.SpecialColor;
        }

        /// <summary>
        /// Limits the text through MaxWidthAutoScale to the box width minus 10 on each side, so a
        /// 300-wide box allows 280. The text is not truncated here.
        /// </summary>
        public void SetItemText(TextItem textItem, String text)
        {
            textItem.MaxWidthAutoScale = BoundingRectSize.X - (10*2);
            textItem.Text = text;
        }

        public override void Draw(float elapsed)
        {
            if (Visible)
            {
                Vector2 pivot = GetAbsolutePivot(true);

                Color fillColor = ParentMenu.FillColor;
                Color lineColor = ParentMenu.LineColor;

                // Alpha is scaled only below full opacity; an alpha of 200 at Opacity 128 becomes
                // 100.
                if (Opacity != 255)
                {
                    fillColor.A = (byte)(fillColor.A * (Opacity/255f));
                    lineColor.A = (byte)(lineColor.A * (Opacity / 255f));
                }

                Vector2 realPos = Position - pivot;

                DrawingManager.DrawFilledRectangle(Layer, realPos, BoundingRectSize, fillColor);
                DrawingManager.DrawRectangleOutline(Layer, realPos, BoundingRectSize, 2, lineColor, true);
            }

            base.Draw(elapsed);
        }
    }
}

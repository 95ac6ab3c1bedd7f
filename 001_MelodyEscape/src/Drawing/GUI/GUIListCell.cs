/*
 * Base row of a GUIScrollList. It stores which item it shows (-1 when empty), its hover, selection
 * and visibility flags, and its screen bounds, and it draws a hover highlight. GUITextCell
 * overrides these virtual methods and calls the base versions, so the flags stay in step with the
 * drawn text.
 */
using MelodyEngine;
using MelodyEngine.Drawing;
using MelodyEngine.SceneItems;
using Microsoft.Xna.Framework;

namespace MelodyEscape.Drawing.GUI
{
    public class GUIListCell
    {
        public GUIScrollList ParentList;

        public Vector2 Size;
        public int ItemID;

        public bool IsVisible;
        public bool IsHovered;
        public bool IsSelected;

        public Vector2 Position;
        public Rectangle Bounds;

        public Color LineColor;
        public Color FillColor;

        public GUIListCell(GUIScrollList list)
        {
            this.ParentList = list;
            // -1 marks a row that shows no item. Hide resets the row to this value.
            this.ItemID = -1;
            this.Size = new Vector2(20, 30);
            IsVisible = false;
            IsSelected = false;
            IsHovered = false;

            // Position is still zero here, so these bounds sit at the origin until SetPosition
            // recomputes them.
            this.Bounds = new Rectangle((int)Position.X, (int)Position.Y, (int)Size.X, (int)Size.Y);
        }

        public virtual void UpdateColors()
        {
            LineColor = ParentList.ParentMenu.LineColor;
            FillColor = ParentList.ParentMenu.FillColor;
        }

        public virtual void Show()
        {
            IsVisible = true;
        }

        public virtual void Hide()
        {
            ItemID = -1;
            IsVisible = false;
        }

        public virtual void Hover()
        {
            IsHovered = true;
        }

        public virtual void UnHover()
        {
            IsHovered = false;
        }

        public virtual void Select()
        {
            IsSelected = true;
        }

        public virtual void UnSelect()
        {
            IsSelected = false;
        }

        public virtual void SetPosition(Vector2 position)
        {
            this.Position = position;
            int xMargin = 2;
            // Insets the bounds 2 pixels on each side horizontally. For example, a 20x30 cell at
            // (100,50) gets the rectangle (102,50,16,30).
            Bounds = new Rectangle((int)Position.X + xMargin, (int)Position.Y, (int)Size.X - (xMargin * 2), (int)Size.Y);
        }

        public virtual void SetValue(int itemID, string text)
        {
            this.ItemID = itemID;
        }

        public virtual void Update()
        {

        }

        public virtual void Draw()
        {
            // The highlight appears only when the row is hovered and the list is both fully
            // visible and selected. The colors come from UpdateColors, so until that runs both
            // colors are transparent black.
            if (IsHovered && ParentList.FadeStatus == MenuFadeStatus.Visible && ParentList.IsSelected)
            {
                Vector2 bounds = new Vector2(Bounds.X, Bounds.Y);
                Vector2 size = new Vector2(Bounds.Width, Bounds.Height);
                DrawingManager.DrawRectangleOutline(ParentList.Layer, bounds, size, 1, LineColor, false);
                DrawingManager.DrawFilledRectangle(ParentList.Layer, bounds, size, FillColor);
            }
        }
    }
}

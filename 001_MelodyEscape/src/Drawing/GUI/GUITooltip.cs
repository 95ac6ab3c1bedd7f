using MelodyEngine;
using MelodyEngine.SceneItems;
using Microsoft.Xna.Framework;

using D = MelodyEngine.Drawing.DrawingManager;

namespace MelodyEscape.Drawing.GUI
{
    /// <summary>
    /// A framed line of help text shown above a menu for the selected item. It fades in on Show and
    /// out on Hide, and follows the menu's colours and opacity.
    /// </summary>
    public class GUITooltip : SceneItem
    {
        public GUIMenu ParentMenu;

        /// <summary>
        /// Top-left corner of the frame; the menu places it above itself.
        /// </summary>
        public Vector2 AnchorPosition;

        public MenuFadeStatus FadeStatus;
        public IceCounter FadeOutCounter = new IceCounter(6f);
        public IceCounter FadeInCounter = new IceCounter(12f);

        public TextItem TextItem;

        private Vector2 textMargin = new Vector2(10, 8);

        /// <summary>
        /// 0 while hidden, 1 while fully shown; the menu resets Opacity every update, so the drawn
        /// opacity is the menu's scaled by this.
        /// </summary>
        private float fadeFactor;

        public GUITooltip(GUIMenu parentMenu, Vector2 size) : base()
        {
            ParentMenu = parentMenu;
            Layer = parentMenu.Layer;
            Pivot = new Vector2(0, 0);
            BoundingRectSize = size;
            FadeStatus = MenuFadeStatus.Hidden;
        }

        public override void OnRegister()
        {
            base.OnRegister();

            TextItem = SceneParent.CreateCopy<TextItem>("GUIListText");
            TextItem.Pivot = new Vector2(0, 0);
            TextItem.Scale = new Vector2(0.66f);
            TextItem.Layer = Layer;
            TextItem.Text = "";
            SceneParent.RegisterSceneItemNow(TextItem);

            SetColor();
        }

        public void Show(string text)
        {
            TextItem.Text = text;

            if (FadeStatus != MenuFadeStatus.Visible)
            {
                FadeStatus = MenuFadeStatus.FadingIn;
                FadeInCounter.Reset();
            }
        }

        public void Hide()
        {
            if (FadeStatus == MenuFadeStatus.Visible || FadeStatus == MenuFadeStatus.FadingIn)
            {
                FadeStatus = MenuFadeStatus.FadingOut;
                FadeOutCounter.Reset();
            }
        }

        public void SetColor()
        {
            if (TextItem != null)
                TextItem.Tint = ParentMenu.TextColor;
        }

        public override void Update(float elapsed)
        {
            if (FadeStatus == MenuFadeStatus.FadingIn)
            {
                if (FadeInCounter.Decrement())
                {
                    FadeStatus = MenuFadeStatus.Visible;
                }

                fadeFactor = FadeInCounter.GetLerpProgress();
            }
            else if (FadeStatus == MenuFadeStatus.FadingOut)
            {
                if (FadeOutCounter.Decrement())
                {
                    FadeStatus = MenuFadeStatus.Hidden;
                }

                fadeFactor = 1f - FadeOutCounter.GetLerpProgress();
            }
            else
            {
                fadeFactor = FadeStatus == MenuFadeStatus.Visible ? 1f : 0f;
            }

            Position = AnchorPosition;
            Opacity = GetDrawOpacity();

            if (TextItem != null)
            {
                TextItem.Position = AnchorPosition + textMargin;
                TextItem.Visible = Visible && FadeStatus != MenuFadeStatus.Hidden;
                TextItem.Opacity = GetDrawOpacity();
            }

            base.Update(elapsed);
        }

        private byte GetDrawOpacity()
        {
            return (byte)(ParentMenu.Opacity * fadeFactor);
        }

        public override void Draw(float elapsed)
        {
            if (FadeStatus != MenuFadeStatus.Hidden)
            {
                float opacity = GetDrawOpacity() / 255f;

                Color fillColor = ParentMenu.FillColor;
                Color lineColor = ParentMenu.LineColor;
                fillColor.A = (byte)(fillColor.A * opacity);
                lineColor.A = (byte)(lineColor.A * opacity);

                D.DrawFilledRectangle(Layer, AnchorPosition, BoundingRectSize, fillColor);
                D.DrawRectangleOutline(Layer, AnchorPosition, BoundingRectSize, 2, lineColor, false);
            }

            base.Draw(elapsed);
        }
    }
}

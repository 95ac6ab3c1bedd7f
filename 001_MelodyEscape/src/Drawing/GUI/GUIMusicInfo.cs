/*
 * Shows the details of the selected song in a menu: title, artist, duration, best score, a hearts
 * score and a favorite toggle. Load copies named template items from the scene and registers them,
 * so it must run before SetPosition, Update, OnUpdateColors or HandleMouseInput touch those
 * children. SetPosition lays the children out relative to the item's position. Each Update copies
 * Visible and Opacity into the children, and OnUpdateColors copies the parent menu's colors into
 * them. HandleMouseInput tracks whether the favorite icon is hovered and, on a left click, calls
 * back into MusicSelectionMenuComponent.ToggleFavorite.
 */
using System;
using System.Linq;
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
    public class GUIMusicInfo : GUIItem
    {
        /// <summary>
        /// The constructor's label with ": " appended; it becomes the title text in Load.
        /// </summary>
        String Label;

        public MusicSelectionMenuComponent MusicSelectionMenuComponent;

        public TextItem MenuTitleTextItem;

        public CompositeLabelledText TagTitleTextItem;
        public CompositeLabelledText TagArtistTextItem;

        public CompositeLabelledText DurationTextItem;
        public CompositeLabelledText BestScoreTextItem;

        public CompositeEntity HeartsScore;
        public bool ShowHeartsScore;

        public Sprite FavoriteIconYes;
        public Sprite FavoriteIconNo;
        public Sprite FavoriteIconTooltipIcon;
        public CompositeEntity FavoriteToggleEntity;

        public bool IsFavorite;

        /// <summary>
        /// Bank keys of the hearts-score sprites that OnUpdateColors tints with SpecialColor
        /// instead of TextColor.
        /// </summary>
        public static String[] SpecialHeartStrings = new String[] { "1p", "2p", "3p", "4p", "5p" };

        /// <summary>
        /// Replaced by the constructor argument; its width limits SetItemText and places the
        /// favorite icons.
        /// </summary>
        public Vector2 Size = new Vector2(300, 600);
        public float Height = 400;

        /// <summary>
        /// Written by HandleMouseInput and read by Update to brighten the favorite icons.
        /// </summary>
        private bool isFavoriteIconHovered = false;

        public GUIMusicInfo(String label, Vector2 size, MusicSelectionMenuComponent parentComp)
        {
            IsEnabled = false;
            IsConfirmable = false;
            Name = label;
            Label = label + ": ";
            Size = size;
            // The drawn box takes the same size, so Draw and the truncation in SetItemText share
            // one width.
            BoundingRectSize = Size;
            MusicSelectionMenuComponent = parentComp;
        }

        public override void Load(IceScene scene)
        {
            // Each child is a copy of a named template, put on this item's layer and registered
            // with the scene straight away.
            FavoriteToggleEntity = scene.CreateCopy<CompositeEntity>("GUIMenuFavText");
            FavoriteToggleEntity.Layer = Layer;
            FavoriteIconTooltipIcon = FavoriteToggleEntity.SceneItemBank["icon"] as Sprite;
            scene.RegisterSceneItemNow(FavoriteToggleEntity);

            FavoriteIconYes = scene.CreateCopy<Sprite>("FavoriteIconYes");
            FavoriteIconYes.Layer = Layer;
            scene.RegisterSceneItemNow(FavoriteIconYes);

            FavoriteIconNo = scene.CreateCopy<Sprite>("FavoriteIconNo");
            FavoriteIconNo.Layer = Layer;
            scene.RegisterSceneItemNow(FavoriteIconNo);

            MenuTitleTextItem = scene.CreateCopy<TextItem>("GUIMenuTitle");
            MenuTitleTextItem.Layer = Layer;
            MenuTitleTextItem.Text = Label;
            scene.RegisterSceneItemNow(MenuTitleTextItem);

            TagTitleTextItem = new CompositeLabelledText(scene.CreateCopy<CompositeEntity>("GUIMusicInfoText"), "Title");
            TagArtistTextItem = new CompositeLabelledText(scene.CreateCopy<CompositeEntity>("GUIMusicInfoText"), "Artist");

            DurationTextItem = new CompositeLabelledText(scene.CreateCopy<CompositeEntity>("GUIMusicInfoText"), "Duration");
            BestScoreTextItem = new CompositeLabelledText(scene.CreateCopy<CompositeEntity>("GUIMusicInfoText"), "Best Score");

            HeartsScore = scene.CreateCopy<CompositeEntity>("GUIHeartsScore");

            scene.RegisterSceneItemNow(TagTitleTextItem.CompositeEntity);
            scene.RegisterSceneItemNow(TagArtistTextItem.CompositeEntity);

            scene.RegisterSceneItemNow(DurationTextItem.CompositeEntity);
            scene.RegisterSceneItemNow(BestScoreTextItem.CompositeEntity);

            scene.RegisterSceneItemNow(HeartsScore);

            Idle(); //Make sure all the stuff is in their initial state...

            base.Load(scene);
        }

        public override void SetPosition(Vector2 position)
        {
            base.SetPosition(position);

            // The title sits at the box's top-left corner (position minus pivot), nudged 2 left
            // and 4 up.
            MenuTitleTextItem.Position = Position - GetAbsolutePivot(true) + new Vector2(-2f, -4f);

            // Text rows are 60 apart below Position: 20, 80, 140, 200, then the hearts score at
            // 260.
            TagTitleTextItem.CompositeEntity.Position = Position + new Vector2(10f, 20f);
            TagArtistTextItem.CompositeEntity.Position = Position + new Vector2(10f, 80f);

            DurationTextItem.CompositeEntity.Position = Position + new Vector2(10f, 140f);
            BestScoreTextItem.CompositeEntity.Position = Position + new Vector2(10f, 200f);

            HeartsScore.Position = Position + new Vector2(19f, 260f);

            // The yes and no icons share one spot 26 in from the right edge; Update shows only one
            // of them at a time.
            FavoriteIconYes.Position = Position + new Vector2(Size.X - 26, -2);
            FavoriteIconNo.Position = FavoriteIconYes.Position;
            FavoriteToggleEntity.Position = Position + new Vector2(Size.X - 130, -13);
        }

        /// <summary>
        /// Resets the hover flag on every call, so hover only counts while the game window is
        /// active and the item is visible. The hit test uses FavoriteIconYes for both states, which
        /// is valid because both icons share a position.
        /// </summary>
        public void HandleMouseInput()
        {
            Point mousePos = MGame.Instance.CurrentRelativeMousePos;
            isFavoriteIconHovered = false;

            if (MGame.Instance.IsActive && Visible && MelodyEngine.IceMath.IsPointInsideRectangle(mousePos, FavoriteIconYes.BoundingRect))
            {
                isFavoriteIconHovered = true;
            }

            if (isFavoriteIconHovered && InputCore.IsLeftMouseClicked())
            {
                MusicSelectionMenuComponent.ToggleFavorite();
            }
        }

        public override void HandleInput()
        {
            base.HandleInput();
        }

        /// <summary>
        /// Fits text to the box width. With Size.X 300, maxWidth is 300 - 20 = 280 and allowedWidth
        /// is 280 - 10.5 = 269.5. Text up to 280 wide is kept whole. Wider text loses one character
        /// at a time until it measures 269.5 or less, or one character is left, and then "..." is
        /// appended. The 10.5 margin is the only room left for that ellipsis, which is not
        /// measured.
        /// </summary>
        public void SetItemText(TextItem textItem, String text)
        {
            float pad = 10f; //The container rectangle's padding
            float margin = 10.5f; //The max width distance from the padding of the container
            float maxWidth = Size.X - (pad * 2);
            float allowedWidth = maxWidth - margin;

            // The measurement uses the item's font and horizontal scale, so the limits apply to
            // drawn width, not character count.
            float width = textItem.Font.Font.MeasureString(text).X * textItem.Scale.X;
            if (width > maxWidth)
            {
                while (width > allowedWidth && text.Length > 1)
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
            MenuTitleTextItem.Visible = Visible;

            TagTitleTextItem.CompositeEntity.Visible = Visible;
            TagArtistTextItem.CompositeEntity.Visible = Visible;

            DurationTextItem.CompositeEntity.Visible = Visible;
            BestScoreTextItem.CompositeEntity.Visible = Visible;

            // The hearts score is shown only when ShowHeartsScore is set as well as Visible.
            HeartsScore.Visible = (Visible && ShowHeartsScore);

            FavoriteIconYes.Visible = (Visible && IsFavorite);
            FavoriteIconNo.Visible = (Visible && !IsFavorite);

            FavoriteToggleEntity.Visible = Visible;
            // SourceRectangle must already hold a value, or reading .Value throws. Only X changes:
            // frame 0 is used with a gamepad and 19 otherwise.
            Rectangle indicatorIconSourceRect = FavoriteIconTooltipIcon.SourceRectangle.Value;
            indicatorIconSourceRect.X = (MGame.Instance.IsUsingGamePad) ? 0 : 19;
            FavoriteIconTooltipIcon.SourceRectangle = indicatorIconSourceRect;

            // The title is capped at 192 and scaled by the item's opacity; at Opacity 128 that
            // gives 192 * 128 / 255, about 96.
            MenuTitleTextItem.Opacity = (byte)(192 * (Opacity/255f));

            TagTitleTextItem.CompositeEntity.Opacity = Opacity;
            TagArtistTextItem.CompositeEntity.Opacity = Opacity;
                                
            DurationTextItem.CompositeEntity.Opacity = Opacity;
            BestScoreTextItem.CompositeEntity.Opacity = Opacity;                 

            HeartsScore.Opacity = Opacity;

            // Hovering raises the yes icon from 220 to 255 and the no icon from 64 to 192, both
            // scaled by the item's opacity.
            FavoriteIconYes.Opacity = (byte)(((isFavoriteIconHovered) ? 255 : 220) * (Opacity / 255f));
            FavoriteIconNo.Opacity = (byte)(((isFavoriteIconHovered) ? 192 : 64) * (Opacity / 255f));
            FavoriteToggleEntity.Opacity = (byte)(192 * (Opacity / 255f));

            base.Update(elapsed);
        }

        /// <summary>
        /// The hearts score is first tinted wholly with TextColor; the loop after it re-tints the
        /// special hearts, so the two steps must stay in this order.
        /// </summary>
        public void OnUpdateColors()
        {
            ((FavoriteToggleEntity.SceneItemBank["text"]) as TextItem).Tint = ParentMenu.TextColor;
            FavoriteIconYes.Tint = ParentMenu.SpecialColor;
            FavoriteIconNo.Tint = ParentMenu.TextColor;

            MenuTitleTextItem.Tint = ParentMenu.TextColor;
            TagTitleTextItem.SetColor(ParentMenu.TextColor);
            TagArtistTextItem.SetColor(ParentMenu.TextColor);

            DurationTextItem.SetColor(ParentMenu.TextColor);
            BestScoreTextItem.SetColor(ParentMenu.TextColor);

            Utils.SetComposityEntityColor(HeartsScore, ParentMenu.TextColor);
            for (int i = 0; i < SpecialHeartStrings.Length; i++)
            {
                (HeartsScore.SceneItemBank[SpecialHeartStrings[i]] as Sprite).Tint = ParentMenu.SpecialColor;
            }
        }

        /// <summary>
        /// Fill and outline alpha are scaled only when the item is not fully opaque; a fill alpha
        /// of 200 at Opacity 128 becomes 100. The box spans BoundingRectSize from Position minus
        /// the pivot. base.Draw runs even when the item is hidden.
        /// </summary>
        public override void Draw(float elapsed)
        {
            if (Visible)
            {
                Vector2 pivot = GetAbsolutePivot(true);

                Color fillColor = ParentMenu.FillColor;
                Color lineColor = ParentMenu.LineColor;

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

/*
 * A non-interactive panel that reports an upload in progress. It holds a title, an "Upload Status"
 * line, a "Result" line, a progress bar made from four weighted stage values, and an external
 * spinner entity. Load creates and registers the text items, so it must run before SetPosition,
 * Update, Draw or OnUpdateColors, all of which touch them. A typical run calls ResetState
 * (progress zeroed, spinner shown), then writes StatesProgress and calls SetStatus as stages
 * advance, and ends with ShowResult, which hides the spinner and reveals the result line. Colors
 * come from ParentMenu each time they are applied.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

using MelodyEngine;
using MelodyEngine.Drawing;
using MelodyEngine.SceneItems;
using MelodyEngine.Input;

namespace MelodyEscape.Drawing.GUI
{
    public class GUIModUploadInfo : GUIItem
    {
        private String Label = null;
        public TextItem MenuTitleTextItem = null;
        public CompositeLabelledText TagStatusTextItem = null;
        public CompositeLabelledText TagResultTextItem = null;
        public bool IsResultVisible = false;
        public bool IsErrorState = false;

        public Vector2 Size = new Vector2(300, 600);
        public float Height = 400;

        /// <summary>
        /// Each entry is a stage's completion from 0 to 1. Draw multiplies each one by its weight
        /// in progressWeights, so the two arrays must keep the same length.
        /// </summary>
        public float[] StatesProgress = new float[4] { 0.0f, 0.0f, 0.0f, 0.0f };
        private float[] progressWeights = new float[] {
            1.0f / 4.0f, 1.0f / 4.0f, 1.0f / 4.0f, 1.0f / 4.0f
        };

        public CompositeEntity SpinEntity = null;

        /// <summary>
        /// The spinner is hidden right away and appears only after ResetState. Size also becomes
        /// the bounding rectangle, which Draw uses for the frame.
        /// </summary>
        public GUIModUploadInfo(String label, Vector2 size, CompositeEntity spinEntity)
        {
            IsEnabled = false;
            
            SpinEntity = spinEntity;
            SpinEntity.Visible = false;

            IsConfirmable = false;

            Name = label;
            Label = label + ": ";
            Size = size;
            BoundingRectSize = Size;
        }

        public override void Load(IceScene scene)
        {
            MenuTitleTextItem = scene.CreateCopy<TextItem>("GUIMenuTitle");
            MenuTitleTextItem.Layer = Layer;
            MenuTitleTextItem.Text = Label;
            scene.RegisterSceneItemNow(MenuTitleTextItem);

            TagStatusTextItem = new CompositeLabelledText(scene.CreateCopy<CompositeEntity>("GUIModInfoText"), "Upload Status");
            TagResultTextItem = new CompositeLabelledText(scene.CreateCopy<CompositeEntity>("GUIModInfoText"), "Result");

            scene.RegisterSceneItemNow(TagStatusTextItem.CompositeEntity);
            scene.RegisterSceneItemNow(TagResultTextItem.CompositeEntity);

            Idle();

            base.Load(scene);
        }

        public override void SetPosition(Vector2 position)
        {
            base.SetPosition(position);
            // The title is placed relative to the panel's top-left corner (Position minus pivot).
            // The two info blocks are offset from Position itself, 110 pixels apart vertically.
            MenuTitleTextItem.Position = Position - GetAbsolutePivot(true) + new Vector2(-2.0f, -4.0f);
            TagStatusTextItem.CompositeEntity.Position = Position + new Vector2(10, 20);
            TagResultTextItem.CompositeEntity.Position = Position + new Vector2(10, 130);
        }

        public override void HandleInput()
        {
            base.HandleInput();
        }

        /// <summary>
        /// Error results are tinted with the menu's normal text color, and successful results with
        /// its special color. This does not set IsErrorState, so the progress bar keeps its value
        /// unless the caller changes that flag.
        /// </summary>
        public void ShowResult(string result, bool isError)
        {
            IsResultVisible = true;
            TagResultTextItem.TextItem.Text = result;
            Color c = ParentMenu.SpecialColor;
            if (isError == true) c = ParentMenu.TextColor;
            TagResultTextItem.TextItem.Tint = c;

            SpinEntity.Visible = false;
        }

        public void HideResult()
        {
            IsResultVisible = false;
        }

        public void SetStatus(string status)
        {
            SetItemText(TagStatusTextItem.TextItem, status);
        }

        /// <summary>
        /// Clears the result and the error flag, zeroes every stage and shows the spinner, ready
        /// for a new upload.
        /// </summary>
        public void ResetState()
        {
            HideResult();
            IsErrorState= false;
            for(int i=0; i<StatesProgress.Length; i++)
            {
                StatesProgress[i] = 0;
            }
            SpinEntity.Visible = true;
        }

        /// <summary>
        /// The text box is the width minus 10-pixel margins on each side. If the measured text is
        /// wider, characters are dropped from the end until it fits a further 10.5 pixels narrower,
        /// leaving room for the "...". For example, with Size.X 300 the box is 280 and the limit
        /// 269.5: a 275-pixel string is kept whole, while a 290-pixel one is trimmed below 269.5
        /// and suffixed. At least one character always remains before the ellipsis.
        /// </summary>
        public void SetItemText(TextItem textItem, String text)
        {
            float textMargin = 10;
            float cursorMargin = 0.5f * 21;
            float textBoxWidth = Size.X - textMargin * 2; // left and right margins
            float maxWidth = textBoxWidth - cursorMargin;
            float textWidth = textItem.Font.Font.MeasureString(text).X * textItem.Scale.X;
            if (textWidth > textBoxWidth)
            {
                while (textWidth > maxWidth && text.Length > 1)
                {
                    text = text.Substring(0, text.Length - 1);
                    textWidth = textItem.Font.Font.MeasureString(text).X * textItem.Scale.X;
                }
                text += "...";
            }
            textItem.Text = text;
        }

        public override void Update(float elapsed)
        {
            // Visibility and opacity are pushed to the child items every frame, so Visible,
            // Opacity and IsResultVisible can be changed at any time. The result line shows only
            // while IsResultVisible is set.
            MenuTitleTextItem.Visible = Visible;
            TagStatusTextItem.CompositeEntity.Visible = Visible;
            TagResultTextItem.CompositeEntity.Visible = Visible && IsResultVisible;

            // The title stays at three quarters of the panel's opacity (192/255), for example 255
            // gives 192 and 128 gives 96.
            MenuTitleTextItem.Opacity = (byte)(192.0f * (Opacity / 255.0f));
            TagStatusTextItem.CompositeEntity.Opacity = Opacity;
            TagResultTextItem.CompositeEntity.Opacity = Opacity;

            base.Update(elapsed);
        }

        public void OnUpdateColors()
        {
            MenuTitleTextItem.Tint = ParentMenu.TextColor;
            TagStatusTextItem.SetColor(ParentMenu.TextColor);
            TagResultTextItem.SetColor(ParentMenu.TextColor);
        }

        public override void Draw(float elapsed)
        {
            if (Visible == true)
            {
                Vector2 pivot = GetAbsolutePivot(true);
                Color fillColor = ParentMenu.FillColor;
                Color specialColor = ParentMenu.SpecialColor;
                Color lineColor = ParentMenu.LineColor;
                if (Opacity != 255)
                {
                    // Only the fill and line alphas are scaled by the panel opacity, and the
                    // special color used for the progress fill keeps its own alpha.
                    fillColor.A = (byte)((float)fillColor.A * (Opacity / 255.0f));
                    lineColor.A = (byte)((float)lineColor.A * (Opacity / 255.0f));
                }

                Vector2 pos = Position - pivot;
                Vector2 size = BoundingRectSize;

                DrawingManager.DrawFilledRectangle(Layer, pos, size, fillColor);
                DrawingManager.DrawRectangleOutline(Layer, pos, size, 2, lineColor, true);

                // The overall progress is the weighted sum of the stages, each weighted 1/4. For
                // example, stages 1, 1, 0.5 and 0 give 0.625, which fills 62.5% of a bar (Size.X -
                // 20) wide. In the error state the bar is drawn empty.
                float mainProgress = 0.0f;
                for(int i =0; i < StatesProgress.Length; i++)
                {
                    mainProgress += StatesProgress[i] * progressWeights[i];
                }
                if (IsErrorState == true) mainProgress = 0.0f;

                Vector2 progressSize = new Vector2(Size.X - 20, 24);
                Vector2 progressSizeMain = progressSize;
                progressSizeMain.X *= mainProgress;

                Vector2 progressPos = pos + new Vector2(10, 80);
                
                DrawingManager.DrawFilledRectangle(Layer, progressPos, progressSize, fillColor);
                DrawingManager.DrawFilledRectangle(Layer, progressPos, progressSizeMain, specialColor);
                DrawingManager.DrawRectangleOutline(Layer, progressPos, progressSize, 2, lineColor, true);
            }

            base.Draw(elapsed);
        }
    }
}

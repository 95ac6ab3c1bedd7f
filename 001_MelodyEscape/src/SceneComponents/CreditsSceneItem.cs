/*
 * One credits section: a heading and a list of contributor names, each a TextItem copied from
 * scene templates when this item is registered. SetPosition lays them out downward from a given
 * top-left corner. It indents the names under the heading and moves long lists into a second
 * column. It returns the largest y reached, so the caller can stack the next section beneath.
 */
using System;
using MelodyEngine.SceneItems;
using Microsoft.Xna.Framework;
using MelodyEngine;
using MelodyEngine.Input;
namespace MelodyEscape.SceneComponents
{
    public class CreditsSceneItem : SceneItem
    {
        public string Label;
        public string[] Contributors;
        public TextItem LabelTextItem;
        public TextItem[] ContributorsTextItems;
        public Sprite Sprite;

        /// <summary>
        /// Sprite starts null, so SetPosition skips it unless it is assigned later.
        /// </summary>
        public CreditsSceneItem(string label, string[] contributors)
        {
            Name = "CreditsSceneItem" + label;
            this.Label = label;
            this.Contributors = contributors;
            this.Sprite = null;
        }

        /// <summary>
        /// SceneParent must be set, because the text items are created through it. An empty label
        /// skips the heading, and a null or empty contributor list skips the names.
        /// </summary>
        public override void OnRegister()
        {
            if (!String.IsNullOrEmpty(Label))
            {
                LabelTextItem = CreateLabelTextItem(Label);
            }

            if (Contributors != null && Contributors.Length > 0)
            {
                this.ContributorsTextItems = new TextItem[this.Contributors.Length];

                for (int i = 0; i < Contributors.Length; i++)
                {
                    this.ContributorsTextItems[i] = CreateContributorTextItem(Contributors[i]);
                }
            }
            base.OnRegister();
        }

        /// <summary>
        /// Use topLeftPos as the position where the top left of this element should go.
        /// </summary>
        /// <param name="topLeftPos">This'll be used as the top - left position of this element.</param>
        /// <returns>Height of this element.</returns>
        public float SetPosition(Vector2 topLeftPos)
        {
            // After the name at index splitAt (the seventh), the position moves 400 to the right
            // and back up seven rows of that name's height. This starts a second column level with
            // the first name, so 13 names split 7 and 6. The return value is an absolute y, not a
            // difference.
            int splitAt = 6;
            // Stays -9999 if the section has no heading, names or sprite.
            float highestPoint = -9999;
            if (this.LabelTextItem != null)
            {
                this.LabelTextItem.Position = topLeftPos;
                // Names are indented 40 pixels from the heading, and every row adds a 4-pixel gap.
                topLeftPos.X += 40;


                topLeftPos.Y += this.LabelTextItem.BoundingRectSize.Y + 4;
                highestPoint = Math.Max(highestPoint, topLeftPos.Y);
            }

            if (this.ContributorsTextItems != null && this.ContributorsTextItems.Length > 0)
            {
                for (int i = 0; i < this.ContributorsTextItems.Length; i++)
                {
                    this.ContributorsTextItems[i].Position = topLeftPos;

                    topLeftPos.Y += this.ContributorsTextItems[i].BoundingRectSize.Y + 4;
                    highestPoint = Math.Max(highestPoint, topLeftPos.Y);

                    if (i == splitAt)
                    {
                        topLeftPos += new Vector2(400, -(this.ContributorsTextItems[i].BoundingRectSize.Y + 4) * (splitAt + 1));
                    }
                }
            }

            if (this.Sprite != null)
            {
                this.Sprite.Position = topLeftPos;
                topLeftPos.Y += this.Sprite.BoundingRect.Height;
                highestPoint = Math.Max(highestPoint, topLeftPos.Y);
            }

            return highestPoint;
        }

        TextItem CreateLabelTextItem(string label)
        {
            // Built from the "CreditLabel" template; contributor names use "CreditContributor".
            TextItem textItem = this.SceneParent.CreateCopy<TextItem>("CreditLabel");
            textItem.Text = label;

            this.SceneParent.RegisterSceneItem(textItem);

            return textItem;
        }

        TextItem CreateContributorTextItem(string text)
        {
            TextItem textItem = this.SceneParent.CreateCopy<TextItem>("CreditContributor");
            textItem.Text = text;
            this.SceneParent.RegisterSceneItem(textItem);

            return textItem;
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);
        }
    }
}

/*
 * A menu control that shows a label and one value from a list of strings. The value is stepped
 * with the left and right keys, the gamepad d-pad or thumbstick, or clicks on two arrow hit areas.
 * Load creates two arrow sprites and two text items in the scene and works out where the
 * arrows-and-value block sits and how wide it is. SetPosition places those children and the click
 * rectangles from that layout, so Load must run first. Every change of selection goes through
 * SelectItem, and Update scales each child's opacity by a modifier that Select, UnSelect and Idle
 * set.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MelodyEngine.SceneItems;
using MelodyEngine.Input;
using MelodyEngine;

namespace MelodyEscape.Drawing.GUI
{
    public class GUIArrowList : GUIItem
    {
        /// <summary>
        /// Shared ready-made lists in which the index carries the meaning. Index 0 is "No" or
        /// "Disabled" and index 1 is "Yes" or "Enabled". In the percentage list, index i shows i
        /// times 10 percent, so index 4 shows "40%".
        /// </summary>
        public static string[] BooleanTextArray = new string[] { "No", "Yes" };
        public static string[] EnabledDisabledTextArray = new string[] { "Disabled", "Enabled" };
        public static string[] PercentageTextArray = new string[] { "0%", "10%", "20%", "30%", "40%", "50%", "60%", "70%", "80%", "90%", "100%" };


        /// <summary>
        /// Raised only by SelectItem, after a valid index is applied. That includes the reset to
        /// item 0 done by UpdateItems, and reselecting the index that is already current.
        /// </summary>
        public EventHandler OnSelectedItemChanged;

        /// <summary>
        /// The setter is private, so the index changes only through SelectItem, which accepts only
        /// indices inside Items.
        /// </summary>
        public int SelectedItemID { get; private set; }
        public string[] Items;
        public float Width = 300;
        /// <summary>
        /// Index 0 is the left (previous) arrow and index 1 the right (next) arrow. ArrowAreas
        /// keeps the same order for its click rectangles.
        /// </summary>
        public Sprite[] ArrowSprites = new Sprite[2];
        private Rectangle[] ArrowAreas = new Rectangle[2];

        private string Label;
        public TextItem LabelTextItem;
        public TextItem TextItem;
        /// <summary>
        /// Width of the block holding both arrows and the value text; Load sets it.
        /// </summary>
        private float arrowsControlWidth;

        private float opacityModifier = 1;
        private float arrowWidth = 30;
        /// <summary>
        /// X offset of that block from the item's own position.
        /// </summary>
        private Vector2 arrowscontrolPosition = Vector2.Zero;

        /// <summary>
        /// -1 means the block is sized from the widest item text; any other value is the block
        /// width in pixels, placed flush right.
        /// </summary>
        public int FixedSize;

        /// <summary>
        /// Name keeps the raw label, while the shown label gets ": " appended.
        /// </summary>
        public GUIArrowList(string label, string[] items, int width, int useFixedSize = -1, string tooltipText = "")
        {
            IsConfirmable = false;
            Items = items;
            Name = label;
            Label = label + ": ";
            Width = width;
            FixedSize = useFixedSize;
            this.TooltipText = tooltipText;
        }

        /// <summary>
        /// Items must hold at least one entry, because Items[0] is read. Example with Width 300, a
        /// label 100 wide and two 30-pixel arrows, giving 140 of free text space. With FixedSize
        /// set, the block is FixedSize wide and starts at 300 - FixedSize. If the widest item is
        /// 140 or more, the text is scaled to 140 and the block starts at 100 with width 200. If
        /// the widest item is 80, there is no scaling, and the block is 140 wide starting at 100 +
        /// 60 = 160, ending exactly at 300.
        /// </summary>
        public override void Load(IceScene scene)
        {
            ArrowSprites[0] = scene.CreateCopy<Sprite>("GUIListArrowLeft");
            ArrowSprites[0].Layer = Layer;
            scene.RegisterSceneItemNow(ArrowSprites[0]);

            ArrowSprites[1] = scene.CreateCopy<Sprite>("GUIListArrowRight");
            ArrowSprites[1].Layer = Layer;
            scene.RegisterSceneItemNow(ArrowSprites[1]);

            LabelTextItem = scene.CreateCopy<TextItem>("GUIListText");
            LabelTextItem.Layer = Layer;
            LabelTextItem.Text = Label;
            LabelTextItem.Pivot = new Vector2(0, 0.5f);
            scene.RegisterSceneItemNow(LabelTextItem);

            TextItem = scene.CreateCopy<TextItem>("GUIListText");
            TextItem.Layer = Layer;
            // Only the shown text is set here; SelectedItemID is not touched.
            TextItem.Text = Items[0];
            scene.RegisterSceneItemNow(TextItem);

            this.BoundingRectSize = new Vector2(Width, TextItem.BoundingRectSize.Y - 10);

            // Measured with TextItem's font, so this must follow TextItem's creation.
            float maxItemTextSize = GetMaxItemTextSize();
            float maxAvailableTextSpace = (float)Width - LabelTextItem.BoundingRectSize.X - (arrowWidth * 2);

            float xOffset = 0;

            if (FixedSize != -1)
            {
                TextItem.MaxWidthAutoScale = FixedSize - (arrowWidth * 2);
                arrowsControlWidth = FixedSize;
                xOffset = this.Width - FixedSize;
                arrowscontrolPosition.X = xOffset;
            }
            else
            {
                if (maxItemTextSize >= maxAvailableTextSpace)
                {
                    TextItem.MaxWidthAutoScale = maxAvailableTextSpace;
                    arrowsControlWidth = this.Width - LabelTextItem.BoundingRectSize.X;
                    arrowscontrolPosition.X = LabelTextItem.BoundingRectSize.X;
                }
                else
                {
                    TextItem.MaxWidthAutoScale = 0;
                    arrowsControlWidth = (float)maxItemTextSize + (arrowWidth * 2);
                    xOffset = Width - LabelTextItem.BoundingRectSize.X - arrowsControlWidth;
                    arrowscontrolPosition.X = LabelTextItem.BoundingRectSize.X + xOffset;
                }
            }
            // Starts at half opacity, as an unselected item.
            Idle();
            base.Load(scene);
        }

        /// <summary>
        /// Returns the largest rendered width among the items in the value font, or 0 for an empty
        /// list.
        /// </summary>
        float GetMaxItemTextSize()
        {
            float maxSize = 0;
            for (int i = 0; i < Items.Length; i++)
            {
                maxSize = Math.Max(maxSize, this.TextItem.Font.Font.MeasureString(Items[i]).X);
            }
            return maxSize;
        }

        /// <summary>
        /// Selects index 0, which fires OnSelectedItemChanged. If newItems is empty, SelectItem
        /// does nothing and the old index and text remain.
        /// </summary>
        public void UpdateItems(string[] newItems)
        {
            this.Items = newItems;
            SelectItem(0);
        }

        public override void UpdateColors()
        {
            LabelTextItem.Tint = ParentMenu.TextColor;
            ArrowSprites[0].Tint = ParentMenu.TextColor;
            ArrowSprites[1].Tint = ParentMenu.TextColor;
            TextItem.Tint = ParentMenu.TextColor;
        }
        /// <summary>
        /// All children sit 9 pixels below Position. The left arrow goes at the block start, the
        /// right arrow at the item's right edge (Width), and the value text at the block's
        /// midpoint. The left hit area starts at the left sprite. The right hit area covers the
        /// arrowWidth pixels to the left of the right sprite's position. Both areas span the item's
        /// full bounding height.
        /// </summary>
        public override void SetPosition(Vector2 position)
        {
            base.SetPosition(position);

            LabelTextItem.Position = Position + new Vector2(0, 9);
            ArrowSprites[0].Position = Position + (arrowscontrolPosition + new Vector2(0, 9));
            ArrowSprites[1].Position = Position + new Vector2(Width, 9);
            TextItem.Position = Position + (arrowscontrolPosition + new Vector2(arrowsControlWidth / 2, 9));
            ArrowAreas[0].X = (int)ArrowSprites[0].Position.X;
            ArrowAreas[0].Y = BoundingRect.Y;
            ArrowAreas[1].X = (int)(ArrowSprites[1].Position.X - arrowWidth);
            ArrowAreas[1].Y = BoundingRect.Y;
            ArrowAreas[0].Width = (int)arrowWidth;
            ArrowAreas[1].Width = (int)arrowWidth;
            ArrowAreas[0].Height = BoundingRect.Height;
            ArrowAreas[1].Height = BoundingRect.Height;
        }

        /// <summary>
        /// Acts only while this item is selected. Left is checked before right, so pressing both in
        /// one frame steps back only. Keyboard and gamepad steps also cancel mouse input on the
        /// parent menu. A click outside both arrow areas changes nothing.
        /// </summary>
        public override void HandleInput()
        {
            if (!IsSelected)
                return;


            if (InputCore.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Left, Microsoft.Xna.Framework.PlayerIndex.One) || InputCore.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickLeft) || InputCore.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadLeft))
            {
                SelectPrevItem();
                ParentMenu.CancelMouseInput();
            }
            else if (InputCore.IsNewKeyPress(Microsoft.Xna.Framework.Input.Keys.Right, Microsoft.Xna.Framework.PlayerIndex.One) || InputCore.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.LeftThumbstickRight) || InputCore.IsNewButtonPress(Microsoft.Xna.Framework.Input.Buttons.DPadRight))
            {
                SelectNextItem();
                ParentMenu.CancelMouseInput();
            }
            else if (InputCore.IsLeftMouseClicked())
            {
                if (IceMath.IsPointInsideRectangle(MGame.Instance.CurrentRelativeMousePos, ArrowAreas[0]))
                {
                    SelectPrevItem();
                }
                else if (IceMath.IsPointInsideRectangle(MGame.Instance.CurrentRelativeMousePos, ArrowAreas[1]))
                {
                    SelectNextItem();
                }
            }
            base.HandleInput();
        }

        /// <summary>
        /// Out-of-range indices are ignored and raise no event.
        /// </summary>
        public void SelectItem(int itemID)
        {
            if (itemID >= 0 && itemID < Items.Length)
            {
                SelectedItemID = itemID;
                TextItem.Text = Items[itemID];
                if (OnSelectedItemChanged != null)
                    OnSelectedItemChanged(this, EventArgs.Empty);
            }
        }
        /// <summary>
        /// Wraps from the last item to 0, and treats a negative index as before the first item.
        /// Lists with fewer than two items never move.
        /// </summary>
        private void SelectNextItem()
        {
            if (Items.Length > 1)
            {
                if (SelectedItemID < 0 || SelectedItemID == Items.Length - 1)
                {
                    SelectItem(0);
                }
                else
                {
                    SelectItem(SelectedItemID + 1);
                }
            }
        }
        /// <summary>
        /// Wraps from 0 (or below) to the last item; for example, with 3 items, index 0 goes to 2.
        /// </summary>
        private void SelectPrevItem()
        {
            if (Items.Length > 1)
            {
                if (SelectedItemID <= 0)
                {
                    SelectItem(Items.Length - 1);
                }
                else
                {
                    SelectItem(SelectedItemID - 1);
                }
            }
        }

        /// <summary>
        /// Returns the first exact match, or -1 if there is none; SelectItem ignores -1.
        /// </summary>
        public int GetItemID(string itemText)
        {
            for (int i = 0; i < Items.Length; i++)
            {
                if (Items[i] == itemText)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The scaled value is cast to a byte, so an opacity of 200 on an unselected item gives
        /// 100.
        /// </summary>
        public override void Update(float elapsed)
        {
            base.Update(elapsed);
            byte opacity = (byte)((float)Opacity * opacityModifier);
            ArrowSprites[0].Opacity = opacity;
            ArrowSprites[1].Opacity = opacity;
            LabelTextItem.Opacity = opacity;
            TextItem.Opacity = opacity;
        }
        public override void Draw(float elapsed)
        {
            base.Draw(elapsed);
        }
        /// <summary>
        /// Selected items draw at full opacity, while UnSelect and Idle halve it, which makes the
        /// focused item stand out.
        /// </summary>
        public override void Select(bool isMouse)
        {
            opacityModifier = 1;
            base.Select(isMouse);
        }
        public override void UnSelect(bool isMouse)
        {
            opacityModifier = 0.5f;
            base.UnSelect(isMouse);
        }
        public override void Idle()
        {
            opacityModifier = 0.5f;
            base.Idle();
        }
    }
}

/*
 * Shows a fixed window of text cells over a longer array of string items, with keyboard, gamepad,
 * mouse wheel, arrow-click and drag-bar scrolling. Load creates the arrows, the title and a "No
 * items" notice, and builds as many cells as fit the height. SetPosition then lays out the cells
 * and fixes the scroll track geometry. SetTextCells stores Items and calls AssignCells, which
 * clamps the scroll index and writes each visible item's display text into a cell; every scroll
 * path ends in AssignCells. Navigation hovers cells, and confirmation or a click selects one,
 * raising CellSelected with that cell as sender.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyEngine.Drawing;
using MelodyEngine.Input;

using System.IO;

namespace MelodyEscape.Drawing.GUI
{
    public class GUIScrollList : GUIItem
    {
        /// <summary>
        /// Chooses how GetDisplayTextForItem turns an item into cell text: Text shows it unchanged,
        /// Files shows the file name, and Folder also maps the special folder tokens and playlists.
        /// </summary>
        public enum ScrollListType
        {
            Text,
            Folder,
            Files
        }

        public ScrollListType Type;

        private string Label;

        /// <summary>
        /// Cells are created by InitCells and reused. AssignCells decides which item each one
        /// shows, so a cell's index is its position in the visible window, not an item index.
        /// </summary>
        public List<GUIListCell> Cells = new List<GUIListCell>();

        /// <summary>
        /// Index 0 is the up arrow and index 1 the down arrow; their bounding rect heights set the
        /// length of the scroll track.
        /// </summary>
        public Sprite[] ArrowSprites = new Sprite[2];

        /// <summary>
        /// AssignCells and every scroll path read Items.Length, so set it through SetTextCells
        /// first; only HoverCell tests it for null.
        /// </summary>
        public string[] Items;

        /// <summary>
        /// Raised by SelectCell with the selected GUIListCell as sender and EventArgs.Empty.
        /// </summary>
        public EventHandler CellSelected;

        public TextItem TextItem;
        public TextItem NoItemText;

        /// <summary>
        /// Both IDs are positions in the visible window, and -1 means none. AssignCells resets the
        /// selection to -1 on every refresh.
        /// </summary>
        public int SelectedCellID { get; private set; }
        public int HoveredCellID { get; private set; }

        public Vector2 Size = new Vector2(300, 600);
        public float Height = 400;

        /// <summary>
        /// 1 while selected and 0.5 when unselected or idle; Update and Draw multiply the item's
        /// opacity by it.
        /// </summary>
        private float opacityModifier = 1f;

        /// <summary>
        /// Index of the item shown in cell 0. AssignCells keeps it between 0 and max(0,
        /// Items.Length − Cells.Count).
        /// </summary>
        int ScrollPosIndex;

        // List scroll widget
        public static float SCROLL_AREA_WIDTH = 24;

        /// <summary>
        /// Set by AssignCells. Each one dims its matching arrow when false, and when both are false
        /// the arrows, scroll track and bar are hidden.
        /// </summary>
        private bool scrollUpEnabled;
        private bool scrollDownEnabled;

        /// <summary>
        /// Highlighted means the pointer is over the bar or a drag is in progress. A left click
        /// while highlighted starts dragging, and releasing the left button ends it.
        /// </summary>
        private bool isScrollDragHighlighted;
        private bool isDragginScrollBar;

        /// <summary>
        /// scrollBarTopLeft is the top of the track, just under the up arrow. scrollBarPos is the
        /// bar's current top-left, which RefreshScrollSquarePos moves along the track.
        /// </summary>
        private Vector2 scrollBarPos = Vector2.Zero;
        private Vector2 scrollBarTopLeft = Vector2.Zero;
        private Vector2 scrollBarSize = Vector2.Zero;
        private Vector2 scrollAreaSize = Vector2.Zero;

        private float scrollBarMinSize = 16;
        private Color scrollBarColor = Color.White;

        /// <summary>
        /// Distance from the bar's top to the pointer when the hover began, so that a drag keeps
        /// the bar under the same grab point.
        /// </summary>
        private float dragStartPosY;
        /// <summary>
        /// Hit rectangle for the bar. It is rebuilt from scrollBarPos on each AssignCells and spans
        /// the full scroll area width.
        /// </summary>
        private Rectangle scrollBarDragArea = new Rectangle();

        /// <summary>
        /// Special entries for Folder lists; GetDisplayTextForItem replaces each one with its
        /// display text below.
        /// </summary>
        public const string FOLDER_BACK = "{B}";
        public const string FOLDER_RECENT_FILES = "{R}";
        public const string FOLDER_FAVORITE_FILES = "{F}";
        public const string FOLDER_FAVORITE_FOLDERS = "{FDIR}";
        public const string FOLDER_MUSIC_LIBRARY = "{M}";
        public const string FOLDER_BUNDLED_MUSIC = "{BUNDLED}";

        private const string FOLDER_BACK_DISPLAY_TEXT = "  ..";
        private const string FOLDER_RECENT_DISPLAY_TEXT = "Recent Files";
        private const string FOLDER_FAVORITE_DISPLAY_TEXT = "Favorite Files";
        private const string FOLDER_FAVORITE_FOLDERS_DISPLAY_TEXT = "Favorite Folders";
        private const string FOLDER_MUSIC_LIBRARY_DISPLAY_TEXT = "My Music";
        private const string FOLDER_BUNDLED_MUSIC_DISPLAY_TEXT = "Bundled Music";


        public GUIScrollList(ScrollListType type, string label, Vector2 size)
            : base()
        {
            // -1 marks that no cell is hovered yet.
            HoveredCellID = -1;

            Type = type;

            IsConfirmable = false;

            this.Name = label;
            this.Label = label + ": ";
            this.Size = size;
            this.BoundingRectSize = Size;
        }

        /// <summary>
        /// Must run before SetPosition, which reads the arrow sprites' bounding rects and positions
        /// every cell built here.
        /// </summary>
        public override void Load(IceScene scene)
        {
            ArrowSprites[0] = scene.CreateCopy<Sprite>("GUIListScrollArrowUp");
            ArrowSprites[0].Layer = this.Layer;
            scene.RegisterSceneItemNow(ArrowSprites[0]);

            ArrowSprites[1] = scene.CreateCopy<Sprite>("GUIListScrollArrowDown");
            ArrowSprites[1].Layer = this.Layer;
            scene.RegisterSceneItemNow(ArrowSprites[1]);

            TextItem = scene.CreateCopy<TextItem>("GUIMenuTitle");
            TextItem.Layer = this.Layer;
            TextItem.Text = Label;
            scene.RegisterSceneItemNow(TextItem);

            NoItemText = scene.CreateCopy<TextItem>("GUIMenuTitle");
            NoItemText.Layer = this.Layer;
            NoItemText.Text = "No items";
            // The notice starts fully transparent; Update later gives it half the list opacity,
            // and AssignCells toggles its visibility.
            NoItemText.Opacity = 0;
            scene.RegisterSceneItemNow(NoItemText);

            InitCells();

            Idle();
            base.Load(scene);
        }

        public override void UpdateColors()
        {
            TextItem.Tint = ParentMenu.TextColor;
            NoItemText.Tint = ParentMenu.TextColor;

            ArrowSprites[0].Tint = ParentMenu.TextColor;
            ArrowSprites[1].Tint = ParentMenu.TextColor;

            // The bar takes the menu's line color, and Update then overwrites only its alpha.
            scrollBarColor = ParentMenu.LineColor;

            for (int i = 0; i < Cells.Count; i++)
            {
                Cells[i].UpdateColors();
            }
        }

        /// <summary>
        /// Unlike the cell text, this trims from the front and prefixes "...", so the end of a long
        /// label such as a path stays visible. Label receives the untrimmed text.
        /// </summary>
        public void SetLabel(string text)
        {
            this.Label = text;
            float labelMaxWidth = 10.5f;
            float maxWidth = Size.X;
            float allowedMaxWidth = maxWidth - labelMaxWidth;
            float width = TextItem.Font.Font.MeasureString(text).X * TextItem.Scale.X;
            // Trimming begins only when the text is wider than Size.X, but it stops only at Size.X
            // − 10.5, leaving room for the ellipsis. At least one character is kept.
            if (width > maxWidth)
            {
                while (width > allowedMaxWidth && text.Length > 1)
                {
                    text = text.Substring(1, text.Length - 1);
                    width = (TextItem.Font.Font.MeasureString(text).X * TextItem.Scale.X);
                }
                text = "..." + text;
            }

            TextItem.Text = text;
            TextItem.UpdateBoundingRect();
        }

        public void InitCells()
        {
            float cellHeight = 24;

            // One cell per full 24 pixels of height: a height of 600 gives 25 cells, and 610 still
            // gives 25.
            int num = (int)Math.Floor(Size.Y / cellHeight);
            for (int i = 0; i < num; i++)
            {
                // Every cell is a GUITextCell bound to this list and stays hidden until
                // AssignCells gives it an item.
                GUIListCell cell = new GUITextCell(this);
                cell.Hide();
                Cells.Add(cell);
            }
        }

        /// <summary>
        /// Imports the items to display in the ScrollList
        /// </summary>
        /// <param name="items"></param>
        public void SetTextCells(string[] items)
        {
            // Hover is cleared first because hovered positions would point at different items once
            // the new array is assigned.
            CancelHover();

            this.Items = items;
            AssignCells();
        }

        /// <summary>
        /// Returns the display text for an item.
        /// Overrides can be restricted to this method,
        /// rather than having to custom control on Assign each time.
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        public string GetDisplayTextForItem(string item)
        {
            switch (Type)
            {
                case ScrollListType.Files:
                    // Files lists show only the last path segment, so a full path ending in
                    // song.mp3 shows as song.mp3.
                    return Path.GetFileName(item);
                case ScrollListType.Folder:
                    switch(item) 
                    {
                        // Special Folders (i.e. back, recent, etc):
                        case FOLDER_BACK:
                            return FOLDER_BACK_DISPLAY_TEXT;
                        case FOLDER_RECENT_FILES:
                            return FOLDER_RECENT_DISPLAY_TEXT;
                        case FOLDER_FAVORITE_FILES:
                            return FOLDER_FAVORITE_DISPLAY_TEXT;
                        case FOLDER_FAVORITE_FOLDERS:
                            return FOLDER_FAVORITE_FOLDERS_DISPLAY_TEXT;
                        case FOLDER_MUSIC_LIBRARY:
                            return FOLDER_MUSIC_LIBRARY_DISPLAY_TEXT;
                        case FOLDER_BUNDLED_MUSIC:
                            return FOLDER_BUNDLED_MUSIC_DISPLAY_TEXT;
                        default:
                            // Playlist / File display:
                            if (item.Length > 4 && item[item.Length - 4] == '.')
                            {
                                string ext = item.Substring(item.Length - 4, 4);
                                if (ext.ToLowerInvariant() == ".m3u")
                                {
                                    // This item is a playlist
                                    return "[playlist] " + Path.GetFileNameWithoutExtension(item);
                                }
                            }
                            string name = Path.GetFileName(item);
                            // Check if folder is not empty
                            if(String.IsNullOrEmpty(name))
                            {
                                // This is a top row (i.e. C:\ or /)
                                return item;
                            }
                            return name;
                    }
                // Text lists fall through and return the item unchanged.
                default:
                    break;
            }

            return item;
        }

        /// <summary>
        /// Rebuilds the visible window from Items and ScrollPosIndex. SetTextCells, Scroll and
        /// ScrollTo all end here, so this is where scroll bounds and arrow state are enforced.
        /// </summary>
        public void AssignCells()
        {
            SelectedCellID = -1;

            // If there are no items, show the "No Items" notice
            NoItemText.Visible = Items.Length == 0;

            // Any selection is dropped because a selected cell may show a different item after the
            // refresh.
            for (int i = 0; i < Cells.Count; i++)
            {
                if (Cells[i].IsSelected)
                {
                    Cells[i].UnSelect();
                }
            }

            // With fewer items than cells the list cannot scroll: the index resets to 0 and the
            // unused trailing cells are hidden, so 5 items in 15 cells hides cells 5 to 14.
            if (Items.Length < Cells.Count)
            {
                ScrollPosIndex = 0;
                for (int i = Items.Length; i < Cells.Count; i++)
                {
                    Cells[i].Hide();
                }
            }

            // Pins the window to the end of the list when it would run past it: 40 items, 15 cells
            // and an index of 30 become 25, showing items 25 to 39. With fewer items than cells
            // the result is negative and is reset to 0 next.
            if (ScrollPosIndex + Cells.Count >= Items.Length)
            {
                ScrollPosIndex = Items.Length - Cells.Count;
            }
            if (ScrollPosIndex < 0)
            {
                ScrollPosIndex = 0;
            }

            // Cell i − ScrollPosIndex gets item i; items beyond the last cell are skipped.
            for (int i = ScrollPosIndex; i < Items.Length; i++)
            {
                int cellPos = i - ScrollPosIndex;
                if (cellPos < Cells.Count)
                {
                    Cells[cellPos].SetValue(i, GetDisplayTextForItem(Items[i]));
                    Cells[cellPos].Show();
                }
            }

            // Up is possible when the window is not at the top, and down when items remain below
            // it: 40 items, 15 cells and index 25 give up true and down false.
            scrollUpEnabled = ScrollPosIndex > 0;
            scrollDownEnabled = (Items.Length - Cells.Count) > ScrollPosIndex;

            // Relies on SetPosition having set the track geometry, since the bar is placed from
            // scrollBarTopLeft and scrollAreaSize.
            RefreshScrollSquarePos();
        }

        public override void SetPosition(Vector2 position)
        {
            base.SetPosition(position);
            TextItem.Position = this.Position - GetAbsolutePivot(true) + new Vector2(-2, -4);
            NoItemText.Position = this.Position - GetAbsolutePivot(true) + new Vector2(50, 50);
            // widget arrows:
            ArrowSprites[0].Position = this.Position + new Vector2(this.Size.X, 0);
            ArrowSprites[1].Position = this.Position + new Vector2(this.Size.X, this.Size.Y - 0);

            float offset = 0;
            for (int i = 0; i < Cells.Count; i++)
            {
                // Cells are stacked downward from Position, each one advancing by its own height.
                Cells[i].SetPosition(new Vector2(Position.X, Position.Y + offset));
                offset += Cells[i].Size.Y;
            }

            // The bar is 4 pixels narrower than the 24-pixel scroll area and keeps its minimum
            // height of 16. The track is the list height minus both arrow heights, starting just
            // below the up arrow and 2 pixels in from the area's left edge.
            scrollBarSize = new Vector2(SCROLL_AREA_WIDTH - 4, scrollBarMinSize);
            scrollAreaSize = new Vector2(SCROLL_AREA_WIDTH, Size.Y - ArrowSprites[0].BoundingRect.Height - ArrowSprites[1].BoundingRect.Height);

            scrollBarTopLeft = this.Position + new Vector2(Size.X - SCROLL_AREA_WIDTH + 2, ArrowSprites[0].BoundingRect.Height);
            scrollBarPos = scrollBarTopLeft;
        }

        public override void HandleInput()
        {
            // Wheel, keyboard and gamepad input apply only while the list is selected; dragging,
            // hover and clicks below run regardless.
            if (IsSelected)
            {
                if (InputCore.MouseWheelDelta != 0)
                {
                    // Each wheel event moves the window by one item, whatever its magnitude:
                    // positive deltas go forward through Items and negative ones go back.
                    Scroll(InputCore.MouseWheelDelta > 0 ? 1 : -1);
                }
                else if (InputCore.IsNewKeyPress(Keys.Up) ||
                        InputCore.IsNewButtonPress(Buttons.DPadUp) ||
                        InputCore.IsNewButtonPress(Buttons.LeftThumbstickUp))
                {
                    // lastDirection records the held direction for auto-repeat: 0 up, 1 down, -1
                    // none. After each keyboard move, mouse input is cancelled on the parent menu.
                    lastDirection = 0;
                    SelectPrevCell();
                    ParentMenu.CancelMouseInput();
                }
                else if (InputCore.IsNewKeyPress(Keys.Down) ||
                        InputCore.IsNewButtonPress(Buttons.DPadDown) ||
                        InputCore.IsNewButtonPress(Buttons.LeftThumbstickDown))
                {
                    lastDirection = 1;
                    SelectNextCell();
                    ParentMenu.CancelMouseInput();
                }
                else
                {
                    // Update to continue scrolling if required
                    if (lastDirection != -1)
                    {
                        if(lastDirection == 0)
                        {
                            if (InputCore.IsKeyDown(Keys.Up) ||
                                InputCore.IsButtonDown(Buttons.DPadUp) ||
                                InputCore.IsButtonDown(Buttons.LeftThumbstickUp))
                            {
                                // While the key stays down, a repeat move fires only in frames
                                // where both Decrement calls return true. Because of &&, the
                                // repeat counter is not decremented until the hold counter returns
                                // true. The repeat counter is reset after every repeat, and the
                                // hold counter only on release.
                                if (directionHoldCounter.Decrement() && directionHoldRepeatCounter.Decrement())
                                {
                                    SelectPrevCell();
                                    ParentMenu.CancelMouseInput();
                                    directionHoldRepeatCounter.Reset();
                                }
                            }
                            else
                            {
                                // Releasing the key clears lastDirection and resets the hold
                                // counter.
                                lastDirection = -1;
                                directionHoldCounter.Reset();
                            }
                        }
                        else if (InputCore.IsKeyDown(Keys.Down) ||
                                    InputCore.IsButtonDown(Buttons.DPadDown) ||
                                    InputCore.IsButtonDown(Buttons.LeftThumbstickDown))
                        {
                            if (directionHoldCounter.Decrement() && directionHoldRepeatCounter.Decrement())
                            {
                                SelectNextCell();
                                ParentMenu.CancelMouseInput();
                                directionHoldRepeatCounter.Reset();
                            }
                        }
                        else
                        {
                            lastDirection = -1;
                            directionHoldCounter.Reset();
                        }
                    }

                    // Page Navigation:
                    if (InputCore.IsNewKeyPress(Keys.PageDown) ||
                        InputCore.IsNewButtonPress(Buttons.RightShoulder))
                    {
                        // Page moves step 23 cells through the same hover navigation, and they are
                        // checked only in frames without a new up or down press.
                        SelectNextCell(23);
                        ParentMenu.CancelMouseInput();
                    }
                    else if (InputCore.IsNewKeyPress(Keys.PageUp) ||
                            InputCore.IsNewButtonPress(Buttons.LeftShoulder))
                    {
                        SelectPrevCell(23);
                        ParentMenu.CancelMouseInput();
                    }
                    else
                    {
                        // The interface validation press selects the hovered cell, which raises
                        // CellSelected if the selection changes.
                        if (MGame.Instance.IsNewInterfaceValidationPress(true) && HoveredCellID != -1)
                        {
                            SelectCell(HoveredCellID);
                        }
                    }

                }
            }

            // Mouse Dragging
            if (isDragginScrollBar)
            {
                if (InputCore.CurrentMouseState.LeftButton == ButtonState.Released)
                {
                    // Mouse is released, let go of the scroll bar drag:
                    isDragginScrollBar = false;
                }
                else
                {
                    // Calculate and scroll to the dragged position
                    float moveOffset = MGame.Instance.CurrentRelativeMousePos.Y - dragStartPosY;
                    // moveOffset is where the bar's top would be if the pointer kept its grab
                    // offset. Its distance into the track, divided by the track's free length,
                    // gives a 0–1 fraction that is rounded up to an index. For example, track top
                    // 100, track height 300 and bar height 16 give a free length of 284. A pointer
                    // at 250 grabbed 5 pixels down gives 245, then (245 − 100)/284 ≈ 0.51, and
                    // with 40 items in 15 cells ceil(25 × 0.51) = 13.
                    int maxScrollIndex = Items.Length - Cells.Count;
                    // Calculate where the Y would be from the mouse drag start position
                    float newPos = (moveOffset - scrollBarTopLeft.Y) / (scrollAreaSize.Y - scrollBarSize.Y);
                    // Clamp this pos between 0 and 1:
                    float newPosClamped = MathHelper.Clamp(newPos, 0, 1);
                    // Calculate the new index value
                    int newIndex = (int)Math.Ceiling(maxScrollIndex * newPosClamped);
                    // Tell the list to scroll to this location
                    ScrollTo(newIndex);
                }
            }

            // Mouse Behaviours
            if (IceMath.IsPointInsideRectangle(MGame.Instance.CurrentRelativeMousePos, this.BoundingRect))
            {
                // The mouse is over the list area at all:
                Point p = MGame.Instance.CurrentRelativeMousePos;
                // During a drag the pointer counts as over the bar even if it leaves the bar's
                // rectangle.
                if (isDragginScrollBar || IceMath.IsPointInsideRectangle(p, scrollBarDragArea))
                {
                    // First cycle of the hover
                    if (!isScrollDragHighlighted)
                    {
                        // The grab offset is taken only on the first highlighted frame, so it
                        // stays fixed for the rest of the hover or drag.
                        dragStartPosY = p.Y - scrollBarPos.Y;
                    }
                    isScrollDragHighlighted = true;

                }
                else if (MGame.Instance.MouseIdleCounter.CurrentValue > 0f)
                {
                    // Cells follow the pointer for hover only while the mouse idle counter is
                    // above zero, and each cell is updated in this loop.
                    isScrollDragHighlighted = false;
                    // The mouse is not over the scroll widget:
                    for (int i = 0; i < Cells.Count; i++)
                    {
                        if (Cells[i].IsVisible && IceMath.IsPointInsideRectangle(p, Cells[i].Bounds))
                        {
                            HoverCell(i);
                        }
                        Cells[i].Update();
                    }
                }

                // A click starts a drag when over the bar, or scrolls one item when on an arrow.
                // Otherwise it selects the hovered cell, but only when the click lands left of the
                // bar's column.
                if (InputCore.IsLeftMouseClicked())
                {
                    if (isScrollDragHighlighted)
                    {
                        isDragginScrollBar = true;
                    }
                    else if (IceMath.IsPointInsideRectangle(p, ArrowSprites[0].BoundingRect))
                    {
                        Scroll(-1);
                    }
                    else if (IceMath.IsPointInsideRectangle(p, ArrowSprites[1].BoundingRect))
                    {
                        Scroll(1);
                    }
                    else if (p.X < this.scrollBarDragArea.Left && HoveredCellID != -1)
                    {
                        SelectCell(HoveredCellID);
                    }

                }

            }
            base.HandleInput();
        }

        /// <summary>
        /// Clears the hovered ID and unhovers every hovered cell; the selection is left as it is.
        /// </summary>
        public void CancelHover()
        {
            HoveredCellID = -1;
            for (int i = 0; i < Cells.Count; i++)
            {
                if (Cells[i].IsHovered)
                {
                    Cells[i].UnHover();
                }
            }
        }

        public void HoverCell(int cellId)
        {
            // Nothing is hovered while Items is null or empty. Otherwise the ID is clamped to the
            // cell range, not the item count, and every other hovered cell is unhovered, so this
            // cell is the only hovered one afterwards.
            if (Items != null && Items.Length > 0)
            {
                cellId = IceMath.Clamp(cellId, 0, Cells.Count - 1);

                HoveredCellID = cellId;
                Cells[cellId].Hover();

                for (int i = 0; i < Cells.Count; i++)
                {
                    if (cellId != i && Cells[i].IsHovered)
                    {
                        Cells[i].UnHover();
                    }
                }
            }
        }

        private int lastDirection = -1;
        /// <summary>
        /// Counters for auto-repeat in HandleInput, starting at 12 and 3.
        /// </summary>
        private IceCounter directionHoldCounter = new IceCounter(12);
        private IceCounter directionHoldRepeatCounter = new IceCounter(3);

        public void SelectCell(int cellId)
        {
            // Out-of-range IDs are ignored, and picking the already selected cell does nothing and
            // raises no event. Because AssignCells resets the selection to -1, the same cell can
            // fire again after any refresh.
            if (cellId >= 0 && cellId < Cells.Count)
            {
                if (SelectedCellID != cellId)
                {
                    SelectedCellID = cellId;
                    Cells[cellId].Select();
                    for (int i = 0; i < Cells.Count; i++)
                    {
                        if (cellId != i && Cells[i].IsSelected)
                        {
                            Cells[i].UnSelect();
                        }
                    }
                    if (CellSelected != null)
                    {
                        CellSelected(Cells[cellId], EventArgs.Empty);
                    }
                }
            }
        }

        public void Scroll(int delta)
        {
            int posScrollMax = Items.Length - Cells.Count;

            // Bounds the index to the last full window, and AssignCells checks it again.
            ScrollPosIndex = IceMath.Clamp(ScrollPosIndex + delta, 0, posScrollMax);
            AssignCells();
        }

        public void ScrollTo(int target)
        {
            int posScrollMax = Items.Length - Cells.Count;

            // Same clamping as Scroll, but to an absolute index; scroll-bar dragging uses this.
            ScrollPosIndex = IceMath.Clamp(target, 0, posScrollMax);
            AssignCells();
        }

        private void RefreshScrollSquarePos()
        {
            int posScrollMax = Items.Length - Cells.Count;

            // The bar's position is the scroll index as a fraction of the largest index, mapped
            // onto the track's free length: index 13 of 25 places it 0.52 × 284 ≈ 148 pixels below
            // the track top.
            float offset = (float)ScrollPosIndex / (float)posScrollMax;

            scrollBarPos = scrollBarTopLeft + new Vector2(0, (this.scrollAreaSize.Y - this.scrollBarSize.Y) * offset);

            scrollBarDragArea.X = (int)this.scrollBarPos.X;
            scrollBarDragArea.Y = (int)this.scrollBarPos.Y;
            scrollBarDragArea.Width = (int)GUIScrollList.SCROLL_AREA_WIDTH;
            scrollBarDragArea.Height = (int)this.scrollBarSize.Y;
        }

        /// <summary>
        /// Moves the hover down by delta cells and scrolls when the move would leave the window.
        /// With nothing hovered, it first hovers cell 0. When all items fit, the target is clamped
        /// to the last item. When the target passes the last cell, the list scrolls by delta items
        /// and the hover stays on the last cell; with 15 cells and cell 14 hovered, one step
        /// scrolls one item and keeps cell 14. Otherwise the hover moves to the target cell.
        /// </summary>
        private void SelectNextCell(int delta = 1)
        {
            if (Cells.Count > 1)
            {
                int cellId = HoveredCellID + delta;

                if (HoveredCellID < 0)
                {
                    HoverCell(0);
                }

                if (Items.Length <= Cells.Count)
                {
                    HoverCell(IceMath.Clamp(cellId, 0, Items.Length - 1));
                }
                else if (cellId >= Cells.Count)
                {
                    Scroll(delta);
                    HoverCell(Cells.Count - 1);
                }
                else
                {
                    if (HoveredCellID < Items.Length - 1)
                    {
                        HoverCell(cellId);
                    }
                }


            }
            else if (Cells.Count == 1)
            {
                HoverCell(0);
            }
        }

        /// <summary>
        /// With nothing hovered it hovers cell 0 and stops, so the first upward press does not move
        /// further. A target above cell 0 scrolls back by delta items and hovers the top cell;
        /// otherwise the hover moves up delta cells.
        /// </summary>
        private void SelectPrevCell(int delta = 1)
        {
            if (Cells.Count > 1)
            {
                int cellId = HoveredCellID - delta;

                if (HoveredCellID < 0)
                {
                    HoverCell(0);
                    return;
                }

                if (cellId < 0)
                {
                    Scroll(-delta);
                    HoverCell(0);
                }
                else
                {
                    HoverCell(cellId);
                }

            }
            else if (Cells.Count == 1)
            {
                HoverCell(0);
            }
        }

        public override void Update(float elapsed)
        {
            base.Update(elapsed);

            // Only a local copy is halved when disabled, so the field keeps its selected or idle
            // value. At Opacity 255, idle and disabled gives 255 × 0.25 = 63.
            float opacityModifier = this.opacityModifier;
            if (!IsEnabled)
            {
                opacityModifier /= 2;
            }

            byte opacity = (byte)(this.Opacity * opacityModifier);

            TextItem.Opacity = (byte)(192 * ((float)this.Opacity / (float)255) * opacityModifier);

            // Arrows that cannot scroll further are drawn at a quarter of the list opacity. The
            // bar's alpha is halved unless the pointer is over it or dragging it.
            ArrowSprites[0].Opacity = scrollUpEnabled ? opacity : (byte)(opacity * 0.25f);
            ArrowSprites[1].Opacity = scrollDownEnabled ? opacity : (byte)(opacity * 0.25f);

            scrollBarColor.A = isScrollDragHighlighted ? opacity : (byte)(opacity * 0.5f);

            for (int i = 0; i < Cells.Count; i++)
            {
                Cells[i].Update();
            }

            // Arrows are hidden only when the list cannot scroll in either direction.
            ArrowSprites[0].Visible = scrollUpEnabled || scrollDownEnabled;
            ArrowSprites[1].Visible = scrollUpEnabled || scrollDownEnabled;

            // Show the "No Items" notice at 50% opacity:
            NoItemText.Opacity = (byte)(opacity * 0.5f);
        }

        public override void Draw(float elapsed)
        {
            // Produces the same opacity as Update from the field, halving it when disabled.
            byte opacity = (byte)(this.Opacity * opacityModifier);
            if (!IsEnabled)
            {
                opacity /= 2;
            }

            Vector2 TopLeft = GetAbsolutePivot(true);
            Color fillColor = ParentMenu.FillColor;
            // The menu fill alpha is doubled before the opacity scaling. Both colors are then
            // scaled by opacity/255 unless it is exactly 255.
            fillColor.A *= 2;
            Color lineColor = ParentMenu.LineColor;

            if (opacity != 255)
            {
                fillColor.A = (byte)(fillColor.A * ((float)opacity / (float)255));
                lineColor.A = (byte)(lineColor.A * ((float)opacity / (float)255));
            }

            Vector2 drawPos = Position - TopLeft;
            DrawingManager.DrawFilledRectangle(Layer, drawPos, BoundingRectSize, fillColor);
            DrawingManager.DrawRectangleOutline(Layer, drawPos, BoundingRectSize, 2f, lineColor, true);

            if (scrollUpEnabled || scrollDownEnabled)
            {
                // The scroll track is filled over the rightmost 24 pixels of the list, and the bar
                // is drawn at scrollBarPos, only when some scrolling is possible.
                DrawingManager.DrawFilledRectangle(Layer, drawPos + new Vector2(Size.X - GUIScrollList.SCROLL_AREA_WIDTH, 0),
                                                        new Vector2(GUIScrollList.SCROLL_AREA_WIDTH, Size.Y),
                                                        fillColor);
                // Scroll Bar
                DrawingManager.DrawFilledRectangle(Layer, scrollBarPos, scrollBarSize, scrollBarColor);
            }

            // Draw the cells:
            for (int i = 0; i < Cells.Count; i++)
            {
                Cells[i].Draw();
            }

            base.Draw(elapsed);
        }

        public override void Select(bool isMouse)
        {
            // When the mouse idle counter reads zero and nothing is hovered, selecting the list
            // hovers its first cell, which gives the validation press in HandleInput a target.
            if (MGame.Instance.MouseIdleCounter.CurrentValue == 0f)
            {
                if (HoveredCellID == -1)
                {
                    HoverCell(0);
                }
            }
            // Full opacity while selected; UnSelect and Idle drop it to half.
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

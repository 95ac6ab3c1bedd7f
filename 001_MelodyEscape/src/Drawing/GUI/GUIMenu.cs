/*
 * A framed menu scene item that animates between hidden and visible, stacks GUIItem children
 * vertically and routes mouse, keyboard and gamepad input to one selected item. OnRegister creates
 * the title text, the optional back-button helper text and the tooltip, so it must run before
 * UpdateBoundingSize, Update or Draw use them. Items are then added with AddGUIItem, sized with
 * UpdateBoundingSize and placed with AutoArrangeLayout. SetFadeStatus drives the fade state
 * machine, and Update advances the fade counters, interpolating frame size and opacity between
 * StartSize and TargetSize. The selection is an index into Items kept in currentSelectedID, where
 * -1 means nothing is selected.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyEngine.Input;

using D = MelodyEngine.Drawing.DrawingManager;

namespace MelodyEscape.Drawing.GUI
{
    public class GUIMenu : SceneItem
    {
        /// <summary>
        /// Shared by every menu: SetBackIconSprite uses index 1 when gamepad icons are shown and
        /// index 0 otherwise.
        /// </summary>
        public static Material[] BackButtonSpriteMaterials = new Material[2];

        public Color LineColor = Color.White;
        /// <summary>
        /// Alpha 0.2 is 51 of 255, the same as fillOpacity; SetColors replaces this with the
        /// interface background color, using fillOpacity as its alpha.
        /// </summary>
        public Color FillColor = new Color(0, 0, 0, 0.2f);

        /// <summary>
        /// Blocks the menu's own hover, confirm, back and navigation handling in HandleInput, but
        /// enabled items still get their own HandleInput calls.
        /// </summary>
        public bool DisableInput = false;

        /// <summary>
        /// Raised with the confirmed GUIItem as sender, before any fade-out starts.
        /// </summary>
        public EventHandler ItemConfirmed;
        /// <summary>
        /// Raised when the fade-out counter finishes, just before the menu switches to Hidden.
        /// </summary>
        public EventHandler FadeOutComplete;
        public EventHandler BackRequest;

        /// <summary>
        /// Frame size once fully visible; UpdateBoundingSize recomputes it from the items.
        /// </summary>
        public Vector2 TargetSize = new Vector2(512, 256);
        /// <summary>
        /// Frame size while hidden, and the size the grow animation starts from.
        /// </summary>
        public Vector2 StartSize = new Vector2(100, 100);
        public Vector2 Size;

        /// <summary>
        /// An inactive menu ignores all input and settles at opacity 128 instead of 255.
        /// </summary>
        public bool IsActive = true;
        /// <summary>
        /// When true, left and right move the selection instead of up and down.
        /// </summary>
        public bool IsHorizontalSelectDirection = false;

        public List<GUIItem> Items;
        public TextItem TitleItem;
        public CompositeButtonText BottomHelperTextItem;
        /// <summary>
        /// Multiplier on the menu opacity for the title and helper text, so at full opacity they
        /// get 127.
        /// </summary>
        public float TitleOpacity = 0.5f;
        /// <summary>
        /// Alpha forced onto the interface background color in SetColors.
        /// </summary>
        public byte fillOpacity = 51;

        public MenuFadeStatus FadeStatus;
        /// <summary>
        /// Update decrements these counters and reads their progress to interpolate size and
        /// opacity; fade-out is built with 12 and fade-in with 24.
        /// </summary>
        public IceCounter FadeOutCounter = new IceCounter(12);
        public IceCounter FadeInCounter = new IceCounter(24);

        public GUITooltip Tooltip;
        /// <summary>
        /// Gap between the tooltip's bottom edge and the menu's top edge.
        /// </summary>
        public float TooltipMargin = 0f;

        /// <summary>
        /// Cleared at the start of each Update. While set, HandleInput returns at once, and it is
        /// checked again after a confirm and after each item's input, so a handler that sets it
        /// stops the rest of that frame's input processing.
        /// </summary>
        public bool IgnoreInputUntilNextUpdate = false;

        public GUIBackButtonTooltipType BackButtonTooltipType = GUIBackButtonTooltipType.None;

        public bool IsUsingGamePadIcons = true;

        /// <summary>
        /// Last applied interface colors; SetColors compares against them to skip refreshes that
        /// change nothing.
        /// </summary>
        public Color TextColor;
        public Color SpecialColor;

        /// <summary>
        /// When true, no input at all is handled until the fade-in ends.
        /// </summary>
        public bool DisableInputWhileFadingIn = false;

        /// <summary>
        /// Padding between the frame edge and the items on each side, so the frame is 80 wider and
        /// 80 taller than its content.
        /// </summary>
        private Vector2 borderOffset = new Vector2(40, 40);
        private float itemSpace = 10;
        /// <summary>
        /// Index into Items of the selected item, or -1 for none; this works only because
        /// AddGUIItem makes each LayoutID equal to its index.
        /// </summary>
        private int currentSelectedID = -1;

        /// <summary>
        /// Sets a top-left relative pivot and default sizes; the title, tooltip and items are
        /// created later by OnRegister and AddGUIItem.
        /// </summary>
        public GUIMenu(Vector2 position,
            GUIBackButtonTooltipType backButtonTooltipType = GUIBackButtonTooltipType.None
        ) : base()
        {
            Layer = 2;
            Pivot = new Vector2(0, 0);
            IsPivotRelative = true;

            Position = position;
            
            DisableInput = false;
            TargetSize = new Vector2(512, 256);
            StartSize = new Vector2(100, 100);
            Size = TargetSize;
            TitleOpacity = 0.5f;

            IsHorizontalSelectDirection = false;

            Items = new List<GUIItem>();

            // Starting from FadingIn makes the SetFadeStatus(Hidden) call below differ from the
            // current status, so it runs and leaves the menu hidden; with Items empty and Tooltip
            // null it only records the status.
            FadeStatus = MenuFadeStatus.FadingIn;

            BoundingRectSize = TargetSize;

            BackButtonTooltipType = backButtonTooltipType;

            SetFadeStatus(MenuFadeStatus.Hidden);
        }

        /// <summary>
        /// Reads the current interface colors from MGame and forces the background alpha to
        /// fillOpacity. Only when the text, special or fill color differs from the last applied
        /// values does it store them and push them to the children through OnColorsUpdated.
        /// LineColor follows the text color. Runs on every switch to FadingIn.
        /// </summary>
        public virtual void SetColors()
        {
            Color titleTextColor = MGame.Instance.InterfaceTextColor;
            Color specialTextColor = MGame.Instance.InterfaceSpecialTextColor;
            Color menuBackgroundColor = MGame.Instance.InterfaceMenuBackgroundColor;
            menuBackgroundColor.A = fillOpacity;

            // Alpha is set before this check, so a FillColor that differs only in alpha also
            // counts as a change.
            if (TextColor != titleTextColor || SpecialColor != specialTextColor || FillColor != menuBackgroundColor)
            {
                LineColor = titleTextColor;
                FillColor = menuBackgroundColor;

                TextColor = titleTextColor;
                SpecialColor = specialTextColor;

                OnColorsUpdated();
            }
        }

        /// <summary>
        /// Pushes TextColor to the title and the helper text and asks the tooltip and every item to
        /// refresh. The title, helper text and tooltip are skipped while they do not exist yet.
        /// </summary>
        public virtual void OnColorsUpdated()
        {
            if (TitleItem != null)
                TitleItem.Tint = TextColor;

            if (BackButtonTooltipType != GUIBackButtonTooltipType.None && BottomHelperTextItem != null)
                BottomHelperTextItem.SetColor(TextColor);

            if (Tooltip != null)
                Tooltip.SetColor();

            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].UpdateColors();
            }
        }

        public override void OnRegister()
        {
            base.OnRegister();
            
            // The title is copied from a scene template and shows this menu's Name.
            TitleItem = SceneParent.CreateCopy<TextItem>("GUIMenuTitle");
            TitleItem.Text = Name;
            SceneParent.RegisterSceneItemNow(TitleItem);

            // The helper text exists only for a tooltip type other than None; with None,
            // BottomHelperTextItem stays null, and later code checks for that.
            if (BackButtonTooltipType != GUIBackButtonTooltipType.None)
            {
                CompositeEntity cetemp = SceneParent.CreateCopy<CompositeEntity>("GUIMenuBackText");
                SceneParent.RegisterSceneItemNow(cetemp);
                BottomHelperTextItem = new CompositeButtonText(cetemp);

                switch (BackButtonTooltipType)
                {
                    case GUIBackButtonTooltipType.Back:
                        BottomHelperTextItem.SetLabel("back");
                        break;

                    case GUIBackButtonTooltipType.BackAndCancel:
                        BottomHelperTextItem.SetLabel("back (cancel changes)");
                        break;

                    case GUIBackButtonTooltipType.BackToMainMenu:
                        BottomHelperTextItem.SetLabel("back to main menu");
                        break;

                    case GUIBackButtonTooltipType.ResumeGame:
                        BottomHelperTextItem.SetLabel("resume game");
                        break;
                }
                
                // Picks the icon for IsUsingGamePadIcons, which starts true and is brought in line
                // with the real device in Update.
                SetBackIconSprite();
            }

            // Tooltip
            Tooltip = new GUITooltip(this, new Vector2(450, 60));
            // Anchored above the menu's position by the tooltip's own height plus TooltipMargin;
            // UpdateBoundingSize re-anchors it above the resized frame's top-left corner.
            SceneParent.RegisterSceneItemNow(Tooltip);
            Tooltip.AnchorPosition = Position - new Vector2(0, Tooltip.BoundingRectSize.Y + TooltipMargin);
            // One update with zero elapsed time, so the new anchor applies at once.
            Tooltip.Update(0);

            // Applies the colors now that the title, helper text and tooltip exist.
            OnColorsUpdated();
        }

        /// <summary>
        /// Registers and loads the item, then appends it. LayoutID is the count before adding, so
        /// it equals the item's index in Items, which SelectItem and hover handling use directly.
        /// Tag 1 keeps the menu open when that item is confirmed.
        /// </summary>
        public void AddGUIItem(GUIItem item, int tag = 0)
        {
            SceneParent.RegisterSceneItemNow(item);
            
            item.ParentMenu = this;
            item.Layer = Layer;
            item.Load(SceneParent);
            item.LayoutID = Items.Count;
            item.Tag = tag;

            if (tag == 1)
                item.FadeOutMenuOnConfirm = false;

            Items.Add(item);
        }

        /// <summary>
        /// Width is twice the horizontal border plus the widest item, at least 100. Height is twice
        /// the vertical border plus the item heights, with itemSpace between neighbours. Two 200x30
        /// items give (80+200, 80+30+10+30) = (280, 150); no items give (180, 80). Setting both
        /// TargetSize and BoundingRectSize makes the frame jump to the new size instead of
        /// animating.
        /// </summary>
        public void UpdateBoundingSize()
        {
            float maxLabelWidth = 100;
            Vector2 size = borderOffset * 2;

            for (int i = 0; i < Items.Count; i++)
            {
                maxLabelWidth = Math.Max(maxLabelWidth, Items[i].BoundingRectSize.X);

                size.Y += Items[i].BoundingRectSize.Y;

                if (i > 0)
                    size.Y += itemSpace;
            }

            size.X += maxLabelWidth;

            TargetSize = size;
            BoundingRectSize = size;
            // Recomputes BoundingRect, which the tooltip anchor below and AutoArrangeLayout read.
            UpdateBoundingRect();

            Tooltip.AnchorPosition = new Vector2(BoundingRect.X, BoundingRect.Y) - new Vector2(0, Tooltip.BoundingRectSize.Y + TooltipMargin);

            OnColorsUpdated();
        }

        /// <summary>
        /// Places items from the frame's top-left plus the border, each one below the previous by
        /// its height plus itemSpace. Positions come from the current BoundingRect, so calling this
        /// after UpdateBoundingSize puts the items inside the resized frame.
        /// </summary>
        public void AutoArrangeLayout()
        {
            Vector2 topLeft = new Vector2(BoundingRect.X, BoundingRect.Y);

            Vector2 itemPos = topLeft + borderOffset;

            for (int i = 0; i < Items.Count; i++)
            {
                Items[i].SetPosition(itemPos);

                itemPos.Y += Items[i].BoundingRectSize.Y + itemSpace;
            }

            // With the mouse counter at zero the first item is selected, whether or not it is
            // enabled; in mouse mode hovering decides.
            if (MGame.Instance.MouseIdleCounter.CurrentValue == 0 && Items.Count > 0)
                SelectItem(0, false);
        }

        /// <summary>
        /// Clears the current selection
        /// </summary>
        public void UnSelect()
        {
            if (currentSelectedID >= 0)
            {
                Items[currentSelectedID].UnSelect(true);
                currentSelectedID = -1;
            }
        }

        /// <summary>
        /// Moves the selection arrow to the Nth layout item
        /// </summary>
        public void SelectItem(int layoutID, bool isMouse = false)
        {
            if (currentSelectedID >= 0)
                Items[currentSelectedID].UnSelect(isMouse);

            // layoutID must be a valid index into Items; this method does not check IsEnabled, its
            // callers do.
            currentSelectedID = layoutID;
            Items[currentSelectedID].Select(isMouse);
        }

        /// <summary>
        /// Selects the next item in the current menu
        /// </summary>
        public void SelectNextItem()
        {
            // there must be more than 1 item to move
            if (Items.Count > 1)
            {
                // From -1 (no selection) this gives 0, so the search starts at the top; from the
                // last index it wraps to 0.
                int loopID = (currentSelectedID + 1) % Items.Count;
                int startID = loopID;

                // Goes around the list at most once and checks the current item last; if no item
                // is enabled, the selection stays as it was.
                do
                {
                    // we found the valid item
                    if (Items[loopID].IsEnabled)
                    {
                        SelectItem(loopID);
                        return;
                    }

                    // circle-loop
                    loopID = (loopID + 1) % Items.Count;
                }
                while (loopID != startID);
            }
        }

        public void SelectPrevItem()
        {
            // there must be more than 1 item to move
            if (Items.Count > 1)
            {
                // With nothing selected (-1) and from index 0 alike, loopID is -1 here; C# % keeps
                // the negative sign, so the next check wraps it to the last index, for example 3
                // of 4 items.
                int loopID = (currentSelectedID == -1 ? -1 : currentSelectedID - 1) % Items.Count;

                if (loopID < 0)
                    loopID += Items.Count;

                int startID = loopID;

                do
                {
                    // we found the valid item
                    if (Items[loopID].IsEnabled)
                    {
                        SelectItem(loopID);
                        return;
                    }

                    // circle-loop
                    loopID--;
                    // Moving backward past index 0 wraps to the last item.
                    if (loopID < 0)
                        loopID += Items.Count;

                }
                while(loopID != startID);
            }
        }

        /// <summary>
        /// Confirms the given item and performs the associated action
        /// </summary>
        public void ConfirmItemChoice(int itemID)
        {
            // Items that are not confirmable or not enabled are ignored. The event fires first,
            // and then the menu starts fading out unless the item opted out through tag 1 in
            // AddGUIItem.
            if (Items[itemID].IsConfirmable && Items[itemID].IsEnabled)
            {
                if (ItemConfirmed != null)
                    ItemConfirmed.Invoke(Items[itemID], EventArgs.Empty);

                if (Items[itemID].FadeOutMenuOnConfirm)
                    SetFadeStatus(MenuFadeStatus.FadingOut);
            }
        }


        public void CancelMouseInput()
        {
            // Emptying the counter takes HandleInput and AutoArrangeLayout out of mouse mode, so
            // the hover pass does not override keyboard or gamepad navigation until the counter is
            // nonzero again.
            if (MGame.Instance.MouseIdleCounter.CurrentValue > 0)
                MGame.Instance.MouseIdleCounter.Empty();
        }


        /// <summary>
        /// Returns at once when the game window or the menu is inactive, the menu is hidden or
        /// fading out, or input is skipped for this frame. Menu-level handling runs one mouse hover
        /// pass, then at most one of confirm, back or navigation, in that order of priority. Every
        /// enabled item then gets its own HandleInput.
        /// </summary>
        public void HandleInput()
        {
            if (!MGame.Instance.IsActive || !IsActive || FadeStatus == MenuFadeStatus.FadingOut || FadeStatus == MenuFadeStatus.Hidden || IgnoreInputUntilNextUpdate)
                return;

            if (DisableInputWhileFadingIn == true && FadeStatus == MenuFadeStatus.FadingIn)
                return;

            if (!DisableInput)
            {
                // Mouse input
                if (MGame.Instance.MouseIdleCounter.CurrentValue > 0)
                {
                    // In mouse mode, the first item under the cursor is selected if it is enabled
                    // and not already selected; a disabled item under the cursor still counts as
                    // hovered and leaves the selection unchanged.
                    Point mousePos = MGame.Instance.CurrentRelativeMousePos;
                    bool hoverFound = false;

                    for (int i = 0; i < Items.Count; i++)
                    {
                        Rectangle itemRect = Items[i].BoundingRect;

                        if (IceMath.IsPointInsideRectangle(mousePos, itemRect))
                        {
                            hoverFound = true;

                            if (currentSelectedID != Items[i].LayoutID && Items[i].IsEnabled)
                                SelectItem(Items[i].LayoutID, true);

                            break;
                        }
                    }

                    // if no item found under mouse position, unselect previous element
                    if (!hoverFound)
                    {
                        // Moving the cursor off every item clears the selection, so a confirm
                        // press then does nothing.
                        UnSelect();
                    }
                }

                // validate
                if (MGame.Instance.IsNewInterfaceValidationPress(false))
                {
                    // A confirm press with nothing selected is ignored.
                    if (currentSelectedID != -1)
                    {
                        ConfirmItemChoice(currentSelectedID);

                        // A confirm handler that set the skip flag ends this frame's input
                        // processing here.
                        if (IgnoreInputUntilNextUpdate)
                            return;
                    }
                }
                // back
                else if (MGame.Instance.IsNewInterfaceBackPress())
                {
                    // Raised with the menu as sender; this code starts no fade, so that is left to
                    // the handler.
                    if (BackRequest != null)
                        BackRequest(this, EventArgs.Empty);
                }
                // vertical inputs
                else if (IsHorizontalSelectDirection == false)
                {
                    if (
                        InputCore.IsNewKeyPress(Keys.Up) ||
                        InputCore.IsNewButtonPress(Buttons.DPadUp) ||
                        InputCore.IsNewButtonPress(Buttons.LeftThumbstickUp)
                    )
                    {
                        // Navigating with keys or the pad leaves mouse mode.
                        SelectPrevItem();
                        CancelMouseInput();
                    }
                    else if (
                        InputCore.IsNewKeyPress(Keys.Down) ||
                        InputCore.IsNewButtonPress(Buttons.DPadDown) ||
                        InputCore.IsNewButtonPress(Buttons.LeftThumbstickDown)
                    )
                    {
                        SelectNextItem();
                        CancelMouseInput();
                    }

                }
                // horizental inputs
                else
                {
                    if (
                        InputCore.IsNewKeyPress(Keys.Left) ||
                        InputCore.IsNewButtonPress(Buttons.DPadLeft) ||
                        InputCore.IsNewButtonPress(Buttons.LeftThumbstickLeft)
                    )
                    {
                        SelectPrevItem();
                        CancelMouseInput();
                    }
                    else if (
                        InputCore.IsNewKeyPress(Keys.Right) ||
                        InputCore.IsNewButtonPress(Buttons.DPadRight) ||
                        InputCore.IsNewButtonPress(Buttons.LeftThumbstickRight)
                    )
                    {
                        SelectNextItem();
                        CancelMouseInput();
                    }
                }
            }

            // Sub-items input
            for (int i = 0; i < Items.Count; i++)
            {
                // Items get input even when DisableInput is set; only disabled items are skipped.
                if (Items[i].IsEnabled)
                    Items[i].HandleInput();

                // Once an item sets the flag, the items after it do not see this frame's input.
                if (IgnoreInputUntilNextUpdate)
                    return;
            }
        }

        /// <summary>
        /// Does nothing when the status is unchanged. The frame and the items are staggered:
        /// FadingIn refreshes colors and hides the items while the frame grows, and only on Visible
        /// do the items start their own fade-in. FadingOut and Hidden pass the same status to the
        /// items and to a tooltip that is visible or fading in.
        /// </summary>
        public void SetFadeStatus(MenuFadeStatus fadeStatus)
        {
            if (FadeStatus != fadeStatus)
            {
                switch(fadeStatus)
                {
                    case MenuFadeStatus.Visible:
                    {
                        foreach(GUIItem item in Items)
                            item.SetFadeStatus(MenuFadeStatus.FadingIn);
                    }
                    break;

                    case MenuFadeStatus.FadingIn:
                    {
                        SetColors();

                        foreach (GUIItem item in Items)
                            item.SetFadeStatus(MenuFadeStatus.Hidden);

                        // Restarts the fade-in animation from its beginning.
                        FadeInCounter.Reset();
                    }
                    break;

                    case MenuFadeStatus.FadingOut:
                    {
                        foreach (GUIItem item in Items)
                            item.SetFadeStatus(MenuFadeStatus.FadingOut);

                        // Restarts the fade-out animation from its beginning.
                        FadeOutCounter.Reset();
                        
                        // starts the tooltip fade out now
                        if (Tooltip != null)
                            if (Tooltip.FadeStatus == MenuFadeStatus.Visible || Tooltip.FadeStatus == MenuFadeStatus.FadingIn)
                                Tooltip.FadeStatus = MenuFadeStatus.FadingOut;
                    }
                    break;

                    case MenuFadeStatus.Hidden:
                    {
                        foreach (GUIItem item in Items)
                            item.SetFadeStatus(MenuFadeStatus.Hidden);

                        // Hide the tooltip
                        if (Tooltip != null)
                            if (Tooltip.FadeStatus == MenuFadeStatus.Visible || Tooltip.FadeStatus == MenuFadeStatus.FadingIn)
                                Tooltip.FadeStatus = MenuFadeStatus.Hidden;
                    }
                    break;
                }

                FadeStatus = fadeStatus;
            }
        }

        #region Loading

        /// <summary>
        /// BottomHelperTextItem exists only when the tooltip type is not None, hence the guard.
        /// </summary>
        private void SetBackIconSprite()
        {
            if (BackButtonTooltipType != GUIBackButtonTooltipType.None)
            {
                BottomHelperTextItem.SetIconMaterial(BackButtonSpriteMaterials[IsUsingGamePadIcons ? 1 : 0]);
            }
        }

        #endregion

        /// <summary>
        /// The title sits at the frame's top-left corner, moved 2 right and 2 up. The helper text
        /// is right-aligned to the bottom-right corner and placed 12 below it. Both depend on
        /// BoundingRectSize, so this runs whenever the frame size changes.
        /// </summary>
        private void SetTitleItemPosition()
        {
            TitleItem.Position = Position - GetAbsolutePivot(true) + new Vector2(2, -2);

            if (BottomHelperTextItem != null)
                BottomHelperTextItem.CompositeEntity.Position = Position - GetAbsolutePivot(true) + BoundingRectSize + new Vector2(-BottomHelperTextItem.Width, 12);
        }
        
        public override void Update(float elapsed)
        {
            if (IgnoreInputUntilNextUpdate)
                IgnoreInputUntilNextUpdate = false;

            Tooltip.Visible = Visible;
            Tooltip.Opacity = 0;

            // Inactive menus settle at half opacity (128).
            byte targetOpacity = (byte)(IsActive ? 255 : 128);

            if (FadeStatus == MenuFadeStatus.FadingIn)
            {
                // When the counter reports completion, the menu becomes Visible, which starts the
                // items fading in.
                if (FadeInCounter.Decrement())
                {
                    SetFadeStatus(MenuFadeStatus.Visible);
                    SetTitleItemPosition();
                }

                float fadeProgress = FadeInCounter.GetLerpProgress();
                // The frame grows from StartSize to TargetSize and the opacity rises from 0 to
                // targetOpacity as the counter progresses.
                BoundingRectSize = IceMath.Lerp(StartSize, TargetSize, fadeProgress, true);
                Opacity = IceMath.LerpByte(0, targetOpacity, fadeProgress, true);

                SetTitleItemPosition();
            }
            else if (FadeStatus == MenuFadeStatus.FadingOut)
            {
                if (FadeOutCounter.Decrement())
                {
                    // Listeners learn of completion before the status becomes Hidden.
                    if (FadeOutComplete != null)
                        FadeOutComplete(this, EventArgs.Empty);

                    SetFadeStatus(MenuFadeStatus.Hidden);
                    SetTitleItemPosition();
                }

                float fadeProgress = FadeOutCounter.GetLerpProgress();
                // Reverse of the fade-in: the frame shrinks back to StartSize and the opacity
                // falls to 0.
                BoundingRectSize = IceMath.Lerp(TargetSize, StartSize, fadeProgress, true);
                Opacity = IceMath.LerpByte(targetOpacity, 0, fadeProgress, true);

                SetTitleItemPosition();
            }
            else if (FadeStatus == MenuFadeStatus.Visible)
            {
                // Settled states snap to their final size and reposition the texts only when the
                // size really changed, for example after UpdateBoundingSize set a new TargetSize.
                if (BoundingRectSize != TargetSize)
                {
                    BoundingRectSize = TargetSize;
                    SetTitleItemPosition();
                }

                // A change of IsActive changes the opacity here at once, with no animation.
                if (Opacity != targetOpacity)
                    Opacity = targetOpacity;
            }
            else if (FadeStatus == MenuFadeStatus.Hidden)
            {
                if (BoundingRectSize != StartSize)
                {
                    BoundingRectSize = StartSize;
                    SetTitleItemPosition();
                }

                if (Opacity != 0)
                    Opacity = 0;
            }

            // With TitleOpacity 0.5, a fully opaque menu (255) gives the title and helper text
            // 127.
            TitleItem.Opacity = (byte)(Opacity * TitleOpacity);
            
            if (BottomHelperTextItem != null)
                BottomHelperTextItem.CompositeEntity.Opacity = (byte)(Opacity * TitleOpacity);

            // Swaps the back icon only when the kind of input device changes, not on every frame.
            if (IsUsingGamePadIcons != MGame.Instance.IsUsingGamePad)
            {
                IsUsingGamePadIcons = MGame.Instance.IsUsingGamePad;
                SetBackIconSprite();
            }

            base.Update(elapsed);
        }
        
        /// <summary>
        /// Draws the fill and the outline over the current BoundingRectSize, which may be
        /// mid-animation, and then the base item.
        /// </summary>
        public override void Draw(float elapsed)
        {
            Vector2 pivot = GetAbsolutePivot(true);

            Color fillColor = FillColor;
            Color lineColor = LineColor;

            if (Opacity != 255)
            {
                // Scales each color's own alpha by the menu opacity: a fill alpha of 51 at opacity
                // 128 gives 51 × 0.502 ≈ 25.
                fillColor.A = (byte)((float)fillColor.A * ((float)Opacity / 255f));
                lineColor.A = (byte)((float)lineColor.A * ((float)Opacity / 255f));
            }

            Vector2 topleft = Position - pivot;
            D.DrawFilledRectangle(Layer, topleft, BoundingRectSize, fillColor);
            D.DrawRectangleOutline(Layer, topleft, BoundingRectSize, 2, lineColor, false);

            base.Draw(elapsed);
        }
    }
}

using MelodyEngine;
using MelodyHairStyle;
using Microsoft.Xna.Framework;

namespace MelodyEscape.Drawing.GUI
{
    public class GUIItem : SceneItem
    {
        #region Exclusive Variables
        public GUIMenu ParentMenu;
        public int LayoutID;
        /// <summary>
        /// The fade out lasts 6 ticks and the fade in 12, both counted per Update call.
        /// </summary>
        public IceCounter FadeOutCounter = new IceCounter(6f);
        public IceCounter FadeInCounter = new IceCounter(12f);
        #endregion

        public bool IsSelected;
        public bool IsConfirmable = true;
        public bool IsEnabled = true;
        public bool FullOpacityWhenDisabled;
        public MenuFadeStatus FadeStatus;
        public bool FadeOutMenuOnConfirm = true;
        public string TooltipText = string.Empty;
        public GUIItem()
        {
            Name = "GUIItem";
            Pivot = new Vector2(0f);
            IsPivotRelative = true;
            // Fading has to keep updating while the item is invisible.
            UpdateOnlyIfVisible = false;

            SetFadeStatus(MenuFadeStatus.Hidden);
        }

        /// <summary>
        /// Setting the status it already has does nothing, so a fade already running is not
        /// restarted.
        /// </summary>
        public virtual void SetFadeStatus(MenuFadeStatus fadeStatus)
        {
            if (FadeStatus != fadeStatus)
            {
                // Items belonging to an inactive menu, or to none, are capped at half opacity (128
                // instead of 255).
                byte maxOpacity = (byte)(ParentMenu != null && ParentMenu.IsActive ? 255 : 128);

                switch (fadeStatus)
                {
                    case MenuFadeStatus.FadingIn:
                        FadeInCounter.Reset();
                        Opacity = 0;
                        break;

                    case MenuFadeStatus.FadingOut:
                        FadeOutCounter.Reset();
                        Opacity = maxOpacity;
                        break;

                    case MenuFadeStatus.Visible:
                        Opacity = maxOpacity;

                        if (IsSelected && TooltipText != string.Empty)
                        {
                            // Showing the tooltip assumes ParentMenu is set.
                            ParentMenu.Tooltip.Show(TooltipText);
                        }
                        break;

                    case MenuFadeStatus.Hidden:
                        Opacity = 0;
                        break;
                }

                FadeStatus = fadeStatus;
            }
        }

        public enum GUIItemTag
        {
            None,
            Reset,
            Accept,
            AceptVideo,
            AccceptVideoChanges,
            DeclineVideoChanges
        }

        public virtual void Load(IceScene scene)
        {

        }

        public virtual void UpdateColors()
        {
            
        }

        public virtual void Select(bool isMouse)
        {
            // The tooltip is shown only once the menu has fully faded in; a menu still fading in
            // shows it when its items reach Visible.
            if (ParentMenu.FadeStatus == MenuFadeStatus.Visible && TooltipText != string.Empty)
            {
                ParentMenu.Tooltip.Show(TooltipText);
            }

            IsSelected = true;
        }

        public virtual void UnSelect(bool isMouse)
        {
            if (TooltipText != string.Empty)
            {
                ParentMenu.Tooltip.Hide();
            }
            IsSelected = false;
        }

        public virtual void Idle()
        {
            
        }

        public virtual void SetRelativePosition(Vector2 position)
        {
            SetPosition(ParentMenu.Position + position);
        }

        public virtual void SetPosition(Vector2 position)
        {
            this.Position = position;
        }

        public virtual void HandleInput()
        {
            
        }

        public override void Update(float elapsed)
        {
            byte maxOpacity = (byte)(ParentMenu != null && ParentMenu.IsActive ? 255 : 128);

            if (FadeStatus == MenuFadeStatus.FadingIn)
            {
                // Once the counter reaches its end the status turns Visible, and the lerp below
                // then settles on the full value.
                if (FadeInCounter.Decrement())
                {
                    // FadeIn has finished
                    SetFadeStatus(MenuFadeStatus.Visible);
                }

                float prog = FadeInCounter.GetLerpProgress();
                Opacity = IceMath.LerpByte(0, maxOpacity, prog);
            }
            else if (FadeStatus == MenuFadeStatus.FadingOut)
            {
                if (FadeOutCounter.Decrement())
                {
                    // FadeOut has finished
                    FadeStatus = MenuFadeStatus.Hidden;
                }

                float prog = FadeOutCounter.GetLerpProgress();
                Opacity = IceMath.LerpByte(maxOpacity, 0, prog);
            }
            else
            {
                // Outside of fades the opacity is pinned to the status, which follows the menu
                // becoming active or inactive.
                if (FadeStatus == MenuFadeStatus.Hidden)
                {
                    if (Opacity != 0)
                    { Opacity = 0; }
                }
                else
                {
                    if (Opacity != maxOpacity)
                    {
                        Opacity = maxOpacity;
                    }
                }
            }

            base.Update(elapsed);
        }

        public override void Draw(float elapsed)
        {
            base.Draw(elapsed);


        }
    }
}

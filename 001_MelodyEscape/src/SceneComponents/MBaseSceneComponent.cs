using MelodyEngine;
using MelodyEngine.Components;
using MelodyEscape.Drawing;
using Microsoft.Xna.Framework;

namespace MelodyEscape.SceneComponents
{
    public class MBaseSceneComponent : IceSceneComponent
    {
        #region Exclusive Variables

        public Color BackgroundColor = Color.CornflowerBlue;
        public Color TextColor = Color.White;
        #endregion

        protected bool UseDefaultInterfaceColors = true;

        public override void OnRegister()
        {
        }

        public override void Update(float elapsedTime)
        {
        }

        public virtual void Activate()
        {
            // Every interface scene shows the shared background particles on activation.
            MGame.Instance.SceneDirector.InterfaceBackgroundParticles.Visible = true;

            // Subclasses clear this flag to keep their own colors instead of the game-wide
            // interface colors.
            if (UseDefaultInterfaceColors)
            {
                BackgroundColor = MGame.Instance.InterfaceBackgroundColor;
                TextColor = MGame.Instance.InterfaceTextColor;
            }

            // Skipping the write when the tint already matches avoids touching the shared sprite
            // on every activation; a null sprite is tolerated.
            if (MGame.Instance.SceneDirector.InterfaceBackgroundSprite != null && 
                MGame.Instance.SceneDirector.InterfaceBackgroundSprite.Tint != BackgroundColor)
            {
                MGame.Instance.SceneDirector.InterfaceBackgroundSprite.Tint = BackgroundColor;
            }


        }
    }
}

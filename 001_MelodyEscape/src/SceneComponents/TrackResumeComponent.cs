using MelodyEngine;
using MelodyEngine.SceneItems;
using static MelodyEscape.Gameplay.Track;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace MelodyEscape.SceneComponents
{
    public class TrackResumeComponent : MBaseSceneComponent
    {
        #region Exclusive Variables

        private Sprite screenTint;

        private byte initialOpacity;

        /// <summary>
        /// Counts down 180 ticks before play resumes; it is decremented once per Update call rather
        /// than by elapsed time.
        /// </summary>
        private IceCounter DelayCounter = new IceCounter(180f);

        private CompositeEntity countdownEntity;
        #endregion

        public override void Activate()
        {
            // The counter must be reset before the first Update, or a second resume would finish
            // at once.
            DelayCounter.Reset();

            // Stopping first forces the countdown animation to restart from its beginning rather
            // than continue where it stopped last time.
            countdownEntity.Animations[0].Stop();
            countdownEntity.PlayAnimationID(0);
            countdownEntity.Visible = true;

            base.Activate();
        }

        public override void Update(float elapsedTime)
        {
            // Pause input is ignored while the window is inactive or a scene switch is in
            // progress, so a key press cannot start a second transition.
            if (MGame.Instance.IsActive && !MGame.Instance.SceneDirector.IsSwitchingScenes)
            {
                // Check if player has paused the track again
                #region Pause the Game
                if (MelodyEngine.Input.InputCore.IsNewKeyPress(Keys.Escape) || MelodyEngine.Input.InputCore.IsNewButtonPress(Buttons.Start))
                {
                    MGame.Instance.SceneDirector.ShowScene(GameScene.TrackPause);
                    MGame.Instance.UISFXManager.PlaySound(Audio.UISFX.Back);
                    // The early return skips the delay decrement, so the countdown is frozen while
                    // paused.
                    base.Update(elapsedTime);
                    return;
                }
                #endregion Pause the Game
            }

            #region Set Camera Rendering
            // This scene renders through the track scene's camera so the paused level stays
            // visible behind the countdown.
            MelodyEngine.SceneManager.ActiveScene.ActiveCameras[0] = MGame.Instance.TrackScene.ActiveCameras[0];
            #endregion Set Camera Rendering 

            #region Decrement Delay
            // Decrement Delay Timer
            DelayCounter.Decrement();
            #endregion Decrement Delay


            #region Update Graphics
            // Fade in/out
            screenTint.Opacity = (byte)(initialOpacity - (initialOpacity * DelayCounter.GetLerpProgress()));

            // At zero the countdown is hidden before handing control back to the track scene.
            if (DelayCounter.CurrentValue == 0f && !MGame.Instance.SceneDirector.IsSwitchingScenes)
            {
                countdownEntity.Visible = false;
                MGame.Instance.SceneDirector.ShowScene(GameScene.Track);
            }
            else if (MGame.Instance.Settings.EnableHairsSimulation)
            {
                // Hairs are redrawn only while counting down; the render target is reset to the
                // back buffer afterwards so later drawing is not captured by it.
                HairRenderer.RenderHairs();
                HairRenderer.SpriteBatch.Begin();
                BackgroundRenderer.RenderBorders(HairRenderer.SpriteBatch, new Vector2(0f, 448f));
                HairRenderer.SpriteBatch.End();

                MGame.Instance.GraphicsDevice.SetRenderTarget(null);
            }
            #endregion Update Graphics

            base.Update(elapsedTime);
        }

        public override void OnRegister()
        {
            screenTint = Owner.GetSceneItem<Sprite>("Rectangle");


            countdownEntity = Owner.GetSceneItem<CompositeEntity>("Countdown");


            countdownEntity.Visible = false;

            // The tint's authored opacity is captured once at registration and used as the
            // starting point of the fade.
            initialOpacity = screenTint.Opacity;

            Enabled = true;
        }
    }
}

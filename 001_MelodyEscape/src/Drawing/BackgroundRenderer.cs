/*
 * Drives the level backdrop. It holds four themes, indexed by intensity level, and cross-fades
 * between them as the track's intensity changes. It also tints the sky gradient and drives a row
 * of particle lights from live octave FFT data. The constructor builds the themes and starts on
 * the first one. Reset restores the lights and themes to that starting state, then runs
 * UpdateCamera once with zero elapsed time. UpdateCamera runs each frame, and RenderBorders draws
 * the ground border using the transition state that UpdateCamera last recorded.
 */
using MelodyEscape.Gameplay;
using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyReactor;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MelodyEscape.Drawing
{
    public class BackgroundRenderer
    {
        public GraphicsDevice GraphicsDevice { get; private set; }

        /// <summary>
        /// UpdateCamera indexes this array by the integer value of IntensityLevel, so slot i must
        /// hold the theme for level i. A level of 4 or more is outside the array.
        /// </summary>
        private BackgroundTheme[] BackgroundThemes = new BackgroundTheme[4];

        private Sprite MainBackground;

        /// <summary>
        /// Vertical particle speed of the lights for each intensity level, indexed the same way as
        /// BackgroundThemes. Reset always uses the first entry.
        /// </summary>
        private float[] lightsParticlesVelocity = new float[] { 0.5f, 1.0f, 2, 2.2f };

        /// <summary>
        /// The theme shown fully outside transitions. RenderBorders and the sky gradient follow it.
        /// </summary>
        private BackgroundTheme CurrentBackgroundTheme;
        /// <summary>
        /// The theme fading in during a transition; it is null whenever UpdateCamera is not
        /// blending.
        /// </summary>
        private BackgroundTheme TransitionBackgroundTheme;

        /// <summary>
        /// These two fields are written by UpdateCamera and read only by RenderBorders, so the
        /// borders follow the transition state of the last updated frame.
        /// </summary>
        private bool wasInTransition = false;
        private float lastTransitionProgress = 0f;

        public BackgroundRenderer()
        {
            // Looks the sky sprite up in the track scene, so that scene must already be loaded
            // when this renderer is constructed.
            this.MainBackground = MGame.Instance.TrackScene.GetSceneItem<Sprite>("SkyGradient");

            this.BackgroundThemes[0] = new CityTheme(IntensityLevel.Low);
            this.BackgroundThemes[1] = new ForestTheme(IntensityLevel.Moderate);
            this.BackgroundThemes[2] = new MoutainsTheme(IntensityLevel.Med);
            this.BackgroundThemes[3] = new PlainsTheme(IntensityLevel.VeryHigh);

            for (int i = 0; i < BackgroundThemes.Length; i++)
            {
                BackgroundThemes[i].BackgroundRenderer = this;
            }

            CurrentBackgroundTheme = BackgroundThemes[0];
            TransitionBackgroundTheme = null;
        }

        /// <summary>
        /// Puts the lights and themes back to their starting state, then forces a non-transition
        /// update so the visible theme matches the track's current intensity level.
        /// </summary>
        public void Reset(Track track, Camera camera)
        {
            // lights
            for (int i = 0; i < Track.BackgroundLightsEffects.Length; i++)
            {
                Track.BackgroundLightsEffects[i].Visible = MGame.Instance.Settings.EnableBackgroundVisualization;
                Track.BackgroundLightsEffects[i].Opacity = 255;

                // Only the first particle type of each light emitter is driven, here and in
                // UpdateCamera.
                MelodyEngine.SceneItems.ParticlesClasses.ParticleType p = Track.BackgroundLightsEffects[i].Emitter.ParticleTypes[0];
                p.Height.Values[0] = new Vector2(0, 0f);
                p.Width.Values[0] = new Vector2(0, 1.2f);
                p.Velocity.Values[0] = new Vector2(0, lightsParticlesVelocity[0]);
            }

            // background
            if (TransitionBackgroundTheme != null)
            {
                // Fully hides any theme that was halfway faded in, so it cannot linger after the
                // reset.
                TransitionBackgroundTheme.FadeOut(1);
                TransitionBackgroundTheme = null;
            }

            for (int i = 0; i < BackgroundThemes.Length; i++)
            {
                BackgroundThemes[i].Reset();
            }

            // Fades out the previous current theme before switching, because it may not be the
            // first one.
            CurrentBackgroundTheme.FadeOut(1);
            CurrentBackgroundTheme = BackgroundThemes[0];
            CurrentBackgroundTheme.FadeIn(1);
            wasInTransition = false;

            // A null musicData skips the FFT lights block. With isInTransition false, the current
            // theme becomes BackgroundThemes[(int)track.CurrentIntensityLevel], which may differ
            // from the first theme chosen above.
            UpdateCamera(0, track, null, camera, false, 0, IntensityLevel.Low, false);
        }

        public void UpdateCamera(float elapsed, Track track, MusicData musicData, Camera camera, bool isInTransition, float transitionProgress, IntensityLevel transitionLevel, bool freezeLights)
        {
            Color color = track.CurrentBackgroundColor;

            // update main background
            MainBackground.Tint = color;

            // update current background
            CurrentBackgroundTheme.Update(elapsed, track, camera, color);

            if (isInTransition)
            {
                TransitionBackgroundTheme = BackgroundThemes[(int)transitionLevel];

                // When the target theme is already current, nothing fades and wasInTransition
                // keeps its previous value.
                if (TransitionBackgroundTheme != null && TransitionBackgroundTheme != CurrentBackgroundTheme)
                {
                    TransitionBackgroundTheme.Update(elapsed, track, camera, color);

                    CurrentBackgroundTheme.FadeOut(transitionProgress);
                    TransitionBackgroundTheme.FadeIn(transitionProgress);

                    wasInTransition = true;
                    lastTransitionProgress = transitionProgress;

                    // The lights dip out and come back during a transition. The lerp factor toward
                    // the target runs 0 to 1 over each half; for example, progress 0.25 gives a
                    // factor of 0.5 from 255 toward 0, and progress 0.5 starts the second half at
                    // 0.
                    byte opacity;
                    if (transitionProgress < 0.5f)
                    {
                        byte from = 255;
                        opacity = IceMath.LerpByte(from, 0, transitionProgress * 2.0f);
                    }
                    else
                    {
                        byte to = 255;
                        opacity = IceMath.LerpByte(0, to, (transitionProgress - 0.5f) * 2.0f);
                    }

                    for (int i = 0; i < Track.BackgroundLightsEffects.Length; i++)
                    {
                        Track.BackgroundLightsEffects[i].Opacity = opacity;
                        // The lights are hidden whenever the dip reaches zero opacity, and always
                        // when the setting is off.
                        Track.BackgroundLightsEffects[i].Visible = opacity > 0 && MGame.Instance.Settings.EnableBackgroundVisualization;
                    }
                }
            }
            else
            {
                wasInTransition = false;
                // Outside a transition, the theme at the track's current level is fully shown and
                // every other theme is fully hidden.
                for (int i = 0; i < BackgroundThemes.Length; i++)
                {
                    if (i == (int)track.CurrentIntensityLevel)
                    {
                        CurrentBackgroundTheme = BackgroundThemes[i];
                        CurrentBackgroundTheme.FadeIn(1);
                    }
                    else
                    {
                        BackgroundThemes[i].FadeOut(1);
                    }
                }

                TransitionBackgroundTheme = null;
            }

            ((MelodyEngine.SceneItem)Track.SkyBackgroundGradientSprite).Position = ((MelodyEngine.SceneItem)(((ParallaxSpritesBackgroundTheme)CurrentBackgroundTheme).ParallaxSprites[3].Sprite)).Position;
            Rectangle source = ((ParallaxSpritesBackgroundTheme)CurrentBackgroundTheme).ParallaxSprites[3].Sprite.SourceRectangle.Value;
            // Keeps that layer's horizontal window but always samples the full 720-pixel height
            // from the top.
            Track.SkyBackgroundGradientSprite.SourceRectangle = new Rectangle(source.X, 0, source.Width, 720);

            // The lights are driven only while the playback sample lies inside the track.
            if (musicData != null && musicData.MusicInfo.CurrentSampleID >= 0 && musicData.MusicInfo.CurrentSampleID < musicData.MusicInfo.TotalSamples)
            {
                // lights
                if (MGame.Instance.Settings.EnableBackgroundVisualization && !freezeLights)
                {
                    for (int i = 0; i < Track.BackgroundLightsEffects.Length; i++)
                    {
                        // Light i reads octave band i, so the FFT array needs at least as many
                        // entries as there are lights.
                        float fftLevel = MGame.Instance.MelodyReactor.RealTimeOctaveFFTData[i];

                        MelodyEngine.SceneItems.ParticlesClasses.ParticleType p = Track.BackgroundLightsEffects[i].Emitter.ParticleTypes[0];
                        float opacity = 0.14f;
                        // Near-silent bands (below 0.01) make their light fully transparent.
                        if (fftLevel < 0.01f) opacity = 0.00f;

                        p.Opacity.Values[0] = new Vector2(0, opacity);
                        p.Height.Values[0] = new Vector2(0, fftLevel);
                        // Louder bands draw narrower lights: a level of 0 gives width 1.4 and a
                        // level of 1 gives width 1.0.
                        p.Width.Values[0] = new Vector2(0, IceMath.Lerp(1.4f, 1f, fftLevel));
                        p.Velocity.Values[0] = new Vector2(0, lightsParticlesVelocity[(int)track.CurrentIntensityLevel]);
                    }
                }

                // Uses the first light as the visibility state of all of them, and only touches
                // them when that state disagrees with the setting.
                if (Track.BackgroundLightsEffects[0].Visible)
                {
                    if (!MGame.Instance.Settings.EnableBackgroundVisualization)
                    {
                        for (int i = 0; i < Track.BackgroundLightsEffects.Length; i++)
                        {
                            Track.BackgroundLightsEffects[i].Visible = false;
                        }
                    }
                }
                else
                {
                    if (MGame.Instance.Settings.EnableBackgroundVisualization)
                    {
                        for (int i = 0; i < Track.BackgroundLightsEffects.Length; i++)
                        {
                            Track.BackgroundLightsEffects[i].Visible = true;
                        }
                    }
                }
            }
        }

        public void RenderBorders(SpriteBatch spriteBatch, Vector2 pos)
        {
            bool disableFade = false;

            // The two-texture fade is drawn only after a frame that blended themes.
            if (!wasInTransition || disableFade)
            {
                spriteBatch.Draw(CurrentBackgroundTheme.BorderTexture, pos, null, Track.GroundColor, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 0f);
            }
            else
            {
                // Speeds the border fade so that it finishes at three quarters of the transition;
                // for example, a last progress of 0.6 gives 0.8.
                float progress = MathHelper.Clamp(lastTransitionProgress * 1.333f, 0, 1);
                spriteBatch.Draw(CurrentBackgroundTheme.BorderTexture, pos, null, Track.GroundColor * (1 - progress), 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 0f);
                // TransitionBackgroundTheme is non-null here, because every path that sets
                // wasInTransition to true also assigns it a theme, and the paths that clear it
                // also set wasInTransition to false.
                spriteBatch.Draw(TransitionBackgroundTheme.BorderTexture, pos, null, Track.GroundColor * progress, 0f, Vector2.Zero, new Vector2(1f, 1f), SpriteEffects.None, 0f);
            }
        }
    }
}

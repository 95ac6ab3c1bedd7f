/*
 * Plains background theme built from four parallax sprite layers and a fog particle effect whose
 * opacity follows the loudness of the music. The fog is created hidden in the constructor, shown
 * when a fade-in runs with background visualization enabled, and hidden when a fade-out reaches 1
 * or the setting is turned off. Reset tints it with the theme color.
 */
using MelodyEngine;
using MelodyEngine.SceneItems;
using Microsoft.Xna.Framework;

namespace MelodyEscape.Drawing
{
    public class PlainsTheme : ParallaxSpritesBackgroundTheme
    {
        private ParticleEffect FogEffect;

        public PlainsTheme(MelodyReactor.IntensityLevel intensity) : base(intensity)
        {
            ParallaxSprites = new ParallaxSpriteInfo[4];

            // 3 : starfield >> WAY IN BACK
            // 0 : front >> 150.0f
            // 1 : middle >> 140.0f
            // 2 : far >> 156.0f
            ParallaxSprites[3] = new ParallaxSpriteInfo("SmallStarfield", new Vector2(0.014f, 0), 1.0f, 0, new Vector2(1f, 1f), new Vector2(2048, 256), false);
            // The starfield keeps its own colors whatever the theme tint is.
            ParallaxSprites[3].IgnoreTint = true;

            ParallaxSprites[0] = new ParallaxSpriteInfo("FieldsBackgroundFront", new Vector2(0.3f, 0), 1.0f, 150.0f, new Vector2(1f, 0.58f), new Vector2(4096, 1024), false);
            ParallaxSprites[1] = new ParallaxSpriteInfo("FieldsBackgroundMiddle", new Vector2(0.225f, 0), 0.5f, 140.0f, new Vector2(1f, 1f), new Vector2(4096, 1024), false);
            ParallaxSprites[2] = new ParallaxSpriteInfo("FieldsBackgroundFar", new Vector2(0.15f, 0), 0.25f, 156f, new Vector2(1f, 1f), new Vector2(4096, 2048), false);
            
            BorderTexture = MGame.Instance.TrackScene.GetMaterial("WavyBorder").Texture;

            IceScene scene = MGame.Instance.TrackScene;
            // Copied from the "Fog" template and registered at once, so it already exists at the
            // first FadeIn.
            FogEffect = scene.CreateCopy<ParticleEffect>("Fog");
            FogEffect.Visible = false;
            FogEffect.Position = new Vector2(1400f, 355f);
            scene.RegisterSceneItemNow(FogEffect);
        }

        public override void Reset()
        {
            base.Reset();

            Utils.SetParticleEffectColor(FogEffect, Color);
        }

        public override void FadeIn(float progress)
        {
            base.FadeIn(progress);

            // Any non-negative progress qualifies, so the fog appears on the first fade-in call;
            // its opacity starts at 0 and Update sets the real value.
            if (MGame.Instance.Settings.EnableBackgroundVisualization && progress >= 0f && FogEffect.Visible == false)
            {
                FogEffect.Visible = true;
                FogEffect.Opacity = 0;
            }
        }

        public override void FadeOut(float progress)
        {
            base.FadeOut(progress);

            if (progress >= 1f && FogEffect.Visible == true)
            {
                FogEffect.Visible = false;
            }
        }

        public override void Update(float elapsed, MelodyEscape.Gameplay.Track track, Camera camera, Color color)
        {
            base.Update(elapsed, track, camera, color);

            if (FogEffect.Visible)
            {
                if (!MGame.Instance.Settings.EnableBackgroundVisualization)
                {
                    // Turning the setting off hides the fog until the next FadeIn shows it again.
                    FogEffect.Visible = false;
                    
                    return;
                }

                MelodyReactor.MusicData data = MGame.Instance.MelodyReactor.AudioEngine.MusicData;

                float relativeLevel = data.Samples[data.MusicInfo.CurrentSampleID].Level;
                float intensity3Threshold = data.AdjustedLoudnessThresholds[2] - 0.05f;
                float intensity5Threshold = 0.9f;
                // Maps the current sample level linearly from 0.05 below the third loudness
                // threshold up to 0.9, clamped to 0..1. With a threshold of 0.55 the lower bound
                // is 0.5, so a level of 0.7 gives (0.7 − 0.5) / 0.4 = 0.5.
                float calmLevel = MathHelper.Clamp((relativeLevel - intensity3Threshold) / (intensity5Threshold - intensity3Threshold), 0f, 1f);

                // Opacity runs from 174 at calmLevel 0 to 238 at 1, then is scaled by
                // TransitionOpacity and clamped to a byte; calmLevel 0.5 at full transition gives
                // 206.
                FogEffect.Opacity = (byte)IceMath.Clamp((int)((174f + 64f * calmLevel) * TransitionOpacity), 0, 255);
            }
        }
    }
}

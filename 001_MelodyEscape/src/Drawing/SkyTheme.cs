/*
 * Builds a sky background from four parallax layers (a starfield and three cloud layers) plus two
 * rows of nine particle pillars, one along the bottom edge and one along the top, whose heights
 * follow live octave spectrum data. The constructor creates and registers every pillar hidden.
 * FadeIn reveals them at zero opacity when background visualization is enabled. Update then drives
 * each bottom pillar from the spectrum and mirrors its settings onto the matching top pillar, and
 * FadeOut hides them again once the fade completes. The Visible flag of the first bottom pillar is
 * the shared state that gates all three methods.
 */
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework;
using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyReactor;
using MelodyEscape.Gameplay;

namespace MelodyEscape.Drawing
{
    /// <summary>
    /// Class for visualizing a sky-surface background
    /// (parallax sprites and particles).
    /// </summary>
    public class SkyTheme : ParallaxSpritesBackgroundTheme
    {

        /// <summary>
        /// Pillars along the top edge; each index pairs with the same index in the bottom array and
        /// copies that pillar's particle settings.
        /// </summary>
        private ParticleEffect[] BackgroundLightsEffectsTop;
        private ParticleEffect[] BackgroundLightsEffectsBottom;

        /// <summary>
        /// Class constructor.
        /// </summary>
        public SkyTheme(
            IntensityLevel intensity) :
            base(intensity)
        {
            // Slots are filled out of order: index 3 is the starfield, and indices 0 to 2 are the
            // clouds from front to far.
            ParallaxSprites = new ParallaxSpriteInfo[4];
            ParallaxSprites[3] = new ParallaxSpriteInfo("SkyStarfield", new Vector2(0.4f), 1f, 0, new Vector2(1f, 1f), new Vector2(512), false);
            ParallaxSprites[0] = new ParallaxSpriteInfo("CloudsFront", new Vector2(0.85f, 0.85f), 1.95f, 0, new Vector2(1f, 1f), new Vector2(2048, 1024), false);
            ParallaxSprites[1] = new ParallaxSpriteInfo("CloudsMiddle", new Vector2(0.6f), 1f, 0, new Vector2(1f, 1f), new Vector2(2048), false);
            ParallaxSprites[2] = new ParallaxSpriteInfo("CloudsFar", new Vector2(0.45f), 0.5f, 0f, new Vector2(1f, 1f), new Vector2(2048), false);
            BorderTexture = MGame.Instance.TrackScene.GetMaterial("GrassBorder").Texture;
            // Layers set draw order: the front clouds use 13 and the middle clouds 14, while the
            // far clouds and the starfield share 15.
            ParallaxSprites[2].Sprite.Layer = 15;
            ParallaxSprites[1].Sprite.Layer = 14;
            ParallaxSprites[0].Sprite.Layer = 13;
            ParallaxSprites[3].Sprite.Layer = 15;
            ParallaxSprites[3].IgnoreTint = true;

            BackgroundLightsEffectsBottom = new ParticleEffect[9];
            BackgroundLightsEffectsTop = new ParticleEffect[9];

            // Nine pillars are spaced 142 units apart from x = 71, so pillar 0 sits at 71 and
            // pillar 8 at 71 + 142 * 8 = 1207, with the bottom row at y = 740.
            for (int i = 0; i < BackgroundLightsEffectsBottom.Length; i++)
            {
                BackgroundLightsEffectsBottom[i] = MGame.Instance.TrackScene.CreateCopy<ParticleEffect>("DarkPillarsBottom");
                BackgroundLightsEffectsBottom[i].Position = new Vector2(71 + 142 * i, 740);
                BackgroundLightsEffectsBottom[i].Emitter.ParticleTypes[0].Width.Values[0] = new Vector2(0f, 0.7f);
                // Height starts as a zero range; Update replaces it with a spectrum-driven range
                // each frame.
                BackgroundLightsEffectsBottom[i].Emitter.ParticleTypes[0].Height.Values[0] = new Vector2(0f, 0f);
                BackgroundLightsEffectsBottom[i].Emitter.ParticleTypes[0].Velocity.Values[0] = new Vector2(0f, 0f);
                BackgroundLightsEffectsBottom[i].Emitter.ParticleTypes[0].Opacity.Values[0] = new Vector2(0f, 0.03f);
                // Created hidden so nothing draws until FadeIn reveals them.
                BackgroundLightsEffectsBottom[i].Visible = false;
                MGame.Instance.TrackScene.RegisterSceneItem(BackgroundLightsEffectsBottom[i]);
            }
            for (int i = 0; i < BackgroundLightsEffectsTop.Length; i++)
            {
                BackgroundLightsEffectsTop[i] = MGame.Instance.TrackScene.CreateCopy<ParticleEffect>("DarkPillarsTop");
                BackgroundLightsEffectsTop[i].Position = new Vector2(71 + 142 * i, -20);
                // Top pillars copy the initial ranges already set on the bottom pillar with the
                // same index, so the bottom loop must run before this one.
                BackgroundLightsEffectsTop[i].Emitter.ParticleTypes[0].Width.Values[0] = BackgroundLightsEffectsBottom[i].Emitter.ParticleTypes[0].Width.Values[0];
                BackgroundLightsEffectsTop[i].Emitter.ParticleTypes[0].Height.Values[0] = BackgroundLightsEffectsBottom[i].Emitter.ParticleTypes[0].Height.Values[0];
                BackgroundLightsEffectsTop[i].Emitter.ParticleTypes[0].Velocity.Values[0] = BackgroundLightsEffectsBottom[i].Emitter.ParticleTypes[0].Velocity.Values[0];
                BackgroundLightsEffectsTop[i].Emitter.ParticleTypes[0].Opacity.Values[0] = BackgroundLightsEffectsBottom[i].Emitter.ParticleTypes[0].Opacity.Values[0];
                BackgroundLightsEffectsTop[i].Visible = false;
                MGame.Instance.TrackScene.RegisterSceneItem(BackgroundLightsEffectsTop[i]);
            }
        }

        public override void FadeIn(float progress)
        {
            base.FadeIn(progress);
            // Reveals the pillars only once, because the Visible check on the first bottom pillar
            // stops later calls during the fade from resetting opacity. Opacity starts at zero,
            // and Update then raises it from TransitionOpacity.
            if (MGame.Instance.Settings.EnableBackgroundVisualization && progress >= 0f && BackgroundLightsEffectsBottom[0].Visible == false)
            {
                for (int j = 0; j < BackgroundLightsEffectsTop.Length; j++)
                {
                    BackgroundLightsEffectsTop[j].Visible = true;
                    BackgroundLightsEffectsBottom[j].Visible = true;
                    BackgroundLightsEffectsTop[j].Opacity = 0;
                    BackgroundLightsEffectsBottom[j].Opacity = 0;
                }
            }
        }
        public override void FadeOut(float progress)
        {
            base.FadeOut(progress);
            // Hides the pillars only when the fade is complete (progress reaches 1), and only if
            // they are still shown.
            if (progress >= 1f && BackgroundLightsEffectsBottom[0].Visible == true)
            {
                for (int j = 0; j < BackgroundLightsEffectsTop.Length; j++)
                {
                    BackgroundLightsEffectsTop[j].Visible = false;
                    BackgroundLightsEffectsBottom[j].Visible = false;
                }
            }
        }

        public override void Update(float elapsed, Track track, Camera camera, Color color)
        {
            base.Update(elapsed, track, camera, color);
            // Pillars are driven only when visualization is enabled and FadeIn has shown them.
            if (MGame.Instance.Settings.EnableBackgroundVisualization && BackgroundLightsEffectsBottom[0].Visible == true)
            {
                MusicData data = MGame.Instance.MelodyReactor.AudioEngine.MusicData;
                float height;
                for (int i = 0; i < BackgroundLightsEffectsBottom.Length; i++)
                {
                    BackgroundLightsEffectsBottom[i].Layer = 16;
                    // TransitionOpacity is scaled to the 0 to 255 byte range, so 0.5 gives 255 *
                    // 0.5 = 127.5, which is truncated to 127.
                    BackgroundLightsEffectsBottom[i].Opacity = (byte)(255f * TransitionOpacity);
                    // Pillar i takes octave band i of the real-time FFT data, so the data must
                    // hold at least nine bands; a band value of 1.2 gives a height range of 0 to
                    // 0.6.
                    height = data.RealTimeOctaveFFTData[i] / 2f;
                    BackgroundLightsEffectsBottom[i].Emitter.ParticleTypes[0].Height.Values[0] =
                       new Vector2(0f, height);
                    // The top pillar mirrors the bottom pillar's opacity range, layer, opacity and
                    // new height each frame, so both rows move together.
                    BackgroundLightsEffectsTop[i].Emitter.ParticleTypes[0].Opacity.Values[0] = BackgroundLightsEffectsBottom[i].Emitter.ParticleTypes[0].Opacity.Values[0];
                    BackgroundLightsEffectsTop[i].Layer = BackgroundLightsEffectsBottom[i].Layer;
                    BackgroundLightsEffectsTop[i].Opacity = BackgroundLightsEffectsBottom[i].Opacity;
                    BackgroundLightsEffectsTop[i].Emitter.ParticleTypes[0].Height.Values[0] = BackgroundLightsEffectsBottom[i].Emitter.ParticleTypes[0].Height.Values[0];
                }
            }
        }


    }
}

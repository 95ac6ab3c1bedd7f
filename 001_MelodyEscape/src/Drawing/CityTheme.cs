/*
 * Builds a city background from three tinted parallax layers and an untinted starfield, with a
 * rain particle effect and six scrolling spotlights on top that react to the music. The
 * constructor creates and registers these extra scene items, with the rain at zero opacity. FadeIn
 * shows them at zero opacity when background visualization is on, and FadeOut hides them once it
 * completes. Each Update first runs the parallax and base updates so TransitionOpacity is current.
 * It then sets the rain and spotlight opacity from the current music sample level times
 * TransitionOpacity, and scrolls the spotlights left, wrapping them back to the right.
 */
using Microsoft.Xna.Framework;

using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyEscape.Gameplay;
using MelodyReactor;


namespace MelodyEscape.Drawing
{
	public class CityTheme : ParallaxSpritesBackgroundTheme
	{
		private ParticleEffect rainEffect;
		private CompositeEntity[] spotlights;

		public CityTheme(IntensityLevel intensity)
			: base(intensity)
		{
			// Index 3 is the starfield; it sets IgnoreTint so the parallax update never tints it
			// toward black with the track colour.
			ParallaxSprites = new ParallaxSpriteInfo[4];
			ParallaxSprites[3] = new ParallaxSpriteInfo("SmallStarfield", new Vector2(0.014f, 0f), 1, 0, new Vector2(1f, 1f), new Vector2(2048, 256));
			ParallaxSprites[3].IgnoreTint = true;

			// A layer's index also sets its tint in the parallax update (0.4 plus 0.15 per index)
			// and its source offset (1024 per index).
			ParallaxSprites[0] = new ParallaxSpriteInfo("CityBackgroundFront", new Vector2(0.12f, 0f), 1.5f, -100, new Vector2(1f, 0.55f), new Vector2(4096, 1024));
			ParallaxSprites[1] = new ParallaxSpriteInfo("CityBackgroundMiddle", new Vector2(0.08f, 0f), 1f, 20, new Vector2(1f, 0.72f), new Vector2(4096, 1024));
			ParallaxSprites[2] = new ParallaxSpriteInfo("CityBackgroundFar", new Vector2(0.06f, 0f), .5f, 90, new Vector2(1f, 0.65f), new Vector2(4096, 2048));
			BorderTexture = MGame.Instance.TrackScene.GetMaterial("CityBorder").Texture;

			IceScene scene = MGame.Instance.TrackScene;
			// Rainy effect (particle effect)
			rainEffect = scene.CreateCopy<ParticleEffect>("Rain");
			// Overrides the first emission angle value of the copied emitter.
			rainEffect.Emitter.EmissionAngle.Values[0] = new Vector2(0, 79);
			rainEffect.Position = new Vector2(550, -100f);
			rainEffect.Opacity = 0;
			
			scene.RegisterSceneItem(rainEffect);

			// Spotlights in the background
			spotlights = new CompositeEntity[6];
			for (int i = 0; i < spotlights.Length; i++)
			{
				spotlights[i] = scene.CreateCopy<CompositeEntity>("Spotlight");
				// Spotlights sit 320 apart from x = 0 to 1600, so all six fill the 1920-unit span
				// that the wrap in Update cycles through.
				spotlights[i].Position = new Vector2(320 * i, 400);
				// Animation start points run 0, 100, 200, 300, 0, 100, so adjacent spotlights
				// begin at different points of their animation.
				spotlights[i].Animations[0].SetCurrentLife(100 * (i % 4));
				scene.RegisterSceneItem(spotlights[i]);
			}
		}

		/// <summary>
		/// Start to fade in everything, start the particle effect when starting this theme.. and everything else in the scene
		/// </summary>
		/// <param name="progress">Progression of the fading</param>
		public override void FadeIn(float progress)
		{
			base.FadeIn(progress);
			if (MGame.Instance.Settings.EnableBackgroundVisualization && progress >= 0F)
			{
				// Only the first call after a hide resets opacity to 0; later calls leave it for
				// Update to raise through TransitionOpacity.
				if (!rainEffect.Visible)
				{
					rainEffect.Visible = true;
					rainEffect.Opacity = 0;
					foreach (CompositeEntity spotlight in spotlights)
					{
						spotlight.Visible = true;
						spotlight.Opacity = 0;
					}
				}
			}
		}

		/// <summary>
		/// Start to fade out everything, hide the particle effect when fade out complete
		/// </summary>
		/// <param name="progress">Progression of the fading</param>
		public override void FadeOut(float progress)
		{
			base.FadeOut(progress);
			// Before completion the items stay visible and dim through TransitionOpacity; at
			// completion they are hidden.
			if (progress >= 1f)
			{
				if (rainEffect.Visible)
				{
					rainEffect.Visible = false;
					foreach (CompositeEntity spotlight in spotlights)
					{
						spotlight.Visible = false;
					}
				}
			}
		}

		public override void Update(float elapsed, Track track, Camera camera, Color color)
		{
			// base.Update must come first, because it recomputes the TransitionOpacity used below.
			base.Update(elapsed, track, camera, color);
			if (MGame.Instance.Settings.EnableBackgroundVisualization && rainEffect.Visible)
			{
				float timeFactor = 1f;
				if (!IceCore.IsUsingFixedTimeStep)
				{
					// With a variable time step, movement scales with frame time against 60 fps. A
					// 1/30 s frame gives a timeFactor of 2 and a 0.8-unit step.
					timeFactor = elapsed * 60;
				}
				float scrolling = 0.4f * timeFactor;
				float spawnPositionX = -1280f / 4;

				// StaticCentered stops the spotlights, and Cyclic halves their speed, as the
				// parallax layers halve their factors in that mode.
				if (MGame.Instance.Settings.ScrollingMode == (int)(GameScrollingMode.StaticCentered))
				{
					scrolling = 0f;
				}
				else if (MGame.Instance.Settings.ScrollingMode == (int)(GameScrollingMode.Cyclic))
				{
					scrolling /= 2;
				}

				MusicData musicData = MGame.Instance.MelodyReactor.AudioEngine.MusicData;
				float level = musicData.Samples[musicData.MusicInfo.CurrentSampleID].Level;
				// Sample 0 is treated as silence.
				if (musicData.MusicInfo.CurrentSampleID == 0)
				{
					level = 0;
				}
				// Rain stays at 192 when silent and gains up to 126 with level; at level 0.5 and
				// full transition, 192 + 63 = 255. Clamping keeps the byte cast in range.
				rainEffect.Opacity = (byte)MathHelper.Clamp((int)(((192 + (63 * level * 2)) * TransitionOpacity)),
						0, 255);

				// spotlights scrolling from the right of the screen to the left
				foreach (CompositeEntity spotlight in spotlights)
				{
					spotlight.Opacity = (byte)MathHelper.Clamp((int)(((24 + (180 * level)) * TransitionOpacity)),
						0, 255);
					// Louder music widens each beam: level 0 gives an x-scale of 0.65 and level 1
					// gives 2.05.
					spotlight.Scale = new Vector2((level * 1.4f) + 0.65f, 1f);
					spotlight.PositionX -= scrolling;
					// The wrap keeps the overshoot, so the 320 spacing holds. At x = −320.4 the
					// range is 0.4, and the spotlight moves to 1600 − 0.4 = 1599.6.
					if (spotlight.PositionX < spawnPositionX)
					{

						float range = spawnPositionX - spotlight.PositionX;
						spotlight.PositionX = 1280f - spawnPositionX - range;
					}
				}
			}
		}
	}
}

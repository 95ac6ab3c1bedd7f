using Microsoft.Xna.Framework;

using MelodyEngine;
using MelodyEngine.SceneItems;
using MelodyEscape.Gameplay;
using MelodyReactor;

namespace MelodyEscape.Drawing
{

	public class ParallaxSpritesBackgroundTheme : BackgroundTheme
	{
		/// <summary>
		/// Contains all the sprites used to create the parallax
		/// </summary>
		public ParallaxSpriteInfo[] ParallaxSprites;

		/// <summary>
		/// Percentage used to tint the closest sprite
		/// </summary>
		public float BaseTintFactor = 0.4f;

		/// <summary>
		/// Percentage used to tint the distance between two sprites
		/// </summary>
		public float LayerTintFactor = 0.15f;

		public ParallaxSpritesBackgroundTheme(IntensityLevel intensity)
			: base(intensity)
		{
		}
		
		/// <summary>
		/// Update the background theme (and the parallax sprites contained in it)
		/// </summary>
		/// <param name="elapsed">Time elapsed since last frame</param>
		/// <param name="track">Track</param>
		/// <param name="camera">Global scene camera</param>
		/// <param name="color">Color this theme should be set to (used mostly for lerping between two themes)</param>
		public override void Update(float elapsed, Track track, Camera camera, Color color)
		{
			// ParallaxSprites must be set by the subclass before the first Update, or this loop
			// throws.
			for (int i = 0; i < ParallaxSprites.Length; i++)
			{
				ParallaxSprites[i].Sprite.Visible = true;
				if (!ParallaxSprites[i].IgnoreTint)
				{
					// Deeper layers get more of the background colour: with the defaults, layer 0
					// is 40% and layer 2 is 70% of the way from black.
					ParallaxSprites[i].Sprite.Tint = IceMath.Lerp(Microsoft.Xna.Framework.Color.Black, track.CurrentBackgroundColor, BaseTintFactor + (i * LayerTintFactor));
				}

				// It is setup this way rather than having four loaded textures for each backgrounds
				// because it was easier to give control to artist by providing a texture looping horizontally infinitely
				// with no gaps, without having to worry about where the cloud will appear on the screen.
				ParallaxSprites[i].Sprite.PositionX = -10f;
				Vector2 factor = ParallaxSprites[i].ParallaxFactors;
				if (MGame.Instance.Settings.ScrollingMode == (int)(GameScrollingMode.Cyclic))
				{
					// Cyclic scrolling moves layers at half their parallax speed.
					factor /= 2;
				}
				// Scrolling is done by moving the source rectangle over a horizontally repeating
				// texture; each layer starts 1024 texels further in so layers do not line up.
				float x = (camera.PositionX * (factor.X / ParallaxSprites[i].Sprite.Scale.X) * (ParallaxSprites[i].Sprite.FlipHorizontal ? -1 : 1)) + (1024f + (i * 1024));
				if (MGame.Instance.Settings.ScrollingMode == (int)(GameScrollingMode.StaticCentered))
				{
					x = 200 + (i * 1024);
				}
				float y = 0;
				// The source rectangle only takes whole texels, so the fractional part is applied
				// as a sub-pixel shift of the sprite position. For x = 1500.25 at scale 2, the
				// rectangle starts at 1500 and the sprite moves 0.5 pixels left.
				int xInt = (int)x;
				float xFrac = x - xInt;
				if (xFrac != 0)
				{
					ParallaxSprites[i].Sprite.PositionX -= xFrac * ParallaxSprites[i].Sprite.Scale.X * (ParallaxSprites[i].Sprite.FlipHorizontal ? -1 : 1);
				}
				// Layers with no vertical parallax keep y at 0 and their current PositionY.
				if (factor.Y > 0)
				{
					ParallaxSprites[i].Sprite.PositionY = -10f;
					y = (camera.PositionY * (factor.Y / ParallaxSprites[i].Sprite.Scale.Y) * (ParallaxSprites[i].Sprite.FlipVertical ? -1 : 1)) + (1024f + (i * 1024));
					if (MGame.Instance.Settings.ScrollingMode == (int)(GameScrollingMode.StaticCentered))
					{
						y = 0 + (i * 1024);
					}
					int yInt = (int)y;
					float yFrac = y - yInt;
					if (yFrac != 0)
					{
						ParallaxSprites[i].Sprite.PositionY -= yFrac * ParallaxSprites[i].Sprite.Scale.Y * (ParallaxSprites[i].Sprite.FlipVertical ? -1 : 1);
					}
				}
				// Assumes every sprite has a SourceRectangle; Value throws if it is null.
				Rectangle newRect = ParallaxSprites[i].Sprite.SourceRectangle.Value;
				newRect.X = (int)x;
				newRect.Y = (int)y;
				ParallaxSprites[i].Sprite.SourceRectangle = newRect;
			}
			base.Update(elapsed, track, camera, color);
		}

		/// <summary>
		/// Set opacity to all the parallax sprites
		/// </summary>
		/// <param name="opacity">Opacity</param>
		/// <param name="visibleState">If we should set the Visible field to all of them</param>
		public void SetOpacity(byte opacity, bool visibleState)
		{
			for (int i = 0; i < ParallaxSprites.Length; i++)
			{
				ParallaxSprites[i].Sprite.Opacity = opacity;
				ParallaxSprites[i].Sprite.Visible = visibleState;
			}
		}

		/// <summary>
		/// Fade the parallax sprites in using the GlobalOpacity
		/// </summary>
		/// <param name="progress">Progression of the fading in</param>
		public override void FadeIn(float progress)
		{
			base.FadeIn(progress);
			// Sprites become visible on the first call; opacity follows progress from 0 to 255.
			SetOpacity(IceMath.LerpByte(0, 255, progress), true);
		}

		/// <summary>
		/// Fade the parallax sprites out using the GlobalOpacity
		/// </summary>
		/// <param name="progress">Progression of the fading out</param>
		public override void FadeOut(float progress)
		{
			base.FadeOut(progress);
			// Sprites stay visible until progress reaches 1, then are hidden.
			SetOpacity(IceMath.LerpByte(255, 0, progress), progress < 1 ? true : false);
		}
	}
}

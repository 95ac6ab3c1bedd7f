using MelodyEngine;
using MelodyEngine.SceneItems;
using Microsoft.Xna.Framework;

namespace MelodyEscape.Drawing
{
    /// <summary>
    /// A forest backdrop of three tree layers and a starfield.
    /// </summary>
    public class ForestTheme : ParallaxSpritesBackgroundTheme
    {
        public ForestTheme(MelodyReactor.IntensityLevel intensity) : base(intensity)
        {
            // Slot 3 is the starfield, drawn furthest back; slots 0 to 2 are the front, middle and
            // far tree layers.
            ParallaxSprites = new ParallaxSpriteInfo[4];

            ParallaxSprites[3] = new ParallaxSpriteInfo("SmallStarfield", new Vector2(0.014f, 0), 1.0f, 0, new Vector2(1f, 1f), new Vector2(2048, 256), false);
            ParallaxSprites[3].IgnoreTint = true;

            ParallaxSprites[0] = new ParallaxSpriteInfo("ForestBackgroundFront", new Vector2(0.25f, 0), 1.0f, 120.0f, new Vector2(1f, 0.6f), new Vector2(4096, 1024), false);
            ParallaxSprites[1] = new ParallaxSpriteInfo("ForestBackgroundMiddle", new Vector2(0.18f, 0), 0.75f, 110.0f, new Vector2(1f, 0.8f), new Vector2(4096, 1024), false);
            ParallaxSprites[2] = new ParallaxSpriteInfo("ForestBackgroundFar", new Vector2(0.1f, 0), 0.5f, 100.0f, new Vector2(1f, 1f), new Vector2(4096, 2048), false);

            BorderTexture = MGame.Instance.TrackScene.GetMaterial("GrassBorder").Texture;
        }
    }
}

using MelodyEngine;
using MelodyEngine.SceneItems;
using Microsoft.Xna.Framework;

namespace MelodyEscape.Drawing
{
    /// <summary>
    /// A mountains backdrop of three ridge layers and a starfield.
    /// </summary>
    public class MoutainsTheme : ParallaxSpritesBackgroundTheme
    {
        public MoutainsTheme(MelodyReactor.IntensityLevel intensity) : base(intensity)
        {
            // Slot 3 is the starfield, drawn furthest back; slots 0 to 2 are the front, middle and
            // far ridges.
            ParallaxSprites = new ParallaxSpriteInfo[4];

            ParallaxSprites[3] = new ParallaxSpriteInfo("SmallStarfield", new Vector2(0.014f, 0), 1.0f, 0, new Vector2(1f, 1f), new Vector2(2048, 256), false);
            ParallaxSprites[3].IgnoreTint = true;

            ParallaxSprites[0] = new ParallaxSpriteInfo("MountainsBackgroundFront", new Vector2(0.2f, 0), 1.0f, 130.0f, new Vector2(1f, 0.6f), new Vector2(4096, 1024), false);
            ParallaxSprites[1] = new ParallaxSpriteInfo("MountainsBackgroundMiddle", new Vector2(0.12f, 0), 0.5f, 100.0f, new Vector2(1f, 1f), new Vector2(4096, 1024), false);
            ParallaxSprites[2] = new ParallaxSpriteInfo("MountainsBackgroundFar", new Vector2(0.06f, 0), 0.25f, 80.0f, new Vector2(1f, 1f), new Vector2(4096, 2048), false);

            BorderTexture = MGame.Instance.TrackScene.GetMaterial("GrassBorder").Texture;
        }
    }
}

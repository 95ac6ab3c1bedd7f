/*
 * Makes a hidden, fully transparent copy of a named track-scene sprite. It scales the copy so its
 * texture fills a target size, clips its source rectangle to match that scale, and registers it
 * with the track scene.
 */
using Microsoft.Xna.Framework;
using MelodyEngine.SceneItems;
using MelodyReactor;
using MelodyEngine;

namespace MelodyEscape.Drawing
{
    public class ParallaxSpriteInfo
    {
        public Sprite Sprite;
        public Vector2 ParallaxFactors = new Vector2(0, 0);
        public float Scale = 1;

        public Vector2 TargetSize;
        public Vector2 TextureSize;
        public Vector2 FinalTextureSize;

        public Vector2 Offset;

        public bool IgnoreTint;

        public Vector2 InitialPosition;

        public ParallaxSpriteInfo(string spriteName, Vector2 parallaxFactors, float scale, float verticalOffset, Vector2 sourceClipFactor, Vector2 targetSize, bool ignoreTint = false)
        {
            Sprite = MGame.Instance.TrackScene.CreateCopy<Sprite>(spriteName);
            Sprite.Visible = false;
            Sprite.Opacity = 0;
            InitialPosition = Sprite.Position = new Vector2(0, verticalOffset);
            ParallaxFactors = parallaxFactors;
            Scale = scale;

            TextureSize = new Vector2(Sprite.Material.Texture.Width, Sprite.Material.Texture.Height);
            TargetSize = targetSize;
            this.IgnoreTint = ignoreTint;

            // Per-axis ratio from texture pixels to target size. For example, a 512-pixel-wide
            // texture with a target width of 1024 gives 2, which is then multiplied by the scale
            // argument.
            Vector2 conversionFactor = targetSize / TextureSize;

            Sprite.Scale = scale * conversionFactor;
            FinalTextureSize = TextureSize * Sprite.Scale;

            // With positive vertical parallax, the clip height is 740 divided by the vertical
            // scale, so the scaled span is 740 units. Otherwise it is the texture height times the
            // vertical clip factor.
            int finalHeightpx = (parallaxFactors.Y > 0) ? (int)(740 / Sprite.Scale.Y) : (int)((TextureSize.Y * sourceClipFactor.Y));
            // The width is divided by the horizontal scale, so the clipped strip spans 1300 units
            // after scaling.
            Sprite.SourceRectangle = new Rectangle(0, 0, (int)(1300 / Sprite.Scale.X), finalHeightpx);
            MGame.Instance.TrackScene.RegisterSceneItem(Sprite);
        }
    }
}

/*
 * Holds one cross-section of a trail: a segment centred on Position whose two end vertices come
 * from DirectionVector and Length, and whose alpha fades on each Update.
 */
using Microsoft.Xna.Framework;

namespace MelodyEscape.Drawing
{
    public struct TrailSlice
    {
        public Vector2 Position;
        public Vector2 DirectionVector;
        public float Length;

        public Color Color;
        public float ColorAlpha;
        public float Opacity;

        public float FadeInFactor;

        public bool Enabled;

        public void GetVerticesPosition(int posIndex, Vector2[] vertices)
        {
            float width = Length;
            Vector2 off = DirectionVector * (width / 2);
            // vertices needs at least two slots. The ends lie DirectionVector × Length/2 on either
            // side of Position.
            vertices[0] = Position - off;
            vertices[1] = Position + off;
        }

        public void Update(float alphaDecay)
        {
            if (Opacity > 0)
            {
                // Opacity falls by alphaDecay and stops at 0. Alpha is ColorAlpha × Opacity × 255,
                // so 1 × 0.5 gives 127.
                Opacity -= alphaDecay;
                if (Opacity < 0)
                {
                    Opacity = 0;
                }
            }
            Color.A = (byte)(ColorAlpha * Opacity * 255f);
        }
    }
}

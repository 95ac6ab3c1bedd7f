/*
 * Runtime hairstyle made of HairLock objects that it drives as a group: updates, impulses, moves,
 * velocity resets and Construct calls are forwarded to every lock in list order. DrawVolume lets
 * each lock append vertices to one shared buffer, then draws them in a single indexed
 * triangle-list call using a precomputed index list that turns every four consecutive vertices
 * into two triangles. Setting Position shifts all locks by the change in position. The drawing
 * methods pass a zero origin to each lock.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Xml.Serialization;

namespace MelodyHairStyle
{
    public class Haircut
    {
        /// <summary>
        /// Capacity of the shared vertex buffer; the index list is sized from it, and the highest
        /// index, 5119, fits in the 16-bit indices.
        /// </summary>
        public const int VERTICE_BUFFER_SIZE = 5120;

        List<HairLock> _hairLocks;
        Vector2 _position;                                // Upper left position

        public Color Color = Color.White;

        public Vector2 Gravity;                             // Gravity to apply to all locks in this hairstyle

        public VertexPositionColorTexture[] Vertices = new VertexPositionColorTexture[VERTICE_BUFFER_SIZE];
        int verticesToRender;

        public Texture2D Texture { get; set; }
        public Rectangle StaticSpriteArea;

        short[] triangleListIndices;

        [XmlIgnore]
        public Vector2 Position
        {
            get { return _position; }
            set
            {
                // Moving the haircut also displaces the hair locks by the same amount.
                if (HairLocks != null && HairLocks.Count > 0)
                {
                    // The delta is taken before _position is overwritten, e.g. moving from (10,5)
                    // to (12,5) shifts every lock by (2,0).
                    Vector2 displacement = value - _position;
                    Move(ref displacement);
                }
                _position = value;
            }
        }
        [XmlIgnore]
        public int VerticesCount;

        public Haircut()
        {
            // Assigned before _hairLocks exists, so the setter's null check keeps this first
            // assignment from touching any lock.
            Position = new Vector2(0, 0);
            _hairLocks = new List<HairLock>();

            // Indices depend only on buffer size, so they are built once here.
            InitializeTriangleList();
        }

        public void Update(float elapsed)
        {
            for (int i = 0; i < _hairLocks.Count; i++)
            {
                _hairLocks[i].Update(elapsed);
            }
        }

        // Applies a displacement to every hair lock
        private void Move(ref Vector2 displacement)
        {
            for (int i = 0; i < _hairLocks.Count; i++)
            {
                _hairLocks[i].Move(ref displacement);
            }
        }

        public void CancelVelocity()
        {
            for (int i = 0; i < _hairLocks.Count; i++)
            {
                _hairLocks[i].CancelVelocity();
            }
        }

        public void FinalTouch()
        {
            for (int i = 0; i < _hairLocks.Count; i++)
            {
                _hairLocks[i].Construct();
            }
        }

        public List<HairLock> HairLocks
        {
            get { return _hairLocks; }
            set { _hairLocks = value; }
        }
        /// <summary>
        /// The Position assignment already moves every lock through the setter; each lock then also
        /// receives OffsetPos with the same offset.
        /// </summary>
        public void Offset(Vector2 offset)
        {
            Position += offset;
            for (int i = 0; i < _hairLocks.Count; i++)
            {
                _hairLocks[i].OffsetPos(offset);
            }
        }

        public void DrawVolume(BasicEffect basicEffect)
        {
            // Reset on every call; each lock writes after the vertices of the locks before it and
            // advances the count through the ref.
            verticesToRender = 0;
            for (int i = 0; i < _hairLocks.Count; i++)
            {
                _hairLocks[i].DrawHairVolume(Vector2.Zero, Vertices, ref verticesToRender);
            }

            if (verticesToRender > 0)
            {
                VerticesCount = verticesToRender;
                // Linear filtering with clamped addressing, so texture coordinates at sprite edges
                // do not wrap to the opposite side.
                basicEffect.GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
                basicEffect.Texture = Texture;

                foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();
                    // Two triangles per four vertices, so the primitive count is half the vertex
                    // count, e.g. 40 vertices give 20 triangles from 60 indices.
                    basicEffect.GraphicsDevice.DrawUserIndexedPrimitives(
                        PrimitiveType.TriangleList,
                        Vertices,
                        0,
                        verticesToRender,
                        triangleListIndices,
                        0,
                        verticesToRender / 2);
                }
            }
        }

        public void DrawHairLines(PrimitiveBatch primitiveBatch)
        {
            for (int i = 0; i < _hairLocks.Count; i++)
            {
                _hairLocks[i].DrawWireFrame(Vector2.Zero, primitiveBatch);
            }
        }

        public void DrawPoints(SpriteBatch spriteBatch, Texture2D texture)
        {
            for (int i = 0; i < _hairLocks.Count; i++)
            {
                _hairLocks[i].DrawPoints(Vector2.Zero, spriteBatch, texture);
            }
        }

        public void SetImpulse(float elapsedTime, Vector2 impulse)
        {
            for (int i = 0; i < _hairLocks.Count; i++)
            {
                // Each lock receives the impulse together with this haircut's Gravity field.
                _hairLocks[i].SetImpulse(impulse, Gravity);
            }
        }

        #region Vertices Generation

        private void InitializeTriangleList()
        {
            Color black = Color.Black;

            int i;
            for (i = 0; i < Vertices.Length; i++)
            {
                // Every vertex starts black.
                Vertices[i].Color = black;
            }

            int vertexCount = Vertices.Length;
            // Six indices per four vertices, so 5120 vertices need 7680 indices.
            triangleListIndices = new short[vertexCount + vertexCount / 2];

            for (i = 0; i < triangleListIndices.Length; i += 6)
            {
                // Group i starts at vertex i*2/3: i=0 gives triangles 0,1,2 and 2,1,3, and i=6
                // gives 4,5,6 and 6,5,7.
                int baseVertex = i * 2 / 3;
                triangleListIndices[i] = (short)(baseVertex);
                triangleListIndices[1 + i] = (short)(1 + baseVertex);
                triangleListIndices[2 + i] = (short)(2 + baseVertex);

                triangleListIndices[3 + i] = (short)(2 + baseVertex);
                triangleListIndices[4 + i] = (short)(1 + baseVertex);
                triangleListIndices[5 + i] = (short)(3 + baseVertex);
            }
        }
        #endregion
    }
}

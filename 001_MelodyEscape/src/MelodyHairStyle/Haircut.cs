using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using System.Xml.Serialization;
using System.Collections.Generic;

namespace MelodyHairStyle
{
    /// <summary>
    /// Holds the hair locks of one haircut and batches their volume geometry into a single shared
    /// vertex buffer.
    /// </summary>
    public class Haircut
    {
        public Texture2D Texture { get; set; }

        #region Exclusive Variables
        private List<HairLock> _hairLocks;
        private Vector2 _position;
        #endregion

        public Vector2 Gravity;

        [XmlIgnore]
        public Vector2 Position { get { return _position; }
            set {
                // Moving the locks by the delta before storing the new position keeps them
                // attached; with no locks only the position is stored.
                if (HairLocks != null && HairLocks.Count > 0)
                {
                    Vector2 dispDelta = value - _position;
                    Move(ref dispDelta);
                }
                _position = value;
            }
        }
        public List<HairLock> HairLocks { get { return _hairLocks; } set { _hairLocks = value; } }

        public const int VERTICE_BUFFER_SIZE = 5120;
        /// <summary>
        /// All locks write into this fixed buffer of 5120 vertices; the index list below is sized
        /// from it.
        /// </summary>
        public VertexPositionColorTexture[] Vertices = new VertexPositionColorTexture[VERTICE_BUFFER_SIZE];
        private int verticesToRender;
        private short[] triangleListIndices;

        [XmlIgnore]
        public int VerticesCount;

        public Color Color = new Color(1f, 1f, 1f, 1f);

        public Rectangle StaticSpriteArea;

        public Haircut()
        {
            Position = new Vector2();
            _hairLocks = new List<HairLock>();
            InitializeTriangleList();
        }

        
        public void Update(float elapsed)
        {
            // Update all Locks
            for (int i = 0; i < _hairLocks.Count; i++)
            {
                _hairLocks[i].Update(elapsed);
            }
        }

        private void Move(ref Vector2 displacement)
        {
            // Move all Locks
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

        public void Offset(Vector2 offset)
        {
            // This goes through the Position setter, which already moves the locks by the offset,
            // and the loop then offsets them again.
            Position += offset;

            // Offset all Locks
            for (int i = 0; i < _hairLocks.Count; i++)
            {
                _hairLocks[i].OffsetPos(offset);
            }
        }

        public void DrawVolume(BasicEffect basicEffect)
        {
            // The counter restarts at zero each frame and every lock appends its vertices after
            // the previous lock's.
            verticesToRender = 0;
            for (int i = 0; i < _hairLocks.Count; i++)
            {
                _hairLocks[i].DrawHairVolume(Vector2.Zero, Vertices, ref verticesToRender);
            }

            
            if (verticesToRender > 0)
            {
                VerticesCount = verticesToRender;

                basicEffect.GraphicsDevice.SamplerStates[0] = SamplerState.LinearClamp;
                basicEffect.Texture = this.Texture;

                foreach (EffectPass pass in basicEffect.CurrentTechnique.Passes)
                {
                    pass.Apply();

                    // Vertices come in pairs along each strand, so N vertices give N/2 triangles;
                    // for 10 vertices that is 5 triangles.
                    basicEffect.GraphicsDevice.DrawUserIndexedPrimitives(
                        PrimitiveType.TriangleList,
                        Vertices,
                        0,
                        verticesToRender,
                        triangleListIndices,
                        0,
                        verticesToRender/2);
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
                _hairLocks[i].SetImpulse(impulse, Gravity);
        }

        /// <summary>
        /// Builds a fixed index list turning each group of four vertices into two triangles sharing
        /// an edge; the vertex colors start out black.
        /// </summary>
        private void InitializeTriangleList()
        {
            Color black = Color.Black;
            for (int i = 0; i < Vertices.Length; i++)
            {
                Vertices[i].Color = black;
            }

            // Render 2 triangles but skip every 2 points each
            int quantEachTri = Vertices.Length;
            // Each four vertices need six indices, so the list holds 1.5 times the vertex count:
            // 5120 vertices give 7680 indices.
            int quantRenderVerts = quantEachTri + quantEachTri / 2;
            triangleListIndices = new Int16[quantRenderVerts];
            for (int i = 0; i < triangleListIndices.Length; i += 6)
            {
                // Each step of six indices advances four vertices; for i = 6 the base vertex is 4,
                // giving triangles (4,5,6) and (6,5,7).
                int doubled = i * 2 / 3;

                triangleListIndices[  i] = (Int16)( doubled );
                triangleListIndices[1+i] = (Int16)( 1+doubled );
                triangleListIndices[2+i] = (Int16)( 2+doubled );

                triangleListIndices[3+i] = (Int16)( 2+doubled );
                triangleListIndices[4+i] = (Int16)( 1+doubled );
                triangleListIndices[5+i] = (Int16)( 3+doubled );
            }
        }
    }
}

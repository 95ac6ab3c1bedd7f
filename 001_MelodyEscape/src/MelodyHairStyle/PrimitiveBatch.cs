using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MelodyHairStyle
{
    /// <summary>
    /// Collects coloured line vertices, two per line, for a render target.
    /// </summary>
    public class PrimitiveBatch
    {
        private RenderTarget2D renderTarget;

        private List<VertexPositionColor> vertices = new List<VertexPositionColor>();

        public PrimitiveBatch(RenderTarget2D renderTarget)
        {
            this.renderTarget = renderTarget;
        }

        public void AddVertex(Vector2 vertex, Color color)
        {
            vertices.Add(new VertexPositionColor(new Vector3(vertex, 0f), color));
        }
    }
}

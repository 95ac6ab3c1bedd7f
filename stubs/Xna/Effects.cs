// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Graphics effects (Effect, BasicEffect, EffectTechnique, EffectPass)
// and vertex types (see README). Effects keep the values they are given; applying a pass does nothing.
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.Xna.Framework.Graphics
{
	public sealed class EffectPass
	{
		public void Apply() { }
	}

	public sealed class EffectPassCollection : IEnumerable<EffectPass>
	{
		private readonly List<EffectPass> passes = new List<EffectPass> { new EffectPass() };

		public IEnumerator<EffectPass> GetEnumerator() { return passes.GetEnumerator(); }
		IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
	}

	/// <summary>A technique of one pass.</summary>
	public sealed class EffectTechnique
	{
		private readonly EffectPassCollection passes = new EffectPassCollection();

		public EffectPassCollection Passes { get { return passes; } }
	}

	public class Effect : GraphicsResource
	{
		internal Effect(GraphicsDevice graphicsDevice)
		{
			GraphicsDevice = graphicsDevice;
			CurrentTechnique = new EffectTechnique();
		}

		public EffectTechnique CurrentTechnique { get; set; }
	}

	public class BasicEffect : Effect
	{
		public BasicEffect(GraphicsDevice device) : base(device)
		{
			World = Projection = Matrix.Identity;
		}

		public Matrix World { get; set; }
		public Matrix Projection { get; set; }
		public bool LightingEnabled { get; set; }
		public bool TextureEnabled { get; set; }
		public bool VertexColorEnabled { get; set; }
		public Texture2D Texture { get; set; }
	}

	public struct VertexPositionColorTexture
	{
		public Vector3 Position;
		public Color Color;
		public Vector2 TextureCoordinate;
	}

	public struct VertexPositionColor
	{
		public Vector3 Position;
		public Color Color;

		public VertexPositionColor(Vector3 position, Color color)
		{
			Position = position;
			Color = color;
		}
	}
}

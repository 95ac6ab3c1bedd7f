// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Graphics device side (see README): GraphicsAdapter,
// GraphicsDevice, PresentationParameters, Viewport, the render states, IGraphicsDeviceService and the enums.
// Nothing is drawn: the device keeps its settings and states, draw calls do nothing.
using System;
using System.Collections.ObjectModel;

namespace Microsoft.Xna.Framework.Graphics
{
	public enum GraphicsProfile { Reach, HiDef }
	public enum SurfaceFormat { Color }
	public enum DepthFormat { None }
	public enum RenderTargetUsage { DiscardContents, PreserveContents }
	public enum PrimitiveType { TriangleList }
	public enum FillMode { Solid }
	public enum CullMode { None, CullClockwiseFace, CullCounterClockwiseFace }
	public enum TextureAddressMode { Wrap, Clamp }
	public enum TextureFilter { Linear, Point }

	/// <summary>One adapter: the primary screen, named as a stand-in (no vendor name).</summary>
	public sealed class GraphicsAdapter
	{
		private static GraphicsAdapter defaultAdapter;

		private GraphicsAdapter() { }

		public static GraphicsAdapter DefaultAdapter
		{
			get
			{
				if (defaultAdapter == null)
					defaultAdapter = new GraphicsAdapter();
				return defaultAdapter;
			}
		}

		public static ReadOnlyCollection<GraphicsAdapter> Adapters
		{
			get { return new ReadOnlyCollection<GraphicsAdapter>(new[] { DefaultAdapter }); }
		}

		public string Description { get { return "Stand-in display adapter (nothing is drawn)"; } }
		public string DeviceName { get { return System.Windows.Forms.Screen.PrimaryScreen.DeviceName; } }
	}

	public class PresentationParameters
	{
		public int BackBufferWidth { get; set; }
		public int BackBufferHeight { get; set; }
		public SurfaceFormat BackBufferFormat { get; set; }
		public IntPtr DeviceWindowHandle { get; set; }
		public bool IsFullScreen { get; set; }
	}

	public struct Viewport
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public Viewport(int x, int y, int width, int height)
		{
			X = x;
			Y = y;
			Width = width;
			Height = height;
		}
	}

	public interface IGraphicsDeviceService
	{
		GraphicsDevice GraphicsDevice { get; }
	}

	public class GraphicsResource
	{
		public GraphicsDevice GraphicsDevice { get; protected set; }
		public string Name { get; set; }

		/// <summary>Nothing is held on a device here: the resource is left to the garbage collector.</summary>
		public void Dispose() { }
	}

	public class BlendState : GraphicsResource
	{
		public static readonly BlendState Opaque = new BlendState { Name = "BlendState.Opaque" };
		public static readonly BlendState AlphaBlend = new BlendState { Name = "BlendState.AlphaBlend" };
		public static readonly BlendState Additive = new BlendState { Name = "BlendState.Additive" };
		public static readonly BlendState NonPremultiplied = new BlendState { Name = "BlendState.NonPremultiplied" };
	}

	public class SamplerState : GraphicsResource
	{
		public static readonly SamplerState PointClamp = new SamplerState { Name = "SamplerState.PointClamp", Filter = TextureFilter.Point, AddressU = TextureAddressMode.Clamp, AddressV = TextureAddressMode.Clamp, AddressW = TextureAddressMode.Clamp };
		public static readonly SamplerState LinearClamp = new SamplerState { Name = "SamplerState.LinearClamp", AddressU = TextureAddressMode.Clamp, AddressV = TextureAddressMode.Clamp, AddressW = TextureAddressMode.Clamp };
		public static readonly SamplerState LinearWrap = new SamplerState { Name = "SamplerState.LinearWrap" };

		public TextureAddressMode AddressU { get; set; }
		public TextureAddressMode AddressV { get; set; }
		public TextureAddressMode AddressW { get; set; }
		public TextureFilter Filter { get; set; }
		public int MaxAnisotropy { get; set; }
		public int MaxMipLevel { get; set; }
		public float MipMapLevelOfDetailBias { get; set; }
	}

	public sealed class SamplerStateCollection
	{
		private readonly SamplerState[] states = new SamplerState[16];

		internal SamplerStateCollection()
		{
			for (int i = 0; i < states.Length; i++)
				states[i] = SamplerState.LinearWrap;
		}

		public SamplerState this[int index]
		{
			get { return states[index]; }
			set { states[index] = value; }
		}
	}

	public class RasterizerState : GraphicsResource
	{
		public RasterizerState()
		{
			CullMode = CullMode.CullCounterClockwiseFace;
		}

		public FillMode FillMode { get; set; }
		public CullMode CullMode { get; set; }
		public bool MultiSampleAntiAlias { get; set; }
	}

	public class DepthStencilState : GraphicsResource
	{
	}

	/// <summary>
	/// The device keeps the presentation parameters, viewport, render target and states it is given.
	/// The viewport follows the render target set (or the back buffer). Clear, draws and Present do nothing.
	/// </summary>
	public class GraphicsDevice : IDisposable
	{
		private RenderTarget2D renderTarget;

		public GraphicsDevice(GraphicsAdapter adapter, GraphicsProfile graphicsProfile, PresentationParameters presentationParameters)
		{
			Adapter = adapter;
			PresentationParameters = presentationParameters;
			SamplerStates = new SamplerStateCollection();
			BlendState = BlendState.Opaque;
			RasterizerState = new RasterizerState();
			Viewport = new Viewport(0, 0, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
		}

		public GraphicsAdapter Adapter { get; private set; }
		public PresentationParameters PresentationParameters { get; private set; }
		public Viewport Viewport { get; set; }
		public BlendState BlendState { get; set; }
		public RasterizerState RasterizerState { get; set; }
		public SamplerStateCollection SamplerStates { get; private set; }

		/// <summary>Back buffer size changed (by the device manager): the viewport covers it again.</summary>
		internal void Reset(PresentationParameters presentationParameters)
		{
			PresentationParameters = presentationParameters;
			if (renderTarget == null)
				Viewport = new Viewport(0, 0, presentationParameters.BackBufferWidth, presentationParameters.BackBufferHeight);
		}

		public void SetRenderTarget(RenderTarget2D renderTarget)
		{
			this.renderTarget = renderTarget;
			Viewport = renderTarget == null
				? new Viewport(0, 0, PresentationParameters.BackBufferWidth, PresentationParameters.BackBufferHeight)
				: new Viewport(0, 0, renderTarget.Width, renderTarget.Height);
		}

		public void Clear(Color color) { }

		public void Present() { }

		public void DrawUserIndexedPrimitives<T>(PrimitiveType primitiveType, T[] vertexData, int vertexOffset, int numVertices,
			short[] indexData, int indexOffset, int primitiveCount) where T : struct { }

		public void Dispose() { }
	}
}

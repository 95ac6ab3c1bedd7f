/*
 * Holds two shared render targets that stay null until LoadContent creates them with a graphics
 * device. PreserveContents keeps their pixels when another target is bound in between.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace MelodyEscape.Drawing
{
	public static class MRenderTargetsManager
	{
		public static RenderTarget2D HairRendererRenderTarget;
		public static RenderTarget2D TrackProgressRenderTarget;
		
		public static void LoadContent(GraphicsDevice graphicsDevice)
		{
			TrackProgressRenderTarget = new RenderTarget2D(graphicsDevice, 256, 6, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
			HairRendererRenderTarget = new RenderTarget2D(graphicsDevice, 1024, 512, false, SurfaceFormat.Color, DepthFormat.None, 0, RenderTargetUsage.PreserveContents);
		}
	}
}

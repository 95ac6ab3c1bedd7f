using System;
using System.Threading;
using Microsoft.Xna.Framework.Graphics;

namespace MHairStyleStudio.GraphicsDeviceControls
{
    /// <summary>
    /// Creates and owns the one GraphicsDevice that every GraphicsDeviceControl of the studio
    /// draws with. Each control takes a reference when it is created and gives it back when it
    /// is disposed; the device is disposed with the last reference.
    /// </summary>
    class GraphicsDeviceService : IGraphicsDeviceService
    {
        static GraphicsDeviceService singletonInstance;
        static int referenceCount;

        GraphicsDevice graphicsDevice;
        PresentationParameters parameters;

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDevice; }
        }

        GraphicsDeviceService(IntPtr windowHandle, int width, int height)
        {
            parameters = new PresentationParameters();

            // A control that is not laid out yet may report a zero size; the back buffer needs
            // at least one pixel each way.
            parameters.BackBufferWidth = Math.Max(width, 1);
            parameters.BackBufferHeight = Math.Max(height, 1);
            parameters.BackBufferFormat = SurfaceFormat.Color;
            parameters.DeviceWindowHandle = windowHandle;
            parameters.IsFullScreen = false;

            graphicsDevice = new GraphicsDevice(GraphicsAdapter.DefaultAdapter, GraphicsProfile.HiDef, parameters);
        }

        /// <summary>
        /// The first call creates the device for the given window; later calls share it.
        /// </summary>
        public static GraphicsDeviceService AddRef(IntPtr windowHandle, int width, int height)
        {
            if (Interlocked.Increment(ref referenceCount) == 1)
            {
                singletonInstance = new GraphicsDeviceService(windowHandle, width, height);
            }

            return singletonInstance;
        }

        public void Release(bool disposing)
        {
            if (Interlocked.Decrement(ref referenceCount) == 0)
            {
                if (disposing)
                    graphicsDevice.Dispose();

                graphicsDevice = null;
            }
        }
    }
}

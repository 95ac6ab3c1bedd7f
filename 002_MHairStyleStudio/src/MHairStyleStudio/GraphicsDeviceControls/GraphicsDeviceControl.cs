using System;
using System.Windows.Forms;
using Microsoft.Xna.Framework.Graphics;

namespace MHairStyleStudio.GraphicsDeviceControls
{
    /// <summary>
    /// Windows Forms control that hosts drawing with the shared GraphicsDevice. Derived controls
    /// set themselves up in Initialize, which runs once when the control is created, and draw in
    /// Draw, which runs on every paint. The control repaints continuously.
    /// </summary>
    public abstract class GraphicsDeviceControl : ScrollableControl
    {
        GraphicsDeviceService graphicsDeviceService;

        ServiceContainer services = new ServiceContainer();

        // Asks for a new paint about 60 times a second. A repaint asked for from within OnPaint
        // would keep the other controls of the window from painting.
        Timer repaintTimer;

        public GraphicsDevice GraphicsDevice
        {
            get { return graphicsDeviceService.GraphicsDevice; }
        }

        /// <summary>
        /// Holds the IGraphicsDeviceService, so content loaders can find the device.
        /// </summary>
        public ServiceContainer Services
        {
            get { return services; }
        }

        /// <summary>
        /// Set by the derived control at the end of its Initialize.
        /// </summary>
        public bool IsInitialized { get; set; }

        protected override void OnCreateControl()
        {
            // The designer hosts the control without a device.
            if (!DesignMode)
            {
                graphicsDeviceService = GraphicsDeviceService.AddRef(Handle, ClientSize.Width, ClientSize.Height);

                services.AddService<IGraphicsDeviceService>(graphicsDeviceService);

                Initialize();

                repaintTimer = new Timer();
                repaintTimer.Interval = 16;
                repaintTimer.Tick += delegate { Invalidate(); };
                repaintTimer.Start();
            }

            base.OnCreateControl();
        }

        protected override void Dispose(bool disposing)
        {
            if (repaintTimer != null)
            {
                repaintTimer.Dispose();
                repaintTimer = null;
            }

            if (graphicsDeviceService != null)
            {
                graphicsDeviceService.Release(disposing);
                graphicsDeviceService = null;
            }

            base.Dispose(disposing);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (graphicsDeviceService == null)
            {
                base.OnPaint(e);
                return;
            }

            // The device is shared, so each control sets the viewport to its own client area
            // before drawing.
            GraphicsDevice.Viewport = new Viewport(0, 0, Math.Max(ClientSize.Width, 1), Math.Max(ClientSize.Height, 1));

            Draw();
        }

        /// <summary>
        /// The views move their selection with the arrow keys, which a control does not get by
        /// default.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            switch (keyData & Keys.KeyCode)
            {
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    return true;
            }
            return base.IsInputKey(keyData);
        }

        protected abstract void Initialize();

        protected abstract void Draw();
    }
}

using System;
using System.Drawing;
using System.Windows.Forms;

namespace MHairStyleStudio
{
    /// <summary>
    /// Hue by saturation square of the colour editor: hue grows from left to right and
    /// saturation from bottom to top. A click or a drag with the left button hands the point to
    /// MelodyModStudio.OnColorControlPicked, which turns it into a colour with the current
    /// lightness. A ring marks the hue and saturation of the colour being edited.
    /// </summary>
    public class ColorPickerRect : Control
    {
        private double hue = 0.0;
        private double saturation = 0.0;
        private Bitmap gradient;

        public ColorPickerRect()
        {
            SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer |
                     ControlStyles.ResizeRedraw, true);
        }

        /// <summary>
        /// Hue from 0 to 1.
        /// </summary>
        public void SetHue(double h)
        {
            hue = h;
        }

        /// <summary>
        /// Saturation from 0 to 1.
        /// </summary>
        public void SetSat(double s)
        {
            saturation = s;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                Pick(e.X, e.Y);

            base.OnMouseDown(e);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            if (e.Button == MouseButtons.Left)
                Pick(e.X, e.Y);

            base.OnMouseMove(e);
        }

        private void Pick(int x, int y)
        {
            // A drag may leave the square; the point is kept on its edge.
            x = Math.Max(0, Math.Min(x, Width - 1));
            y = Math.Max(0, Math.Min(y, Height - 1));

            hue = (double) x/Width;
            saturation = 1.0 - (double) y/Height;
            Invalidate();

            // The caller maps a 240 by 240 square; the control may have been scaled with the form's font.
            MelodyModStudio.Instance.OnColorControlPicked(x*240/Width, y*240/Height);
        }

        protected override void OnResize(EventArgs e)
        {
            if (gradient != null)
            {
                gradient.Dispose();
                gradient = null;
            }

            base.OnResize(e);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && gradient != null)
            {
                gradient.Dispose();
                gradient = null;
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// The square is shown at half lightness, where every hue is at full strength.
        /// </summary>
        private Bitmap BuildGradient()
        {
            Bitmap bitmap = new Bitmap(Math.Max(Width, 1), Math.Max(Height, 1));

            for (int x = 0; x < bitmap.Width; x++)
            {
                for (int y = 0; y < bitmap.Height; y++)
                {
                    Microsoft.Xna.Framework.Color c = MelodyModStudio.Instance.HSL2RGB((double) x/bitmap.Width,
                        1.0 - (double) y/bitmap.Height, 0.5);
                    bitmap.SetPixel(x, y, Color.FromArgb(c.R, c.G, c.B));
                }
            }

            return bitmap;
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (gradient == null)
                gradient = BuildGradient();

            e.Graphics.DrawImageUnscaled(gradient, 0, 0);

            int markX = (int) (hue*Width);
            int markY = (int) ((1.0 - saturation)*Height);
            e.Graphics.DrawEllipse(Pens.Black, markX - 5, markY - 5, 10, 10);
            e.Graphics.DrawEllipse(Pens.White, markX - 4, markY - 4, 8, 8);

            base.OnPaint(e);
        }
    }
}

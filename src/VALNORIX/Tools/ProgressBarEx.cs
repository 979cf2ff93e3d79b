using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace VALNORIX.Tools
{
    /// <summary>
    /// A ProgressBar that, when VisualStyle is false, paints itself: the bar in ForeColor shaded
    /// towards DarkForeColor at its bottom edge, on BackColor, inside a BorderColor frame. An
    /// empty DarkForeColor gives a flat bar and an empty BorderColor no frame. With VisualStyle
    /// true it is an ordinary ProgressBar.
    /// </summary>
    public class ProgressBarEx : ProgressBar
    {
        bool visualStyle = true;
        Color darkForeColor = Color.Empty;
        Color borderColor = Color.Empty;

        public bool VisualStyle
        {
            get { return visualStyle; }
            set
            {
                visualStyle = value;
                SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, !value);
                Invalidate();
            }
        }

        public Color DarkForeColor
        {
            get { return darkForeColor; }
            set
            {
                darkForeColor = value;
                Invalidate();
            }
        }

        public Color BorderColor
        {
            get { return borderColor; }
            set
            {
                borderColor = value;
                Invalidate();
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (visualStyle)
            {
                base.OnPaint(e);
                return;
            }

            Graphics g = e.Graphics;
            Rectangle rc = ClientRectangle;
            using (SolidBrush back = new SolidBrush(BackColor))
            {
                g.FillRectangle(back, rc);
            }

            // The frame takes one pixel on each side whether or not it is drawn, so the bar
            // keeps the same size with and without a BorderColor.
            Rectangle inner = Rectangle.Inflate(rc, -1, -1);
            int range = Maximum - Minimum;
            int width = 0;
            if (range > 0 && inner.Width > 0)
            {
                width = (int)((long)inner.Width * (Value - Minimum) / range);
            }
            if (width > 0 && inner.Height > 0)
            {
                Rectangle bar = new Rectangle(inner.X, inner.Y, width, inner.Height);
                Color shade = darkForeColor.IsEmpty ? ForeColor : darkForeColor;
                using (LinearGradientBrush brush = new LinearGradientBrush(bar, ForeColor, shade, LinearGradientMode.Vertical))
                {
                    g.FillRectangle(brush, bar);
                }
            }

            if (!borderColor.IsEmpty)
            {
                using (Pen pen = new Pen(borderColor))
                {
                    g.DrawRectangle(pen, rc.X, rc.Y, rc.Width - 1, rc.Height - 1);
                }
            }
        }
    }
}

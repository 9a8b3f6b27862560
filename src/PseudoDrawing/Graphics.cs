using System;

namespace AlveTra.PseudoDrawing
{
    /// <summary>
    /// Draws for real through a System.Drawing.Graphics: the window's paint, a page of the print
    /// preview or a bitmap.
    /// </summary>
    public class Graphics : IDisposable
    {
        readonly System.Drawing.Image ownImage;

        public System.Drawing.Graphics Native { get; }

        public Graphics(System.Drawing.Graphics native) { Native = native; }

        Graphics(System.Drawing.Image image) : this(System.Drawing.Graphics.FromImage(image)) { ownImage = image; }

        public static Graphics FromImage(Image image) { return new Graphics(System.Drawing.Graphics.FromImage(image.Native)); }

        public void Dispose()
        {
            Native.Dispose();
            ownImage?.Dispose();
        }

        public RectangleF ClipBounds { get { return ToRectangleF(Native.ClipBounds); } }
        public RectangleF VisibleClipBounds { get { return ToRectangleF(Native.VisibleClipBounds); } }

        /// <summary>
        /// The clip as a rectangle; with no clip set it is the visible area.
        /// </summary>
        public Rectangle Clip
        {
            get
            {
                var b = Native.Clip.IsInfinite(Native) ? Native.VisibleClipBounds : Native.ClipBounds;
                return new Rectangle(b.X, b.Y, b.Width, b.Height);
            }
            set { SetClip(value, CombineMode.Replace); }
        }

        public void SetClip(RectangleF rect) { Native.SetClip(rect); }

        public void SetClip(Rectangle rect, CombineMode mode)
        {
            Native.SetClip((System.Drawing.Rectangle)rect, (System.Drawing.Drawing2D.CombineMode)mode);
        }

        public void Clear(Color color) { Native.Clear(color); }

        public void DrawLine(Pen pen, float x1, float y1, float x2, float y2)
        {
            using (var p = pen.ToNative())
                Native.DrawLine(p, x1, y1, x2, y2);
        }

        public void DrawLine(Pen pen, Point p1, Point p2) { DrawLine(pen, p1.X, p1.Y, p2.X, p2.Y); }

        public void DrawRectangle(Pen pen, Rectangle rect)
        {
            using (var p = pen.ToNative())
                Native.DrawRectangle(p, rect);
        }

        public void FillRectangle(Brush brush, RectangleF rect)
        {
            using (var b = brush.ToNative())
                Native.FillRectangle(b, rect);
        }

        public void FillPolygon(Brush brush, PointF[] points)
        {
            using (var b = brush.ToNative())
                Native.FillPolygon(b, Array.ConvertAll(points, p => (System.Drawing.PointF)p));
        }

        public void FillPolygon(Brush brush, Point[] points)
        {
            using (var b = brush.ToNative())
                Native.FillPolygon(b, Array.ConvertAll(points, p => (System.Drawing.Point)p));
        }

        public void DrawImage(Image image, RectangleF rect) { Native.DrawImage(image.Native, rect); }

        public void DrawString(string s, Font font, Brush brush, PointF point)
        {
            using (var b = brush.ToNative())
                Native.DrawString(s, font.Native, b, point);
        }

        public void DrawString(string s, Font font, Brush brush, RectangleF rect, StringFormat format)
        {
            using (var b = brush.ToNative())
            using (var f = format.ToNative())
                Native.DrawString(s, font.Native, b, rect, f);
        }

        /// <summary>
        /// The timescale's overload: the angle and the printing flag change nothing on this
        /// platform, where screen and page text are drawn alike.
        /// </summary>
        public void DrawString(string s, Font font, Brush brush, RectangleF rect, StringFormat format, int angle, bool forPrinting)
        {
            DrawString(s, font, brush, rect, format);
        }

        public SizeF MeasureString(string s, Font font)
        {
            var size = Native.MeasureString(s ?? "", font.Native);
            return new SizeF(size.Width, size.Height);
        }

        static RectangleF ToRectangleF(System.Drawing.RectangleF r) { return new RectangleF(r.X, r.Y, r.Width, r.Height); }

        internal static Graphics ForMeasurement() { return new Graphics(new System.Drawing.Bitmap(1, 1)); }
    }

    public static class Measurement
    {
        /// <summary>
        /// A new graphics over a small bitmap at each call, so a caller may dispose the one it got.
        /// </summary>
        public static Graphics Graphics { get { return Graphics.ForMeasurement(); } }
    }

    public static class ControlPaint
    {
        /// <summary>
        /// Set by the window that hosts the control being dragged over: it draws the XOR line on
        /// the screen. The points are in that control's coordinates.
        /// </summary>
        public static Action<Point, Point, Color> ReversibleLineDrawer;

        public static void DrawReversibleLine(Point start, Point end, Color backColor)
        {
            ReversibleLineDrawer?.Invoke(start, end, backColor);
        }

        public static void DrawBorder(Pen pen, Graphics g, Rectangle bounds, Color color, ButtonBorderStyle style)
        {
            using (var p = new Pen(color, pen.Width).ToNative())
            {
                if (style == ButtonBorderStyle.Dotted)
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dot;
                else if (style == ButtonBorderStyle.Dashed)
                    p.DashStyle = System.Drawing.Drawing2D.DashStyle.Dash;
                g.Native.DrawRectangle(p, bounds.X, bounds.Y, bounds.Width - pen.Width, bounds.Height - pen.Width);
            }
        }

        public static void DrawBorder3D(Graphics g, Rectangle bounds, Border3DStyle style)
        {
            System.Windows.Forms.ControlPaint.DrawBorder3D(g.Native, bounds, (System.Windows.Forms.Border3DStyle)style);
        }
    }
}

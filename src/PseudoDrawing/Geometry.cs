using System;

namespace AlveTra.PseudoDrawing
{
    public struct Point
    {
        public int X { get; set; }
        public int Y { get; set; }

        public Point(int x, int y) { X = x; Y = y; }

        public static implicit operator System.Drawing.Point(Point p) { return new System.Drawing.Point(p.X, p.Y); }
        public override string ToString() { return "{X=" + X + ",Y=" + Y + "}"; }
    }

    public struct PointF
    {
        public float X { get; set; }
        public float Y { get; set; }

        public PointF(float x, float y) { X = x; Y = y; }

        public void Offset(float dx, float dy) { X += dx; Y += dy; }

        public static implicit operator System.Drawing.PointF(PointF p) { return new System.Drawing.PointF(p.X, p.Y); }
    }

    public struct Size
    {
        public int Width { get; set; }
        public int Height { get; set; }
        public bool IsEmpty { get { return Width == 0 && Height == 0; } }

        public Size(int width, int height) { Width = width; Height = height; }
    }

    public struct SizeF
    {
        public float Width { get; set; }
        public float Height { get; set; }

        public SizeF(float width, float height) { Width = width; Height = height; }
    }

    public struct Rectangle
    {
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int Left { get { return X; } }
        public int Top { get { return Y; } }
        public int Right { get { return X + Width; } }
        public int Bottom { get { return Y + Height; } }
        public bool IsEmpty { get { return X == 0 && Y == 0 && Width == 0 && Height == 0; } }

        public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

        /// <summary>
        /// The chart passes float coordinates; they are truncated as an int cast would.
        /// </summary>
        public Rectangle(float x, float y, float width, float height) : this((int)x, (int)y, (int)width, (int)height) { }

        public static implicit operator RectangleF(Rectangle r) { return new RectangleF(r.X, r.Y, r.Width, r.Height); }
        public static implicit operator System.Drawing.Rectangle(Rectangle r) { return new System.Drawing.Rectangle(r.X, r.Y, r.Width, r.Height); }
    }

    public struct RectangleF
    {
        public float X { get; set; }
        public float Y { get; set; }
        public float Width { get; set; }
        public float Height { get; set; }
        public float Left { get { return X; } }
        public float Top { get { return Y; } }
        public float Right { get { return X + Width; } }
        public float Bottom { get { return Y + Height; } }
        public SizeF Size { get { return new SizeF(Width, Height); } }

        public RectangleF(float x, float y, float width, float height) { X = x; Y = y; Width = width; Height = height; }
        public RectangleF(PointF location, SizeF size) : this(location.X, location.Y, size.Width, size.Height) { }

        public bool IntersectsWith(RectangleF r)
        {
            return r.X < Right && X < r.Right && r.Y < Bottom && Y < r.Bottom;
        }

        public static implicit operator System.Drawing.RectangleF(RectangleF r) { return new System.Drawing.RectangleF(r.X, r.Y, r.Width, r.Height); }
    }
}

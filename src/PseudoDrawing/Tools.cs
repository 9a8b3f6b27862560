/*
 * Wrappers over System.Drawing that keep their own settings and build native GDI+ objects from
 * them. Font creates its native font the first time Native is read and keeps it; changing Size or
 * calling Dispose drops it, so the next read rebuilds it. Pen, Brush and StringFormat return a new
 * native object from each ToNative call, and Pens.Gray and Brushes.Red return a new wrapper on
 * each read. ImageList keeps the images it is given and builds, on first request per index, a copy
 * with the transparent colour applied, reusing that copy until Dispose.
 */
using System;
using System.Collections.Generic;

namespace AlveTra.PseudoDrawing
{
    public class Font : IDisposable
    {
        /// <summary>
        /// Null until Native is first read, and again after Dispose or a change of Size.
        /// </summary>
        System.Drawing.Font native;
        float size;

        public string Name { get; private set; }
        public FontStyle Style { get; private set; }
        public GraphicsUnit Unit { get; private set; }
        public float Size
        {
            get { return size; }
            // Dropping the cached font makes the next read of Native build one at the new size;
            // the Font itself stays usable.
            set { size = value; Dispose(); }
        }

        public Font(string name, float size) : this(name, size, FontStyle.Regular) { }
        public Font(string name, float size, FontStyle style) : this(name, size, style, GraphicsUnit.Point) { }
        public Font(string name, float size, FontStyle style, GraphicsUnit unit)
        {
            Name = name;
            this.size = size;
            Style = style;
            Unit = unit;
        }

        public System.Drawing.Font Native
        {
            get
            {
                // The size is raised to at least 0.1 because System.Drawing.Font rejects sizes of
                // zero or less: a Size of 0 builds a 0.1 font. The enum casts keep the numeric
                // values unchanged.
                if (native == null)
                    native = new System.Drawing.Font(Name, Math.Max(size, 0.1f), (System.Drawing.FontStyle)Style, (System.Drawing.GraphicsUnit)Unit);
                return native;
            }
        }

        /// <summary>
        /// Only the cached native font is released. The wrapper can still be used, since a later
        /// read of Native builds a new one.
        /// </summary>
        public void Dispose()
        {
            native?.Dispose();
            native = null;
        }
    }

    public class Pen
    {
        public Color Color { get; set; }
        public float Width { get; set; }

        public Pen(Color color) : this(color, 1f) { }
        public Pen(Color color, float width) { Color = color; Width = width; }

        /// <summary>
        /// Each call gives a new native pen built from the current Color and Width.
        /// </summary>
        public System.Drawing.Pen ToNative() { return new System.Drawing.Pen(Color, Width); }
    }

    public static class Pens
    {
        /// <summary>
        /// A new Pen on every read, so changing its Color or Width never affects later reads.
        /// </summary>
        public static Pen Gray { get { return new Pen(Color.Gray); } }
    }

    public abstract class Brush
    {
        public abstract System.Drawing.Brush ToNative();
    }

    public class SolidBrush : Brush
    {
        public Color Color { get; set; }

        public SolidBrush(Color color) { Color = color; }

        public override System.Drawing.Brush ToNative() { return new System.Drawing.SolidBrush(Color); }
    }

    public static class Brushes
    {
        public static Brush Red { get { return new SolidBrush(Color.Red); } }
    }

    public class StringFormat
    {
        public StringAlignment Alignment { get; set; }
        public StringAlignment LineAlignment { get; set; }
        public StringFormatFlags FormatFlags { get; set; }
        /// <summary>
        /// Trimming starts at Character, while the other properties start at their enums' zero
        /// values.
        /// </summary>
        public StringTrimming Trimming { get; set; } = StringTrimming.Character;

        public System.Drawing.StringFormat ToNative()
        {
            // The flags go through the constructor and the rest through the initializer; each cast
            // keeps the numeric value.
            return new System.Drawing.StringFormat((System.Drawing.StringFormatFlags)FormatFlags)
            {
                Alignment = (System.Drawing.StringAlignment)Alignment,
                LineAlignment = (System.Drawing.StringAlignment)LineAlignment,
                Trimming = (System.Drawing.StringTrimming)Trimming
            };
        }
    }

    /// <summary>
    /// A path of lines and polygons; the chart keeps one per link to find the link under the mouse.
    /// </summary>
    public class GraphicsPath
    {
        public System.Drawing.Drawing2D.GraphicsPath Native { get; } = new System.Drawing.Drawing2D.GraphicsPath();

        public void AddLine(float x1, float y1, float x2, float y2)
        {
            Native.AddLine(x1, y1, x2, y2);
        }

        public void AddPolygon(PointF[] points)
        {
            // Each point is converted to a System.Drawing.PointF before the native polygon is
            // added.
            Native.AddPolygon(Array.ConvertAll(points, p => (System.Drawing.PointF)p));
        }
    }

    public class Image : IDisposable
    {
        public System.Drawing.Image Native { get; protected set; }

        public Image(System.Drawing.Image native) { Native = native; }

        public int Width { get { return Native.Width; } }
        public int Height { get { return Native.Height; } }

        public void Dispose() { Native.Dispose(); }
    }

    public class Bitmap : Image
    {
        public Bitmap(int width, int height) : base(new System.Drawing.Bitmap(width, height)) { }

        /// <summary>
        /// The cast requires Native to be a System.Drawing.Bitmap, which this class's constructor
        /// provides. The colour is carried over through its ARGB value.
        /// </summary>
        public Color GetPixel(int x, int y) { return Color.FromArgb(((System.Drawing.Bitmap)Native).GetPixel(x, y).ToArgb()); }
    }

    /// <summary>
    /// Keeps the images given to it and hands out copies drawn with TransparentColor made
    /// transparent; Dispose drops those copies, the originals stay, as a WinForms ImageList does.
    /// </summary>
    public class ImageList : IDisposable
    {
        /// <summary>
        /// The images as added; they are never changed or disposed here.
        /// </summary>
        readonly List<Image> originals = new List<Image>();
        /// <summary>
        /// Copies with transparency applied, keyed by index and built on the first read of that
        /// index.
        /// </summary>
        readonly Dictionary<int, Image> shown = new Dictionary<int, Image>();

        public Color TransparentColor { get; set; }
        public ImageCollection Images { get; }

        public ImageList() { Images = new ImageCollection(this); }

        public void Dispose()
        {
            // Only the cached copies are disposed and forgotten; the originals stay, so a later
            // read builds fresh copies.
            foreach (Image image in shown.Values)
                image.Dispose();
            shown.Clear();
        }

        public class ImageCollection
        {
            readonly ImageList owner;

            internal ImageCollection(ImageList owner) { this.owner = owner; }

            public int Count { get { return owner.originals.Count; } }

            public void Add(Image image) { owner.originals.Add(image); }

            public Image this[int index]
            {
                get
                {
                    Image image;
                    // The first read of an index builds and caches its copy, and later reads
                    // return that same Image. A TransparentColor set afterwards only affects
                    // copies built after the next Dispose.
                    if (!owner.shown.TryGetValue(index, out image))
                    {
                        // Copying first means MakeTransparent leaves the original image untouched.
                        var copy = new System.Drawing.Bitmap(owner.originals[index].Native);
                        // A TransparentColor with alpha 0 leaves the copy as it is.
                        if (owner.TransparentColor.A != 0)
                            copy.MakeTransparent(owner.TransparentColor);
                        image = new Image(copy);
                        owner.shown[index] = image;
                    }
                    return image;
                }
            }
        }
    }
}

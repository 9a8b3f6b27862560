using AlveTra.PseudoDrawing;
using Velvario.MPPPCL.Mpp;

namespace AlveTra.Common
{
    /// <summary>
    /// The model's colours, fonts and points as drawing values.
    /// </summary>
    public static class ConvertMPP
    {
        public static Color Color(MPPColor color)
        {
            return color == null ? PseudoDrawing.Color.Black : PseudoDrawing.Color.FromArgb(color.Argb);
        }

        public static Font Font(MPPFont font)
        {
            var style = FontStyle.Regular;
            if (font.Bold) style |= FontStyle.Bold;
            if (font.Italic) style |= FontStyle.Italic;
            if (font.Underline) style |= FontStyle.Underline;
            return new Font(font.Name, font.Size, style);
        }

        public static MPPPointF MPPPointF(PointF point) { return new MPPPointF(point.X, point.Y); }
    }
}

namespace AlveTra.Common.DrawShape
{
    using System;

    /// <summary>
    /// Pens of the chart's gridlines and the paths of its links.
    /// </summary>
    public static class ScreenGantt
    {
        static readonly int[] Palette =
        {
            0x000000, 0xFF0000, 0xFFFF00, 0x00FF00, 0x00FFFF, 0x0000FF, 0xFF00FF, 0x808080,
            0x800000, 0x808000, 0x008000, 0x008080, 0x000080, 0x800080, 0xC0C0C0, 0xFFFFFF
        };

        /// <summary>
        /// Makes the path each link is recorded in, for finding the link under the mouse.
        /// </summary>
        public static Func<GraphicsPath> CreateGraphicsPath = () => new GraphicsPath();

        /// <summary>
        /// The pen of a gridline: type 0 draws nothing (a transparent pen); color indexes the
        /// palette, -1 takes colorRGB (0xRRGGBB).
        /// </summary>
        public static Pen GetPen(int color, int type, int colorRGB)
        {
            if (type == 0)
                return new Pen(PseudoDrawing.Color.Transparent);
            int rgb = color >= 0 && color < Palette.Length ? Palette[color] : colorRGB;
            return new Pen(PseudoDrawing.Color.FromArgb((rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255));
        }
    }
}

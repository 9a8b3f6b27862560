/*
 * Checks that the PseudoDrawing wrapper draws into a bitmap: a line, a filled polygon and bold
 * text limited by a replaced clip rectangle, and it reads the clip back.
 */
using AlveTra.PseudoDrawing;
using Xunit;

namespace Program.Tests
{
    public class PseudoDrawingTests
    {
        /// <summary>
        /// Requires a nonzero alpha and all three channels below 128, so pure blue (B=255) does not
        /// count as dark.
        /// </summary>
        static bool IsDark(Color c) { return c.A > 0 && c.R < 128 && c.G < 128 && c.B < 128; }

        [Fact]
        public void DrawsLinesPolygonsAndClippedTextIntoABitmap()
        {
            var bmp = new Bitmap(100, 60);
            var g = Graphics.FromImage(bmp);
            g.Clear(Color.White);
            g.DrawLine(new Pen(Color.Black, 1), 0, 5, 99, 5);
            g.FillPolygon(new SolidBrush(Color.Blue), new[] { new PointF(10, 20), new PointF(30, 20), new PointF(30, 40), new PointF(10, 40) });
            // Replace mode sets the clip to x ≥ 50 alone. The text box starts at x=20, so any
            // glyphs left of 50 would show that clipping failed.
            g.SetClip(new Rectangle(50, 10, 50, 50), CombineMode.Replace);
            g.DrawString("WWWWWWWW", new Font("DejaVu Sans", 14, FontStyle.Bold), new SolidBrush(Color.Black), new RectangleF(20, 15, 80, 40), new StringFormat());
            // Flushes pending native drawing so the pixel reads see it.
            g.Native.Flush();

            Assert.True(IsDark(bmp.GetPixel(50, 5)));
            Assert.Equal(Color.Blue, bmp.GetPixel(20, 30));
            Assert.Equal(Color.White, bmp.GetPixel(5, 30));
            bool textInside = false, textOutside = false;
            for (int x = 20; x < 100; x++)
                for (int y = 15; y < 55; y++)
                {
                    if (!IsDark(bmp.GetPixel(x, y))) continue;
                    // Columns 32–49 must stay free of dark pixels. Only x ≥ 50 counts as inside
                    // the clip.
                    if (x >= 50) textInside = true; else if (x > 31) textOutside = true;
                }
            Assert.True(textInside);
            Assert.False(textOutside);
            Assert.Equal(new Rectangle(50, 10, 50, 50), g.Clip);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AlveTra.Screens;
using P = AlveTra.PseudoInteractions;
using D = AlveTra.PseudoDrawing;

namespace AlveTra.Main
{
    /// <summary>
    /// The printer's stand-in: prints the Gantt Chart view page by page onto page-sized bitmaps
    /// (the grid's pages through the grid's print handlers, then the chart's pages through
    /// Gantt.Print) and shows them in a window.
    /// </summary>
    public class PrintPreview : Form
    {
        public const int PageWidth = 1100, PageHeight = 850, Margin = 40;
        const int MaxPages = 200;

        readonly List<Bitmap> pages;
        readonly PictureBox picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom, BackColor = Color.Gray };
        readonly ToolStripLabel label = new ToolStripLabel();
        int page;

        public PrintPreview(List<Bitmap> pages)
        {
            this.pages = pages;
            Text = "Print Preview";
            Size = new Size(900, 760);
            StartPosition = FormStartPosition.CenterParent;
            var bar = new ToolStrip();
            bar.Items.Add("< Previous", null, (s, e) => Show(page - 1));
            bar.Items.Add("Next >", null, (s, e) => Show(page + 1));
            bar.Items.Add(label);
            Controls.Add(picture);
            Controls.Add(bar);
            Show(0);
        }

        void Show(int index)
        {
            if (pages.Count == 0)
            {
                label.Text = "Nothing to print";
                return;
            }
            page = Math.Max(0, Math.Min(pages.Count - 1, index));
            picture.Image = pages[page];
            label.Text = "Page " + (page + 1) + " of " + pages.Count;
        }

        static D.Graphics NewPage(List<Bitmap> pages)
        {
            var bitmap = new Bitmap(PageWidth, PageHeight);
            pages.Add(bitmap);
            var g = new D.Graphics(Graphics.FromImage(bitmap));
            g.Clear(D.Color.White);
            return g;
        }

        static D.Rectangle MarginBounds { get { return new D.Rectangle(Margin, Margin, PageWidth - 2 * Margin, PageHeight - 2 * Margin); } }

        /// <summary>
        /// The pages of a Gantt Chart screen: the grid's, then the chart's, band by band.
        /// </summary>
        public static List<Bitmap> Render(SGanttChart screen)
        {
            var pages = new List<Bitmap>();
            var grid = screen.gridControl;
            var settings = new P.PageSettings();
            var bands = new List<int>();
            var start = new P.PrintEventArgs();
            grid.PrintStart(screen, start, screen);
            if (!start.Cancel)
            {
                P.PrintPageEventArgs e;
                do
                {
                    using (var g = NewPage(pages))
                    {
                        e = new P.PrintPageEventArgs(g, MarginBounds, settings);
                        grid.Print(screen, e);
                    }
                    if (grid.PrintData.PageColumn == 1)
                        bands.Add(grid.PrintData.InformationRowVisibleStart);
                } while (e.HasMorePages && pages.Count < MaxPages);
                grid.PrintEnd(screen, new P.PrintEventArgs());
            }

            var gantt = screen.ganttControl.gantt;
            var data = new ScreenControl.AditionalPrintData(screen) { TotalPages = pages.Count };
            if (bands.Count == 0)
                bands.Add(0);
            foreach (int band in bands)
            {
                bool more;
                data.PrintDirection = PrintUtility.PrintDirection.Vertical;
                gantt.mPrevLine = -1;
                do
                {
                    using (var g = NewPage(pages))
                    {
                        D.RectangleF bounds;
                        data.StartNewPage(new P.PrintPageEventArgs(g, MarginBounds, settings), out bounds);
                        data.PrintDirection = PrintUtility.PrintDirection.Horizontal;
                        more = gantt.Print(g, new D.PointF(bounds.X, bounds.Y), band, gantt.mVisibleCount, (int)bounds.Width, (int)bounds.Height,
                            DateTime.MinValue, DateTime.MinValue, new D.Point(100, 100), screen.View.Timescale.Height);
                    }
                } while (more && pages.Count < MaxPages);
            }
            return pages;
        }
    }
}

/*
 * Paints the work grid beside the resource usage table. The first shown date comes from the view's
 * timescale, the stored start date and a cell offset. Draw then walks the grid's visible rows from
 * its vertical scroll position and, for each bottom-tier cell, sums the work in that cell's date
 * range and writes it in hours. The caller sets hScroll and Width, which are read fresh on every
 * Draw. A resource row with no assignment in Tag2 shows the sum over its assignments in bold on a
 * tinted background.
 */
using System;
using System.Globalization;
using System.Linq;
using AlveTra;
using AlveTra.Gantt_Chart;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using Velvario.MPPPCL.Mpp;

namespace Velvario.HPV_Solo.Screens.Resource_Usage
{
    /// <summary>
    /// The time the usage starts from.
    /// </summary>
    public class ResourceUsageUnit
    {
        public DateTime hDate { get; set; }
    }

    /// <summary>
    /// Draws the Resource Usage chart: under the timescale header, for each row of the grid, the
    /// work of that resource (all its assignments) or assignment in each bottom-tier cell, from
    /// hScroll cells after unit.hDate.
    /// </summary>
    public class ResourceUsageGen
    {
        readonly ViewData view;
        readonly GridControl grid;

        public ResourceUsageGen(MPPFile file, ViewData view, GridControl grid)
        {
            mFile = file;
            this.view = view;
            this.grid = grid;
            // unit.hDate is the anchor from which FirstDate counts hScroll cells.
            unit = new ResourceUsageUnit { hDate = file.EarliestStart };
        }

        public MPPFile mFile { get; set; }
        public ResourceUsageUnit unit { get; set; }
        /// <summary>
        /// Cells scrolled right of unit.hDate.
        /// </summary>
        public int hScroll { get; set; }
        public int Width { get; set; }

        Timescale Timescale { get { return view.Timescale; } }

        /// <summary>
        /// The date of the first cell shown.
        /// </summary>
        public DateTime FirstDate
        {
            get { return GanttUnit.CellStart(Timescale, unit.hDate, hScroll); }
        }

        /// <summary>
        /// Work in minutes of a grid row's item between two dates.
        /// </summary>
        public static double WorkOf(TRow row, DateTime from, DateTime to)
        {
            // An assignment in Tag2 takes priority over Tag; a row with neither an assignment nor
            // a resource counts as 0 work.
            var assignment = row.Tag2 as ResourceAssignment;
            if (assignment != null)
                return assignment.WorkBetween(from, to);
            var resource = row.Tag as Resource;
            return resource == null ? 0 : resource.ResourceAssignments.Cast<ResourceAssignment>().Sum(a => a.WorkBetween(from, to));
        }

        public static string FormatHours(double minutes)
        {
            // Zero or negative work gives an empty string, which Draw uses to skip the cell; for
            // example, 90 minutes gives "1.5h" and 20 minutes gives "0.33h".
            return minutes <= 0 ? "" : (minutes / 60.0).ToString("0.##", CultureInfo.InvariantCulture) + "h";
        }

        public void Draw(Graphics g)
        {
            var ts = Timescale;
            float unitSize = GanttUnit.GetUnitSize(ts, mFile.DatePattern, 100);
            DateTime first = FirstDate;
            var header = new DrawHeader(view, ts, first, mFile.EarliestStart, mFile.ProjectHeader.FinishDate, mFile.DatePattern, null, ts.Height);
            var clip = g.ClipBounds;
            // A Width of 0, not yet set by the panel, falls back to the clip's right edge.
            int width = Width > 0 ? Width : (int)clip.Right;
            g.FillRectangle(new SolidBrush(Color.White), new RectangleF(0, 0, width, clip.Bottom));
            header.Draw(g, true);

            var font = new Font("Arial", 8);
            var format = new StringFormat { Alignment = StringAlignment.Far, LineAlignment = StringAlignment.Center, FormatFlags = StringFormatFlags.NoWrap };
            var line = new Pen(Color.LightGray);
            // Ceiling covers a partly shown cell at the right edge, and +1 adds one more; for
            // example, width 250 with unitSize 100 gives ceil(2.5)+1 = 4 cells.
            int cells = (int)Math.Ceiling(width / unitSize) + 1;
            // Rows start below the column header so they line up with the grid's rows, and the
            // loop stops once y passes the clip bottom.
            float y = grid.TColumns.Height;
            // Math.Max keeps a negative scroll value from indexing before the first row.
            for (int i = Math.Max(0, grid.vScrollBar_Value); i < grid.TRows.Count && y < clip.Bottom; i++)
            {
                var row = grid.TRows[i];
                if (!row.Visible)
                    continue;
                bool total = row.Tag is Resource && row.Tag2 == null;
                if (total)
                    g.FillRectangle(new SolidBrush(Color.FromArgb(255, 250, 220)), new RectangleF(0, y, width, row.Height));
                DateTime from = first;
                for (int c = 0; c < cells; c++)
                {
                    // Each cell's end becomes the next cell's start, so the per-cell sums neither
                    // overlap nor leave gaps.
                    DateTime to = GanttUnit.AddUnit(from, ts.BottomTier.Units, ts.BottomTier.Count);
                    string text = FormatHours(WorkOf(row, from, to));
                    // The rect is 3 pixels narrower than the cell, so the right-aligned text stays
                    // clear of the divider line.
                    var rect = new RectangleF(c * unitSize, y, unitSize - 3, row.Height);
                    if (text.Length > 0)
                        g.DrawString(text, total ? new Font("Arial", 8, FontStyle.Bold) : font, new SolidBrush(Color.Black), rect, format);
                    g.DrawLine(line, (c + 1) * unitSize - 1, y, (c + 1) * unitSize - 1, y + row.Height);
                    from = to;
                }
                y += row.Height;
                g.DrawLine(line, 0, y - 1, width, y - 1);
            }
        }
    }
}

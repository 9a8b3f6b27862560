/*
 * Paints the chart's background layers: a white fill when mClear is set, shaded nonworking days, a
 * vertical line at the current time and lines at progress-line dates. The Draw methods use origin
 * (0,0), the stored start date mStart and zoom 100. The Print methods take the origin, start and
 * zoom from the caller. Every layer maps a date to x by its days from the start times the pixels
 * per day of the timescale's bottom tier.
 */
using System;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Velvario.MPPPCL.Mpp;
using ArrayList = Velvario.MPPPCL.Support.Collections.ArrayList;

namespace AlveTra.Gantt_Chart
{
    /// <summary>
    /// The chart's background: nonworking days shaded, the current date line and progress line
    /// dates, from the first date shown (GetDate) to the right edge.
    /// </summary>
    public class DrawBackground : DrawHeadBack
    {
        static readonly Color NonWorkingColor = Color.FromArgb(232, 232, 232);
        static readonly Color CurrentDateColor = Color.FromArgb(255, 128, 0);
        static readonly Color ProgressDateColor = Color.FromArgb(0, 160, 0);

        /// <summary>
        /// This constructor passes a height of 0 to the base.
        /// </summary>
        public DrawBackground(ViewData view, Timescale timescale, DateTime start, DateTime earliestStart, DateTime projectFinish, MPPDatePattern pattern, PanelDB panel)
            : base(view, timescale, start, earliestStart, projectFinish, pattern, panel, 0)
        {
        }

        public DrawBackground(ViewData view, Timescale timescale, DateTime start, DateTime earliestStart, DateTime projectFinish, MPPDatePattern pattern, Panel panel, float height)
            : base(view, timescale, start, earliestStart, projectFinish, pattern, panel, height)
        {
        }

        ProjectCalendar Calendar
        {
            // Working days come from the open file's calendar; with no open file, a new
            // ProjectCalendar is used.
            get { return Global.app != null && Global.app.mFile != null ? Global.app.mFile.Calendar : new ProjectCalendar(); }
        }

        float PixelsPerDay(int zoom)
        {
            // The step of one day in pixels depends on the bottom tier's units and count, the
            // timescale's size and the zoom.
            return GanttUnit.GetStep(mTimescale, mDatePattern, mTimescale.BottomTier.Units, mTimescale.Size, mTimescale.BottomTier.Count, mTimescale.Same, zoom);
        }

        float X(PointF origin, DateTime start, DateTime date, int zoom)
        {
            // At 20 pixels per day with origin.X 10, a date 3.5 days after start gives x = 10 + 70
            // = 80; dates before start give x left of the origin.
            return origin.X + (float)(date - start).TotalDays * PixelsPerDay(zoom);
        }

        public void DrawBack(Graphics g, bool drawNonWorking, SizeF size) { Back(g, new PointF(0, 0), mStart, 100, size, drawNonWorking); }

        public void PrintBack(Graphics g, PointF origin, DateTime start, int zoom, SizeF size) { Back(g, origin, start, zoom, size, true); }

        public void DrawLines(Graphics g, bool drawNonWorking, SizeF size) { Lines(g, new PointF(0, 0), mStart, 100, size); }

        public void PrintLines(Graphics g, PointF origin, DateTime start, int zoom, SizeF size) { Lines(g, origin, start, zoom, size); }

        public void DrawProgressLinesReferences(Graphics g, SizeF size, ArrayList dates)
        {
            ProgressReferences(g, new PointF(0, 0), mStart, 100, size, dates);
        }

        public void PrintProgressLinesReferences(Graphics g, PointF origin, DateTime start, int zoom, SizeF size, ArrayList dates)
        {
            ProgressReferences(g, origin, start, zoom, size, dates);
        }

        void Back(Graphics g, PointF origin, DateTime start, int zoom, SizeF size, bool drawNonWorking)
        {
            // With mClear set, the area is filled white first, covering earlier drawing.
            if (mClear)
                g.FillRectangle(new SolidBrush(Color.White), new RectangleF(origin, size));
            float perDay = PixelsPerDay(zoom);
            // Shading is skipped when it is not wanted, when the timescale's Draw is 2, or when a
            // day is under 2 pixels wide. The last check also keeps the loop below from running
            // without end at a step of 0.
            if (!drawNonWorking || mTimescale.Draw == 2 || perDay < 2)
                return;
            var calendar = Calendar;
            var brush = new SolidBrush(NonWorkingColor);
            // The loop starts at midnight of the start's day, which may lie left of the origin,
            // and steps a day until x passes the right edge. At 20 pixels per day and a width of
            // 300, that is about 16 days, each nonworking one shaded full height.
            for (DateTime day = start.Date; X(origin, start, day, zoom) < origin.X + size.Width; day = day.AddDays(1))
            {
                if (calendar.IsWorkingDay(day))
                    continue;
                float x = X(origin, start, day, zoom);
                g.FillRectangle(brush, new RectangleF(x, origin.Y, perDay, size.Height));
            }
        }

        void Lines(Graphics g, PointF origin, DateTime start, int zoom, SizeF size)
        {
            // DateTime.Now includes the time of day, so the line falls inside today's strip; it is
            // drawn only when it lies within the area.
            float x = X(origin, start, DateTime.Now, zoom);
            if (x >= origin.X && x <= origin.X + size.Width)
                g.DrawLine(new Pen(CurrentDateColor), x, origin.Y, x, origin.Y + size.Height);
        }

        void ProgressReferences(Graphics g, PointF origin, DateTime start, int zoom, SizeF size, ArrayList dates)
        {
            // A null list draws nothing; each item is cast to DateTime, so any other item throws
            // InvalidCastException.
            if (dates == null)
                return;
            foreach (object o in dates)
            {
                float x = X(origin, start, (DateTime)o, zoom);
                if (x >= origin.X && x <= origin.X + size.Width)
                    g.DrawLine(new Pen(ProgressDateColor), x, origin.Y, x, origin.Y + size.Height);
            }
        }
    }
}

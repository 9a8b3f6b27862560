using System;
using System.Linq;
using AlveTra.PseudoDrawing;
using Velvario.MPPPCL.Mpp;
using Task = Velvario.MPPPCL.Mpp.Task;

namespace AlveTra.Common
{
    /// <summary>
    /// Draws a task's bar in the chart: a bar with its progress, a summary bar, or a milestone
    /// diamond, with its text on the right (resource names, or a milestone's date). Size is
    /// (pixels per day, bar height); point is the bar's top left at the task's start.
    /// </summary>
    public static class DrawTask
    {
        public static readonly Color BarColor = Color.FromArgb(138, 180, 226);
        public static readonly Color BarBorderColor = Color.FromArgb(80, 120, 180);
        public static readonly Color ProgressColor = Color.FromArgb(30, 60, 120);
        public static readonly Color SummaryColor = Color.FromArgb(40, 40, 40);

        /// <summary>
        /// The text drawn right of the bar.
        /// </summary>
        public static string BarText(Task task, MPPFile file, int dateFormat)
        {
            if (task.Milestone.Bool)
                return task.Start.ToString("M/d", MPPDatePattern.Culture);
            return task.Summary.Bool ? "" : task.ResourceNames;
        }

        static Font BarFont(Point zoom) { return new Font("Arial", 8f * zoom.Y / 100f); }

        public static void DrawBar(Task task, Graphics g, MPPFile file, bool isPrinting, ViewData view, SizeF size, PointF point, int dateFormat, int row, bool showText, float unitSize, bool visible, Point zoom)
        {
            Draw(task, g, file, view, size, point, dateFormat, row, showText, zoom, false);
        }

        /// <summary>
        /// The same bar with a lighter upper half.
        /// </summary>
        public static void DrawBar3D(Task task, Graphics g, MPPFile file, bool isPrinting, ViewData view, SizeF size, PointF point, int dateFormat, float row, bool showText, float unitSize, bool visible, Point zoom)
        {
            Draw(task, g, file, view, size, point, dateFormat, (int)row, showText, zoom, true);
        }

        static void Draw(Task task, Graphics g, MPPFile file, ViewData view, SizeF size, PointF point, int dateFormat, int row, bool showText, Point zoom, bool raised)
        {
            if (task.IsNull || row != 0)
                return;
            float x1 = point.X;
            float x2 = point.X + (float)(task.Finish - task.Start).TotalDays * size.Width;
            float y = point.Y;
            float h = size.Height;
            int shapeStart = 0, shapeMiddle = 1;
            if (task.Milestone.Bool)
            {
                float half = h / 2;
                g.FillPolygon(new SolidBrush(SummaryColor), new[] { new PointF(x1, y), new PointF(x1 + half, y + half), new PointF(x1, y + h), new PointF(x1 - half, y + half) });
                x2 = x1;
                shapeStart = 1;
                shapeMiddle = 0;
            }
            else if (task.Summary.Bool)
            {
                g.FillRectangle(new SolidBrush(SummaryColor), new RectangleF(x1, y, Math.Max(1, x2 - x1), h * 0.4f));
                foreach (float x in new[] { x1, x2 })
                    g.FillPolygon(new SolidBrush(SummaryColor), new[] { new PointF(x - h * 0.35f, y), new PointF(x + h * 0.35f, y), new PointF(x, y + h * 0.8f) });
            }
            else
            {
                float width = Math.Max(1, x2 - x1);
                g.FillRectangle(new SolidBrush(BarColor), new RectangleF(x1, y, width, h));
                if (raised)
                    g.FillRectangle(new SolidBrush(Color.FromArgb(190, 214, 240)), new RectangleF(x1, y, width, h / 2));
                g.DrawRectangle(new Pen(BarBorderColor), new Rectangle(x1, y, width, h));
                if (task.PercentComplete > 0)
                    g.FillRectangle(new SolidBrush(ProgressColor), new RectangleF(x1, y + h / 3, width * (float)task.PercentComplete / 100f, h / 3));
            }
            task.DrawStart = (int)x1;
            task.DrawFinish = (int)x2;
            task.DrawOffset = new MPPPoint(0, (int)y);
            task.DrawHeight = (int)h;
            task.Metrics.ShapeStart[view.Name] = shapeStart;
            task.Metrics.ShapeFinish[view.Name] = 0;
            task.Metrics.ShapeMiddle[view.Name] = shapeMiddle;
            string text = BarText(task, file, dateFormat);
            if (showText && text.Length > 0)
                g.DrawString(text, BarFont(zoom), new SolidBrush(Color.Black), new PointF(x2 + (task.Milestone.Bool ? h / 2 + 3 : 3), y + h / 2 - 7 * zoom.Y / 100f));
        }

        /// <summary>
        /// Measures the bar's texts: nothing on the left, the bar text on the right.
        /// </summary>
        public static void ComputeBarTextLength(Task task, MPPFile file, Graphics g, SizeF size, int dateFormat, string viewName, bool showText, Lang lang, Point zoom)
        {
            string text = BarText(task, file, dateFormat);
            task.LeftBarTextLength = 0;
            task.RightBarTextLength = text.Length == 0 ? 0 : (int)Math.Ceiling(g.MeasureString(text, BarFont(zoom)).Width) + 4;
        }

        /// <summary>
        /// How far the task's bar and texts reach, in cells of unitSize pixels from the project's
        /// first day: Width the leftmost cell, Height the cell after the rightmost.
        /// </summary>
        public static Size GetMinMax(Task task, Graphics g, MPPFile file, string viewName, SizeF size, int dateFormat, GlobalLang lang, float unitSize)
        {
            if (task.IsNull || unitSize <= 0)
                return new Size(0, 0);
            ComputeBarTextLength(task, file, g, size, dateFormat, viewName, true, lang, new Point(100, 100));
            DateTime origin = file.EarliestStart.Date;
            float left = (float)(task.Start - origin).TotalDays * size.Width - task.LeftBarTextLength;
            float right = (float)(task.Finish - origin).TotalDays * size.Width + task.RightBarTextLength;
            return new Size((int)Math.Floor(left / unitSize), (int)Math.Ceiling(right / unitSize));
        }

        /// <summary>
        /// The point of a task's progress on its bar, where progress lines meet it; only the first
        /// bar row has one.
        /// </summary>
        public static bool GetTaskStartPoint(Task task, MPPFile file, ViewData view, float pixelsPerDay, PointF point, int row, float unitSize, Point zoom, out PointF middle)
        {
            middle = new PointF(point.X, point.Y + view.GLayout.BarHeight * zoom.Y / 200f);
            return row == 0 && !task.IsNull;
        }
    }

    /// <summary>
    /// A resource's row in a calendar: the bar of its row-th scheduled assignment, labelled with
    /// the task. point is at the project's first day.
    /// </summary>
    public static class DrawResource
    {
        public static void DrawBar(Resource resource, Graphics g, MPPFile file, bool isPrinting, ViewData view, SizeF size, PointF point, int dateFormat, int row, bool showText, float unitSize, bool visible, bool scheduled, Point zoom)
        {
            var assignments = resource.ResourceAssignments.Cast<ResourceAssignment>().Where(a => !a.IsUnscheduled).OrderBy(a => a.Start).ToList();
            if (row < assignments.Count)
                DrawAssignment.DrawBar(assignments[row], g, file, isPrinting, view, size, point, dateFormat, 0, showText, unitSize, visible, scheduled, zoom);
        }
    }

    public static class DrawAssignment
    {
        public static void DrawBar(ResourceAssignment assignment, Graphics g, MPPFile file, bool isPrinting, ViewData view, SizeF size, PointF point, int dateFormat, int row, bool showText, float unitSize, bool visible, bool scheduled, Point zoom)
        {
            DateTime origin = file.EarliestStart.Date;
            float x1 = point.X + (float)(assignment.Start - origin).TotalDays * size.Width;
            float x2 = point.X + (float)(assignment.Finish - origin).TotalDays * size.Width;
            var rect = new RectangleF(x1, point.Y + 2, Math.Max(1, x2 - x1), size.Height - 4);
            g.FillRectangle(new SolidBrush(DrawTask.BarColor), rect);
            if (showText)
                g.DrawString(assignment.Task.Name, new Font("Arial", 8f * zoom.Y / 100f), new SolidBrush(Color.Black), rect, new StringFormat { FormatFlags = StringFormatFlags.NoWrap });
            assignment.DrawStart = (int)x1;
            assignment.DrawFinish = (int)x2;
            assignment.DrawOffset = new MPPPoint(0, (int)point.Y);
            assignment.DrawHeight = (int)size.Height;
        }
    }

    /// <summary>
    /// A drawing of the chart: a box of its size with its text, at the point.
    /// </summary>
    public static class DrawDrawing
    {
        public static void Draw(Drawing drawing, Graphics g, PointF point, Point zoom)
        {
            var rect = new RectangleF(point.X, point.Y, drawing.Width * zoom.X / 100f, drawing.Height * zoom.Y / 100f);
            g.DrawRectangle(new Pen(Color.Black), new Rectangle(rect.X, rect.Y, rect.Width, rect.Height));
            if (!string.IsNullOrEmpty(drawing.Text))
                g.DrawString(drawing.Text, new Font("Arial", 8f * zoom.Y / 100f), new SolidBrush(Color.Black), rect, new StringFormat());
        }
    }

    /// <summary>
    /// Joins the progress points of the tasks shown, top to bottom.
    /// </summary>
    public static class DrawProgressLines
    {
        public static void ProgressLinesDraw(ProgressLines lines, MPPFile file, Graphics g, ViewData view, SizeF area, float pixelsPerDay, float unitSize, Point zoom)
        {
            if (lines == null)
                return;
            var pen = new Pen(Color.FromArgb(0, 160, 0), Math.Max(1, zoom.Y / 100f));
            PointF? previous = null;
            foreach (Task t in view.AllTasks)
            {
                if (!t.ProgressLineStart.TaskVisible || t.ProgressLineStart.Middle == null)
                    continue;
                var p = new PointF(t.ProgressLineStart.Middle.X, t.ProgressLineStart.Middle.Y);
                if (previous.HasValue)
                    g.DrawLine(pen, previous.Value.X, previous.Value.Y, p.X, p.Y);
                previous = p;
            }
        }
    }
}

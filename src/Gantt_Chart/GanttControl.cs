using System;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Velvario.MPPPCL.Mpp;

namespace AlveTra.Gantt_Chart
{
    /// <summary>
    /// The chart beside the grid: the timescale header on top, the bars below it (drawn by Gantt
    /// through a double-buffered panel), scrolled in time by hScrollBar in bottom-tier cells from
    /// the project's start.
    /// </summary>
    public class GanttControl : Control
    {
        public Gantt gantt;
        public DrawHeader header;
        public PanelDB panelTasks = new PanelDB { Name = "panelTasks" };
        public HScrollBarAdv hScrollBar = new HScrollBarAdv { Name = "hScrollBar", Minimum = -10, Maximum = 1000, LargeChange = 10 };
        Screens.ScreenControl screen;
        MPPFile file;

        public GanttControl()
        {
            panelTasks.Parent = this;
            hScrollBar.Parent = this;
            hScrollBar.ValueChanged += (s, e) => ScrollToCell(hScrollBar.Value);
            Resized += (s, e) => Layout();
        }

        public int HeaderHeight { get { return header != null ? header.mTimescale.Height : 0; } }

        /// <summary>
        /// Shows the screen's items, linked to the screen's grid.
        /// </summary>
        public void Fill(MPPFile file, Screens.ScreenControl screen)
        {
            this.file = file;
            this.screen = screen;
            var view = screen.View;
            gantt?.Dispose();
            gantt = new Gantt(file, view, panelTasks, screen.AllTasks, screen) { linkedGrid = screen.gridControl, vScroll = screen.gridControl.vScrollBar_Value_Real };
            header = new DrawHeader(view, gantt.mTimescale, gantt.mDate, file.EarliestStart, file.ProjectHeader.FinishDate, file.DatePattern, null, gantt.mTimescale.Height);
            Layout();
            ScrollToCell(hScrollBar.Value);
        }

        void Layout()
        {
            panelTasks.Location = new Point(0, HeaderHeight);
            panelTasks.Size = new Size(Width, Math.Max(0, Height - HeaderHeight));
        }

        /// <summary>
        /// The date of the first cell shown when scrolled cell cells from the project's start.
        /// </summary>
        public DateTime DateAtCell(int cell)
        {
            return GanttUnit.CellStart(gantt.mTimescale, file.EarliestStart, cell);
        }

        void ScrollToCell(int cell)
        {
            if (gantt == null)
                return;
            var date = DateAtCell(cell);
            gantt.mDate = date;
            gantt.mDrawBack.SetDate(date);
            header.SetDate(date);
            Invalidate(true);
        }

        public void ScrollBy(int cells)
        {
            hScrollBar.Value = Math.Max(hScrollBar.Minimum, Math.Min(hScrollBar.Maximum, hScrollBar.Value + cells));
        }

        /// <summary>
        /// Builds the chart again for new items, or redraws it.
        /// </summary>
        public void RefreshItems(bool newItems)
        {
            if (newItems && screen != null)
            {
                screen.SetAllTasks();
                Fill(file, screen);
            }
            Invalidate(true);
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            if (gantt == null)
                return;
            var g = e.Graphics;
            g.SetClip(new Rectangle(0, 0, Width, HeaderHeight), CombineMode.Replace);
            header.mClear = true;
            header.Draw(g, true);
            if (panelTasks.Width <= 0 || panelTasks.Height <= 0)
                return;
            using (var buffer = new Bitmap(panelTasks.Width, panelTasks.Height))
            {
                using (var bg = Graphics.FromImage(buffer))
                    gantt.Draw(bg, panelTasks.Height);
                g.SetClip(new Rectangle(0, HeaderHeight, Width, panelTasks.Height), CombineMode.Replace);
                g.DrawImage(buffer, new RectangleF(0, HeaderHeight, panelTasks.Width, panelTasks.Height));
            }
        }

        /// <summary>
        /// The header's tooltip at a point of the header, or null.
        /// </summary>
        public string HeaderTip(int x, int y)
        {
            if (header == null || y >= HeaderHeight)
                return null;
            var tip = header.GetTipPoint(x, y);
            string text = tip.X < 0 ? "" : header.GetTipText(tip);
            return text.Length > 0 ? text : null;
        }

        /// <summary>
        /// The mouse moved over the chart: its row is highlighted in grid and chart.
        /// </summary>
        public void MouseMovedTo(int x, int y)
        {
            if (screen == null || gantt == null)
                return;
            int chartY = y - HeaderHeight;
            screen.RaiseHighlightMousePositionChanged(screen.gridControl, chartY < 0 ? -1 : chartY + screen.gridControl.TColumns.Height);
        }
    }
}

using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AlveTra.Gantt_Chart;
using AlveTra.Screens;
using P = AlveTra.PseudoInteractions;
using D = AlveTra.PseudoDrawing;

namespace AlveTra.Main
{
    /// <summary>
    /// The window's part that shows a screen: the grid with its column scroll bar on the left,
    /// what the screen shows beside it with its time scroll bar on the right, and the screen's
    /// vertical scroll bar at the right edge.
    /// </summary>
    public class ScreenView : System.Windows.Forms.UserControl
    {
        readonly ScrollBarLink[] links;

        public ScreenView(ScreenControl screen, P.Control beside, P.HScrollBarAdv besideScroll)
        {
            Screen = screen;
            Dock = DockStyle.Fill;
            GridHost = new GridHost(screen.gridControl) { Dock = DockStyle.Fill };
            BesideHost = beside is GanttControl ? new ChartHost((GanttControl)beside) : new PseudoHost(beside);
            BesideHost.Dock = DockStyle.Fill;

            var gridScroll = new HScrollBar { Dock = DockStyle.Bottom };
            var besideHScroll = new HScrollBar { Dock = DockStyle.Bottom };
            var vScroll = new VScrollBar { Dock = DockStyle.Right };
            var split = new SplitContainer { Dock = DockStyle.Fill, FixedPanel = FixedPanel.Panel1 };
            split.Panel1.Controls.Add(GridHost);
            split.Panel1.Controls.Add(gridScroll);
            split.Panel2.Controls.Add(BesideHost);
            split.Panel2.Controls.Add(besideHScroll);
            Controls.Add(split);
            Controls.Add(vScroll);
            Split = split;

            links = new[]
            {
                new ScrollBarLink(gridScroll, screen.gridControl.hScrollBar),
                new ScrollBarLink(besideHScroll, besideScroll),
                new ScrollBarLink(vScroll, screen.vScrollBar)
            };
            // The collaboration sets the screen's wait cursor around each request to the server,
            // also off the UI thread; while it is set it stands over both hosts' own cursors.
            screen.CursorChanged += (s, e) =>
            {
                bool wait = screen.Cursor == P.Cursors.WaitCursor;
                (screen as Collaborative_Gantt_Chart.CollaborativeGanttChart)?.InvokeOnMainThread?.Invoke(() => GridHost.UseWaitCursor = BesideHost.UseWaitCursor = wait);
            };
            GridHost.Changed += SyncScrollBars;
            BesideHost.Changed += SyncScrollBars;
            bool placed = false;
            Resize += (s, e) =>
            {
                int gridWidth = Math.Min(GridWidth, screen.gridControl.TColumns.Cast<AlveTra.GridControl.TColumn>().Sum(c => c.Width) + 4);
                if (!placed && split.Width > gridWidth + 100)
                {
                    split.SplitterDistance = gridWidth;
                    placed = true;
                }
                screen.ScrollRangeUpdate();
                SyncScrollBars();
            };
        }

        /// <summary>
        /// The widest the grid starts: wide enough for the columns of the task Entry table.
        /// </summary>
        const int GridWidth = 700;

        public ScreenControl Screen { get; }
        public GridHost GridHost { get; }
        public PseudoHost BesideHost { get; }
        public SplitContainer Split { get; }

        void SyncScrollBars()
        {
            foreach (var link in links)
                link.Sync();
            BesideHost.Invalidate();
        }
    }

    /// <summary>
    /// The native host of the Gantt chart: mouse over the header shows its tooltip, over the bars
    /// it highlights the row.
    /// </summary>
    public class ChartHost : PseudoHost
    {
        readonly ToolTip tip = new ToolTip();
        string shownTip;

        public ChartHost(GanttControl chart) : base(chart)
        {
            Chart = chart;
        }

        public GanttControl Chart { get; }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            string text = Chart.HeaderTip(e.X, e.Y);
            if (text != shownTip)
            {
                shownTip = text;
                if (text == null)
                    tip.Hide(this);
                else
                    tip.Show(text, this, e.X + 12, e.Y + 18, 4000);
            }
            Chart.MouseMovedTo(e.X, e.Y);
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            tip.Hide(this);
            shownTip = null;
            Chart.MouseMovedTo(0, -1);
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            var screen = Chart.gantt?.linkedGrid?.ScreenControlParent;
            screen?.ScrollVTo(screen.VScrollBarValue - Math.Sign(e.Delta) * 3);
        }
    }
}

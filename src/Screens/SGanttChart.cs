/*
 * A Gantt Chart screen that adds a GanttControl beside the base screen's grid. Its overrides pass
 * grid events on to the chart: filling, repainting, vertical scrolling, expanding and collapsing,
 * the highlight and row-height changes. Grid row indexes are shifted by SummaryOffset so they
 * index the chart's items. Each forward to gantt is skipped while gantt is null.
 */
using System;
using AlveTra.Gantt_Chart;
using Velvario.MPPPCL.Mpp;

namespace AlveTra.Screens
{
    /// <summary>
    /// The Gantt Chart screen: the task grid, and beside it the timescale and the bars.
    /// </summary>
    public class SGanttChart : ScreenControl
    {
        public GanttControl ganttControl = new GanttControl { Name = "ganttControl" };

        public SGanttChart()
        {
            ganttControl.Parent = this;
            // Adding SummaryOffset turns a grid row into an item index: with a hidden project
            // summary task, grid row 0 is chart row 1.
            gridControl.NumberOfRowsForRowChanged += (row, rows) =>
            {
                ganttControl.gantt?.NumberOfRowsForRowChanged(row + SummaryOffset, rows);
                ganttControl.Invalidate(true);
            };
        }

        protected override void FillBeside()
        {
            ganttControl.Fill(File, this);
        }

        protected override void InvalidateBeside()
        {
            ganttControl.Invalidate(true);
        }

        protected override void OnVerticalScroll(int visibleRow)
        {
            // The chart's scroll is set before base runs because base calls InvalidateBeside,
            // which repaints the chart at its new position.
            if (ganttControl.gantt != null)
                ganttControl.gantt.vScroll = visibleRow;
            base.OnVerticalScroll(visibleRow);
        }

        protected override void OnRowsExpanded(int index, int count, bool expanded)
        {
            if (ganttControl.gantt != null)
            {
                if (expanded)
                    ganttControl.gantt.Expand(index, count);
                else
                    ganttControl.gantt.Collapse(index, count);
            }
            // Base runs afterwards, so the scroll range update and the repaint see the chart's new
            // expanded state.
            base.OnRowsExpanded(index, count, expanded);
        }

        protected override void OnHighlightChanged(int gridRow)
        {
            if (ganttControl.gantt == null)
                return;
            // Keeping the previous value lets the chart repaint only when the highlight moves. A
            // grid row of -1 means no row, and grid row 3 becomes 4 when SummaryOffset is 1.
            ganttControl.gantt.HighlightOld = ganttControl.gantt.Highlight;
            ganttControl.gantt.Highlight = gridRow >= 0 ? gridRow + SummaryOffset : -1;
            if (ganttControl.gantt.Highlight != ganttControl.gantt.HighlightOld)
                ganttControl.Invalidate(true);
        }

        public override void ScrollTimescaleLeft() { ganttControl.ScrollBy(-1); }

        public override void ScrollTimescaleRight() { ganttControl.ScrollBy(1); }
    }
}

/*
 * Maps horizontal pixel positions to grid columns, changes row collapse and expand state for tasks
 * and resources, and handles dragging a cell sideways to change its outline level. Column
 * hit-testing keeps column 0 fixed at the left edge, then walks columns from hScrollBar.Value + 1
 * while summing widths, so columns scrolled off to the left are not counted. Collapse and Expand
 * update the row, the task or resource behind it and, for tasks, the activity history, then
 * re-apply the vertical scroll value and repaint. Outline dragging is a three-step sequence:
 * CellStartOutline resets the shared state, CellOutline runs per mouse move, and CellEndOutline
 * erases the guide line and applies the change.
 */
namespace AlveTra.GridControl
{
    using System;
    using AlveTra.PseudoDrawing;
    using AlveTra.PseudoInteractions;
    using Velvario.MPPPCL.Mpp;
    using AlveTra;
    using AlveTra.Screens;

    public partial class GridControl : UserControl, IDisposable
    {
        public void AddRowsIfGridIsFilled()
        {
            // Does nothing outside HPP mode or on screens other than network, calendar and
            // time-vector.
            if (!Global.HPPMode)
            {
                return;
            }
            if(mView.ScreenType != ScreenTypes.STNetwork && mView.ScreenType!=ScreenTypes.STCalendar && mView.ScreenType!=ScreenTypes.STTimevector)
            {
                return;
            }
            // Prevent miscalculated parameters
            try
            {
                //get the maximum amount of rows that could be displayed with the current settings
                // step 1: amount of rows visible:
                dynamic sc = ScreenControlParent;
                // Rows are counted at the larger of the minimum row height and the bar height. For
                // example, with a row height of 20 and 400 pixels of rows, 20 rows fit; a
                // 240-pixel control shows 240 / 20 - 2 = 10, and 20 % 10 == 0 counts as fitting
                // exactly.
                int rowsTotalFit = TotalHeightOfTheRows / Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight);
                int rowsVisible = this.Size.Height / Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight) - 2;
                // The float cast means a zero rowsVisible yields NaN, so the comparison is false
                // instead of throwing; a zero row height still throws in the divisions above and
                // is swallowed by the catch.
                bool fitsExactly = rowsTotalFit % (float)rowsVisible == 0f;
                //reload the view if the rows fit exactly or at least a page of rows is left below the scroll position
                if (fitsExactly || rowsTotalFit - sc.vScrollBar.Value >= rowsVisible)
                {
                    // SwitchToView rebuilds the view, so the scroll position is saved first and
                    // restored afterwards.
                    int oldVScrollValue = sc.vScrollBar.Value;
                    Global.app.SwitchToView(mView.Name);
                    sc.ScrollVTo(oldVScrollValue);
                }
            }
            catch { }
        }

        /// <summary>
        /// Sets both the parent's scroll value and the grid's own, then repaints the control and
        /// its children.
        /// </summary>
        public void ScrollVTo(int index)
        {
            ParentVScrollValue = index;
            vScrollBar_Value_Real = index;
            Invalidate(true);
        }

        public void DefaultExpand()
        {
            CollapseAndExpandBecauseOfTags();
        }
        /// <summary>
        /// Returns the left pixel of a column: column 0 starts at 0 and column 1 right after column
        /// 0. Further columns add the widths of the visible columns from hScrollBar.Value + 1 up to
        /// index - 1. For example, with widths 30, 50, 60, 70 and no scrolling, index 3 gives 30 +
        /// 50 + 60 = 140; with hScrollBar.Value 1 it gives 30 + 60 = 90.
        /// </summary>
        public int GetColumnStart(int index)
        {
            int left = 0;
            if (index > 0)
            {
                left = TColumns[0].Width;
                if (index > 1)
                {
                    int absoluteMax = Math.Min(TColumns.Count, index);
                    for (int i = hScrollBar.Value + 1; i < absoluteMax; i++)
                    {
                        var width = TColumns[i].Width;
                        left += width;
                    }
                }
            }
            return left;
        }

        /// <summary>
        /// Returns the left pixel of the column containing x, or -1 when there are fewer than two
        /// columns or x lies past the last visible column. Any x left of column 0's right edge,
        /// including negative x, gives 0.
        /// </summary>
        private int GetColumnStartAt(int x)
        {
            int left = -1;
            if (TColumns.Count >= 2)
            {
                int width = TColumns[0].Width;
                if (x < width)
                {
                    left = 0;
                }
                if (left == -1)
                {
                    for (int i = hScrollBar.Value + 1; i < TColumns.Count; i++)
                    {
                        int width2 = TColumns[i].Width;
                        if (x < width + width2)
                        {
                            left = width;
                        }
                        width += width2;
                        if (left != -1)
                        {
                            break;
                        }
                    }
                }
            }
            return left;
        }

        /// <summary>
        /// Returns the index of the column under x, or -1. A hit in the last 2 pixels before a
        /// border jumps over any zero-width columns that follow, so the border picks the hidden
        /// column. With widths 30, 50, 0, 60 and no scrolling, x = 78 lands in column 1's last 2
        /// pixels, and the result is 2.
        /// </summary>
        private int GetColumnAt(int x)
        {
            int column = -1;
            if (TColumns.Count >= 2)
            {
                int width = TColumns[0].Width;
                if (x < width)
                {
                    column = 0;
                }
                if (column == -1)
                {
                    for (int i = hScrollBar.Value + 1; i < TColumns.Count; i++)
                    {
                        int width2 = TColumns[i].Width;
                        if (x < width + width2 - 2)
                        {
                            column = i;
                        }
                        else if (x < width + width2)
                        {
                            while (i < TColumns.Count - 1 && TColumns[i + 1].Width == 0)
                            {
                                i++;
                            }
                            column = i;
                        }
                        width += width2;
                        if (column != -1)
                        {
                            break;
                        }
                        // Up to 2 pixels past the right edge of the last column still counts as
                        // the last column.
                        if (i == TColumns.Count - 1 && x < width + 2)
                        {
                            column = i;
                        }
                    }
                }
            }
            return column;
        }

        /// <summary>
        /// Uses a 3-pixel margin past each right edge, so a click slightly right of a border still
        /// picks the column to the border's left. With widths 30 and 50, x = 32 gives 0 and x = 33
        /// gives 1.
        /// </summary>
        private int GetColumnAtForResize(int x)
        {
            int column = -1;
            if (TColumns.Count >= 2)
            {
                int width = TColumns[0].Width;
                if (x < width + 3)
                {
                    column = 0;
                }
                if (column == -1)
                {
                    for (int i = hScrollBar.Value + 1; i < TColumns.Count; i++)
                    {
                        int width2 = TColumns[i].Width;
                        if (x < width + width2 + 3)
                        {
                            column = i;
                        }
                        width += width2;
                        if (column != -1)
                        {
                            break;
                        }
                    }
                }
            }
            return column;
        }

        private ColumnAction GetColumnAction(int x)
        {
            ColumnAction columnAction = ColumnAction.Out;
            if (TColumns.Count >= 2)
            {
                int width = TColumns[0].Width;
                // Column 0 has no Move or Down zone: its body gives Cross and only its last 2
                // pixels give Resize.
                if (x < width - 2)
                {
                    columnAction = ColumnAction.Cross;
                }
                else if (x < width)
                {
                    columnAction = ColumnAction.Resize;
                }
                if (columnAction == ColumnAction.Out)
                {
                    for (int i = hScrollBar.Value + 1; i < TColumns.Count; i++)
                    {
                        int width2 = TColumns[i].Width;
                        // Within 2 pixels on either side of a border the result is Resize. A click
                        // inside a selected column gives Move, and inside an unselected one gives
                        // Down. When a right edge is followed by a zero-width column, the result
                        // is Show, so a hidden column can be revealed.
                        if (x <= width + 2)
                        {
                            columnAction = ColumnAction.Resize;
                        }
                        else if (x < width + width2 - 2)
                        {
                            columnAction = ((!TColumns[i].Selected) ? ColumnAction.Down : ColumnAction.Move);
                        }
                        else if (x < width + width2)
                        {
                            if (i < TColumns.Count - 1 && TColumns[i + 1].Width == 0)
                            {
                                columnAction = ColumnAction.Show;
                            }
                            else
                            {
                                columnAction = ColumnAction.Resize;
                            }
                        }
                        width += width2;
                        if (columnAction != ColumnAction.Out)
                        {
                            break;
                        }
                        // Past the end of the last column, the first 2 pixels give Resize, or Show
                        // when that column is hidden at width 0.
                        if (i == TColumns.Count - 1 && x < width + 2)
                        {
                            columnAction = ((TColumns[i].Width != 0) ? ColumnAction.Resize : ColumnAction.Show);
                        }
                    }
                }
            }
            return columnAction;
        }

        public event RowAfterCollapseDelegate AfterCollapse;
        public event RowAfterExpandDelegate AfterExpand;
        public event RowBeforeCollapseDelegate BeforeCollapse;
        public event RowBeforeExpandDelegate BeforeExpand;

        /// <summary>
        /// The optional s argument is passed on unchanged and is not examined here.
        /// </summary>
        internal void RaiseBeforeExpand(int e, object s = null)
        {
            OnBeforeExpand(e, s);
        }

        internal void RaiseBeforeCollapse(int e, object s = null)
        {
            OnBeforeCollapse(e, s);
        }

        internal void RaiseAfterExpand(int e, int c)
        {
            OnAfterExpand(e, c);
        }

        internal void RaiseAfterCollapse(int e, int c)
        {
            OnAfterCollapse(e, c);
        }

        /// <summary>
        /// A non-null sender routes the change through the task's generic SetField, with the
        /// Collapsed field written as the string "True" or "False". A null sender sets the
        /// Collapsed property directly.
        /// </summary>
        private void SetCollapse(object sender, Task task, bool value)
        {
            if (sender != null)
            {
                task.SetField((int)MppTask.FieldType.Collapsed, value.ToString(), false, false, null);
            }
            else
            {
                task.Collapsed = value;
            }
        }

        /// <summary>
        /// Collapses the row at index e and returns its child count, read before the row is
        /// changed.
        /// </summary>
        public int Collapse(int e, object s = null)
        {
            TRow tRow = TRows[e];
            int numberOfChildren = tRow.NumberOfChildren;
            tRow.Expanded = false;
            if (tRow.Tag != null && tRow.Tag is Task)
            {
                SetCollapse(s, tRow.Tag as Task, true);
                // The activity history entry is added only for tasks with a non-negative UniqueID.
                if ((tRow.Tag as Task).UniqueID >= 0)
                {
                    mFile.UserActivityHistory.AddCollapseTaskActivity((tRow.Tag as Task).UniqueID);
                }
            }
            if (tRow.Tag != null && tRow.Tag is Resource)
            {
                // A group resource records the state in Collapsed, and any other resource records
                // it in CollapsedInResourceUsage, so only one of the two flags changes here.
                if ((tRow.Tag as Resource).IsGroup)
                {
                    (tRow.Tag as Resource).Collapsed = true;
                }
                else
                {
                    (tRow.Tag as Resource).CollapsedInResourceUsage = true;
                }
            }
            if (mView.ScreenType == ScreenTypes.STCalendar)
            {
                // In calendar view a collapsed row shrinks to a single row, and the parent grid is
                // told about the new count using the row's index in the parent grid's own row
                // list.
                tRow.Rows = 1;
                tRow.ParentGrid.RaiseNumberOfRowsForRowChanged(tRow.ParentGrid.TRows.IndexOf(tRow), tRow.Rows, true);
            }
            // Re-applies mVScrollBar_Value_Real through the property setter, so the setter runs
            // again against the changed set of visible rows.
            vScrollBar_Value_Real = mVScrollBar_Value_Real;
            Invalidate(true);
            return numberOfChildren;
        }

        /// <summary>
        /// For a row that still has to load its subproject, returns 0 at once, with no child count,
        /// activity entry or repaint.
        /// </summary>
        public int Expand(int e, object s = null)
        {
            int result = 0;
            TRow tRow = TRows[e];
            if (tRow.MustLoadSubProject)
            {
                Task task = (Task)tRow.Tag;
                try
                {
                    if (task.SubPrjInfo != null && task.SubPrjInfo.BrowsePath != null)
                    {
                        // Only a browse path starting with "<>" loads the subproject. Any other
                        // path leaves the row unexpanded but clears the task's collapsed flag.
                        if (task.SubPrjInfo.BrowsePath.StartsWith("<>"))
                        {
                            ScreenControlParent.LoadSubproject(task);
                        }
                        else
                        {
                            tRow.Expanded = false;
                            SetCollapse(s, task, false);
                        }
                    }
                }
                catch (NotSupportedException)
                {
                    tRow.Expanded = false;
                    SetCollapse(s, task, false);
                }
                return result;
            }
            result = tRow.NumberOfChildren;
            tRow.Expanded = true;
            if (tRow.Tag != null)
            {
                if (tRow.Tag is Task)
                {
                    SetCollapse(s, tRow.Tag as Task, false);
                    if ((tRow.Tag as Task).UniqueID >= 0)
                    {
                        mFile.UserActivityHistory.AddExpandTaskActivity((tRow.Tag as Task).UniqueID);
                    }
                }
                else if (tRow.Tag is Resource)
                {
                    (tRow.Tag as Resource).Collapsed = false;
                    (tRow.Tag as Resource).CollapsedInResourceUsage = false;
                }
            }
            vScrollBar_Value_Real = mVScrollBar_Value_Real;
            Invalidate(true);
            return result;
        }

        public void CollapseAndExpandBecauseOfTags()
        {
            int rowIndex = -1;
            // rowIndex is the index passed to the Before events. Tasks are synced only if they are
            // summaries or loaded subprojects. A row that still has to load its subproject
            // raises BeforeExpand even if it already looks expanded.
            foreach (TRow row in (TRows))
            {
                // The increment comes first, so the first row uses index 0 and each row's index
                // matches its position in TRows.
                rowIndex++;
                if (row.Tag != null)
                {
                    if (row.Tag is Task)
                    {
                        if ((row.Tag as Task).Summary.Bool || ((row.Tag as Task).IsSubproject && (row.Tag as Task).IsSubprojectLoaded))
                        {
                            Task task = (Task)row.Tag;
                            if (task.Collapsed && row.Expanded)
                            {
                                RaiseBeforeCollapse(rowIndex, null);
                            }
                            else if (!task.Collapsed)
                            {
                                if (!row.Expanded || row.MustLoadSubProject)
                                {
                                    RaiseBeforeExpand(rowIndex, null);
                                }
                            }
                        }
                    }
                    // Resource rows are synced with no summary check, unlike task rows.
                    if (row.Tag is Resource)
                    {
                        Resource resource = (Resource)row.Tag;
                        if (resource.Collapsed && row.Expanded)
                        {
                            RaiseBeforeCollapse(rowIndex, null);
                        }
                        else
                        {
                            if (!(resource.Collapsed || row.Expanded))
                            {
                                RaiseBeforeExpand(rowIndex, null);
                            }
                        }
                    }
                }
            }
        }

        private void CellStartOutline(Point p, TCell cell)
        {
            // pos = -1 marks that no guide line has been drawn yet, which CellEndOutline uses to
            // tell a drag from a plain click.
            outlineFocus = FocusedCell;
            outlineCell = cell;
            OutliningCell = true;
            pos = -1;
            outlineCellLocation = GetCellLocation(outlineCell);
            outlineLevelDelta = 0;
        }

        private void CellOutline(Point p)
        {
            // The target level is the cell's level plus the horizontal offset from the cell's
            // indent, in whole indent steps, clamped to the range 1 to LevelMax. With an
            // IndentStep of 16, a 40-pixel drag gives Math.Round(2.5), which rounds to even as 2,
            // so level 2 becomes 4 if LevelMax allows it.
            double v = (p.X - outlineCellLocation.X - outlineCell.Indent);
            int l = outlineCell.PRow.Level + (int)Math.Round((double)v / TRow.IndentStep);
            l = Math.Min(Math.Max(1, l), outlineCell.PRow.LevelMax);
            outlineLevelDelta = l - outlineCell.PRow.Level;
            int n = outlineCellLocation.X + outlineCell.Indent + outlineLevelDelta * TRow.IndentStep;
            // The guide line is drawn only when the snapped position changes. It runs from below
            // the column header to the bottom of the control.
            if (pos != n)
            {
                pos = n;
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(pos, TColumns.Height)), PointToScreen(new Point(pos, Height)), SystemColors.Window);
            }
        }

        private void CellEndOutline(Point p)
        {
            OutliningCell = false;
            if (pos != -1)
            {
                // Drawing the same reversible line again at pos inverts it back, which erases it
                // before the level change is applied.
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(pos, TColumns.Height)), PointToScreen(new Point(pos, Height)), SystemColors.Window);
                OutlineSelected(outlineLevelDelta);
            }
            else if (outlineCell == outlineFocus && IsEditable())
            {
                ShowEditControl(FocusedCell, 0);
                if (EditControl != null)
                {
                    EditControl.Focus();
                    _wasEnteredByMouse = true;
                }
            }
        }

        /// <summary>
        /// Walks every column from index 0, ignoring horizontal scrolling, and passes each column
        /// its running left offset. A zero-width column gets the same offset as the column after
        /// it.
        /// </summary>
        public void RightButtons_Activate(bool Active)
        {
            int width = 0;
            int left = 0;
            for (int i = 0; i < TColumns.Count; i++)
            {
                width = TColumns[i].Width;
                TColumns[i].RightButton_Activate(Active, left, 0, true);
                left += width;
            }
        }
    }
}

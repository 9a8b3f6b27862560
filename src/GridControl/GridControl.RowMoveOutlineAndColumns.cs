/*
 * Handles dragging a row to a new place, expanding and collapsing outline levels, indenting and
 * outdenting tasks, hiding and inserting columns, and converting between row indexes and
 * visible-row positions. During a row drag, RMove draws a reversible horizontal marker at the drop
 * point and keeps its y in the shared field pos, with -1 meaning no marker is on screen. REndMove
 * erases the marker, turns its y back into a target row and hands both indexes to MoveTasks.
 * MoveTasks either sends the move to CollaborationManager or reorders through mView and refreshes
 * the screen. InsertColumn records indexOldColumn and oldColumnGlobal before showing the column
 * definition, and AfterInsertColumnDefition uses them and then resets them to -1 and null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoInteractions;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.Gantt_Chart;
using Velvario.MPPPCL.Mpp.UndoRedo;
using AlveTra.PseudoDrawing;
using AlveTra.Common;
using Velvario.MPPPCL.Resource_Management_UI;
using AlveTra.Screens;
using AlveTra.Collaborative_Gantt_Chart;

namespace AlveTra.GridControl
{
    public partial class GridControl : UserControl, IDisposable
    {
        /// <summary>
        /// x is a y coordinate in client space. DrawReversibleLine inverts the pixels it covers, so
        /// drawing the same line twice removes it. For that reason the line at pos is drawn once
        /// more to erase it before the new one is drawn. CalledFirstTime limits the scroll-to-top
        /// to the first call of a drag.
        /// </summary>
        private void RMove(int x, bool CalledFirstTime)
        {
            // A pointer over the header band snaps the marker to the header's bottom edge, which
            // means a drop before the first row.
            if (x < TColumns.Height)
            {
                if (CalledFirstTime)
                    if (
                        ScreenControlParent != null &&
                        ScreenControlParent.VScrollBarValue > 0)
                    {
                        // Scrolling moves the content under the marker, so the old line no longer
                        // sits at pos. Resetting pos to -1 stops it from being inverted again as a
                        // stray line.
                        ScreenControlParent.ScrollVTo(0);
                        pos = -1;
                    }
                x = TColumns.Height;
                // The line is redrawn only when its y changes, because drawing it again at the
                // same y would erase it.
                if (pos != x)
                {
                    if (pos != -1)
                        ControlPaint.DrawReversibleLine(this.PointToScreen(new Point(0, pos)),
                            this.PointToScreen(new Point(Width, pos)), SystemColors.Window);
                    ControlPaint.DrawReversibleLine(this.PointToScreen(new Point(0, x)),
                        this.PointToScreen(new Point(Width, x)), SystemColors.Window);
                    pos = x;
                }
                return;
            }

            // When the pointer is past the last row, r snaps to the last visible row, so a drop
            // there lands after it.
            int r = GetRowAt(x);
            if (r < 0 || r >= TRows.Count)
            {
                // Find the last visible 
                int lastVisible = -1;
                for (int i = TRows.Count - 1; i >= 0; --i)
                    if (TRows[i].Visible && lastVisible == -1)
                        lastVisible = i;
                if (lastVisible > -1)
                {
                    r = lastVisible;
                }
            }
            // y is the bottom edge of row r, where the marker sits for a drop after r.
            int y = GetRowStart(r) + TRows[r].Height;
            // If that edge reaches the horizontal scrollbar, the grid scrolls so the last rows
            // fit. The backward walk takes startPoint as the last visible row and startRow as the
            // highest visible row that still fits completely in th. Example: th = 100 and the
            // bottom rows are 40 px each: th goes 60 then 20, setting startRow twice, then -20
            // breaks the loop, so two rows fit.
            if (y >= Height - hScrollBar.Height)
            {
                int startRow = 0;
                int startPoint = 0;
                // th is the row area: the control height minus the header and the scrollbar.
                int th = Height - TColumns.Height - hScrollBar.Height;

                for (int i = TRows.Count - 1; i >= 0; --i)
                {
                    TRow m = TRows[i];
                    if (!m.Visible)
                        continue;
                    if (startPoint == 0)
                        startPoint = i;
                    th -= m.Height;
                    // A row that brings th to exactly 0 is not counted as fitting.
                    if (th <= 0)
                        break;
                    startRow = i;
                }
                // currentPosition counts the visible rows above startRow. That count is the scroll
                // offset ScrollVTo expects.
                int currentPosition = 0;
                for (int i = 0; i < startRow; ++i)
                {
                    if (TRows[i].Visible)
                        ++currentPosition;
                }
                if (currentPosition > 0 &&
                    ScreenControlParent != null)
                {
                    ScreenControlParent.ScrollVTo(currentPosition);
                    // After scrolling, the marker is placed under the last visible row, and pos is
                    // cleared because the old line has been scrolled away.
                    y = GetRowStart(startPoint) + TRows[startPoint].Height;
                    pos = -1;
                }
            }
            // Hovering over a selected row shows no marker. With x = -1 the old line is erased and
            // none is drawn.
            if (TRows[r].Selected)
                x = -1;
            else
                x = y;

            if (pos != x)
            {
                if (pos != -1)
                    ControlPaint.DrawReversibleLine(this.PointToScreen(new Point(0, pos)),
                        this.PointToScreen(new Point(Width, pos)), SystemColors.Window);
                if (x != -1)
                    ControlPaint.DrawReversibleLine(this.PointToScreen(new Point(0, x)),
                        this.PointToScreen(new Point(Width, x)), SystemColors.Window);
                pos = x;
            }
        }
        /// <summary>
        /// Ends a row drag. If no marker is shown (pos is -1), nothing moves.
        /// </summary>
        private void REndMove()
        {
            MovingRow = false;
            if (pos != -1)
            {
                ControlPaint.DrawReversibleLine(this.PointToScreen(new Point(0, pos)),
                    this.PointToScreen(new Point(Width, pos)), SystemColors.Window);
                // pos is the bottom edge of a row, so the pixel just above it lies inside that
                // row. newPos is therefore the row to drop after, or -1 when the marker is at the
                // header's edge.
                var newPos = GetRowAt(pos - 1);
                // row is the dragged row. Dropping it right after its predecessor leaves it where
                // it is, so the call returns without moving anything.
                if (row == (newPos + 1))
                    return;
                if (newPos == -1 && mFile.ProjectHeader.ShowProjectSummaryTask && row == 0)
                    return;



                // Grid rows are turned into indexes in the view's task list. indexAfter of -1
                // means move to the top. A real target row with no index stops the move.
                var index = GetIndex(TRows[row]);
                var indexAfter = newPos >= 0 ? GetIndex(TRows[newPos]) : -1;
                if (indexAfter == -1 && newPos > -1)
                    return;
                MoveTasks(index, indexAfter);
            }
        }


        /// <summary>
        /// moveRow and afterRow index mView.GetVisibleTasks(). In collaborative mode the tasks are
        /// resolved to UniqueIDs, with task 0 as the anchor for a move to the top, and
        /// CollaborationManager carries out the move. Otherwise mView.MoveTask reorders the tasks,
        /// AllItems is reloaded from mView.AllTasks, the screen is refreshed and focus is placed
        /// near the moved position. Any exception is swallowed, which leaves the grid as it was at
        /// that point.
        /// </summary>
        private void MoveTasks(int moveRow, int afterRow)
        {
            try
            {
                if (IsCollaborative)
                {
                    var vTaskList = mView.GetVisibleTasks();
                    var t2Move = vTaskList[moveRow];
                    var movePlace = afterRow >= 0 ? vTaskList[afterRow] : mFile.getTaskByUniqueID(0);


                    int row2 = -1;
                    // The focused row's index is taken before SelectedCells is cleared. Cells[1]
                    // of that row is then reselected.
                    if (FocusedCell != null)
                        row2 = TRows.IndexOf(FocusedCell.PRow);

                    SelectedCells.Clear();
                    if (row2 != -1)
                        SelectCell((TCell)TRows[row2].Cells[1]);

                    CollaborationManager.Instance.MoveTasks(t2Move.UniqueID, movePlace.UniqueID);
                    return;
                }
                TCell cellstart = null;
                var retRow2 = -1;
                mView.MoveTask(moveRow, afterRow);
                AllItems.Clear();
                AllItems.AddRange(mView.AllTasks.GetRange(0, mView.AllTasks.Count));
                Global.app.changesWereMade = true;
                if (FocusedCell != null)
                {
                    // The new focus row is estimated from afterRow. Example: with afterRow = 5, a
                    // focus on row 2 becomes 5 and a focus on row 7 becomes 6.
                    int row2 = TRows.IndexOf(FocusedCell.PRow);
                    if (row2 != -1)
                        row2 = row2 < afterRow ? afterRow : afterRow + 1;
                    retRow2 = row2;
                }
                SelectedCells.Clear();

                // The cell to focus is looked up only after RefreshScreen, from TRows as it stands
                // then. SelectCell receives null when there was no focus.
                ScreenControlParent.RefreshScreen(true);

                if (retRow2 != -1)
                    cellstart = (TCell)TRows[retRow2].Cells[1];
                SelectCell(cellstart);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sums the heights of visible rows only, so collapsed or hidden rows add nothing. An empty
        /// grid gives 0.
        /// </summary>
        public int TotalHeightOfTheRows
        {
            get
            {
                int h = 0;
                foreach (TRow r in TRows)
                    if (r.Visible)
                        h += r.Height;
                return h;
            }
        }

        /// <summary>
        /// Finds the date span covering every visible task and assignment, and can widen it by the
        /// width of the text drawn beside each bar. The range starts inverted (start = project
        /// finish, finish = earliest start), so the first item's dates replace these values.
        /// </summary>
        public void GetStartAndFinishDatesForVisibleItems(out DateTime start, out DateTime finish,
            bool ConsiderBarText, Timescale timescale, Point Zoom, bool IsPrinting)
        {
            start = mFile.ProjectHeader.FinishDate;
            finish = mFile.EarliestStart;

            try
            {
                Bitmap lbmp = new Bitmap(1, 1);
                Graphics lg = Measurement.Graphics;

                ScreenControl sc = ScreenControlParent;
                foreach (TRow t in TRows)
                {
                    if (!t.Visible)
                        continue;
                    // A row's item is its Tag, or Tag2 when Tag is null. Rows with neither are
                    // skipped.
                    object o = null;
                    if (t.Tag != null)
                        o = t.Tag;
                    else
                        o = t.Tag2;
                    if (o == null)
                        continue;
                    if (o is Task)
                    {
                        Task task = (Task)o;
                        if (task.IsNull)
                            continue;
                        if (task.Start < start)
                            start = task.Start;
                        if (task.Finish > finish)
                            finish = task.Finish;
                        // lpixelstep is pixels per day: the pixel size of one bottom-tier unit
                        // divided by that unit's length in days, measured from now. Example: 70 px
                        // per 1-week unit gives 10 px/day. With 100 px of left bar text plus the
                        // 20 px margin, start moves back ceil(120 / 10) = 12 days.
                        if (ConsiderBarText && timescale != null)
                        {
                            float lunitsize = GanttUnit.GetUnitSize(timescale, mFile.DatePattern, Zoom.X);
                            DateTime dt = DateTime.Now;
                            TimeSpan ts = GanttUnit.AddUnit(dt, timescale.BottomTier.Units, timescale.BottomTier.Count) - dt;
                            float lpixelstep = lunitsize / (float)ts.TotalDays;

                            float flstep = GanttUnit.GetStep(timescale, mFile.DatePattern, timescale.BottomTier.Units,
                                    timescale.Size, timescale.BottomTier.Count, timescale.Same, Zoom.X);
                            // Both text lengths are reset to -1 so that ComputeBarTextLength sets
                            // them again for this zoom and bar height. The bar height is at least
                            // 1 before the Y zoom percentage is applied.
                            task.LeftBarTextLength = task.RightBarTextLength = -1;
                            Common.DrawTask.ComputeBarTextLength(task, mFile, lg, new SizeF(flstep,
                            Math.Max(1, sc.View.GLayout.BarHeight) * Zoom.Y / 100), mFile.OptionsViewDate.Default,
                            sc.View.Name, true, mFile.Lang, Zoom);

                            DateTime dts = task.Start.Date.AddDays(-Math.Ceiling((double)(20 + task.LeftBarTextLength) / lpixelstep));
                            if (dts < start) start = dts;
                            // The right side uses a 15 px margin plus the right text length,
                            // converted to days the same way and added to the finish date.
                            dts = task.Finish.Date.AddDays(Math.Ceiling((double)(15 + task.RightBarTextLength) / lpixelstep));
                            if (dts > finish) finish = dts;
                        }
                    }
                    if (o is ResourceAssignment)
                    {
                        var a = (ResourceAssignment)o;
                        if (a.Start < start)
                            start = a.Start;
                        if (a.Finish > finish)
                            finish = a.Finish;
                    }
                }

                lg.Dispose();
                lbmp.Dispose();
            }
            catch
            {
                // After any failure the full project range is used.
                start = mFile.EarliestStart;
                finish = mFile.ProjectHeader.FinishDate;
            }
            // A bound still at its starting value means no item changed it. It is replaced with
            // the normal project bound, so an empty grid yields earliest start to project finish.
            if (start == mFile.ProjectHeader.FinishDate)
                start = mFile.EarliestStart;
            if (finish == mFile.EarliestStart)
                finish = mFile.ProjectHeader.FinishDate;
        }

        /// <summary>
        /// Returns the number of pages this sheet occupies in x and y
        /// </summary>
        /// <param name="PageSize">The size of the page</param>
        /// <returns>Number of page in x and y</returns>
        public Point PrintPagesOccupiedAtZoom(SizeF PageSize, int ZoomX, int ZoomY)
        {
            // Columns are packed onto pages from left to right. A column that would overflow the
            // page starts a new page on its own. Example: a 500 px page with columns scaled to
            // 200, 200 and 200 gives 400 on page 1, and the third column starts page 2, so X = 2.
            Point pt = new Point(0, 0);
            int h = 0;
            pt.X = 1;
            foreach (TColumn c in TColumns)
            {
                // Scaled sizes use integer division, so fractions of a pixel are dropped.
                int w = c.Width * ZoomX / 100;
                if ((h + w) <= PageSize.Width)
                {
                    h += w;
                }
                else
                {
                    ++pt.X;
                    h = w;
                }
            }
            // The header height, taken from the first column, is counted again on every vertical
            // page. Each new page starts with the header plus the row that did not fit. Only
            // visible rows count.
            int p = TColumns[0].Height * ZoomY / 100;
            pt.Y = 1;
            foreach (TRow r in TRows)
            {
                if (!r.Visible)
                    continue;
                int s = r.Height * ZoomY / 100;
                if ((p + s) <= PageSize.Height)
                {
                    p += s;
                }
                else
                {
                    ++pt.Y;
                    p = TColumns[0].Height * ZoomY / 100 + s;
                }
            }
            return pt;
        }

        public void ApplyOptions()
        {
            // A table date format of 255 means the file's default date option is used.
            if (mTable.DateFormat == 255)
                DatePattern = mFile.OptionsViewDate.Default;
            else
                DatePattern = mTable.DateFormat;
            // Every row from TRows.GetList() has its cell texts set to null before the full
            // repaint, so the cells show the new date pattern.
            foreach (TRow r in TRows.GetList())
                foreach (TCell c in r.Cells)
                    c.Text = null;
            Invalidate(true);
        }

        /// <summary>
        /// Makes a single pass: collapsed rows with children above the requested level are
        /// expanded, and expanded rows at that level are collapsed. The selection is saved before
        /// the pass and restored after it.
        /// </summary>
        public void ShowLevel(int level)
        {
            SaveSelection();
            // TRows.Count is read on every iteration, so the loop follows any change in row count
            // caused by the raised expand events.
            for (int i = 0; i < TRows.Count; ++i)
            {
                if (!TRows[i].Expanded && TRows[i].SubRows.Count > 0 && TRows[i].Level < level)
                    RaiseBeforeExpand(i, null);
                if (TRows[i].Expanded && TRows[i].Level == level)
                    RaiseBeforeCollapse(i, null);
            }
            RestoreSelection();
        }

        public void ExpandAll()
        {
            for (int i = 0; i < TRows.Count; ++i)
            {
                // On the project outline screen, a row is expanded whenever it is collapsed or
                // must load its subproject, even if it has no sub-rows yet.
                if (mView != null && mView.ScreenType == ScreenTypes.ProjectOutlineScreen)
                {
                    if (!TRows[i].Expanded || TRows[i].MustLoadSubProject)
                    {
                        RaiseBeforeExpand(i, null);
                        continue;
                    }
                }
                // Elsewhere, a row is expanded only if it has sub-rows or still has to load a
                // subproject.
                if ((!TRows[i].Expanded && TRows[i].SubRows.Count > 0) ||
                     TRows[i].MustLoadSubProject)
                    RaiseBeforeExpand(i, null);
            }
        }

        public void CollapseAll()
        {
            // Rows are walked from last to first. Indexes below i therefore stay valid even if a
            // collapse changes rows further down.
            for (int i = TRows.Count - 1; i >= 0; --i)
                if (TRows[i].Expanded)
                    RaiseBeforeCollapse(i, null);
        }

        public void ExpandSelected()
        {
            // The selection is copied, so expand events that change SelectedRows don't disturb the
            // loop. The row itself is passed only when exactly one row is selected.
            SelectRows(false);
            var r = SelectedRows.Clone();
            bool singleRow = r.Count == 1;
            foreach (TRow t in r)
            {
                if (!t.Expanded || t.MustLoadSubProject)
                    if (TRows.IndexOf(t) >= 0)
                        RaiseBeforeExpand(TRows.IndexOf(t), singleRow ? t : null);
            }
        }

        /// <summary>
        /// Collapsing a leaf does nothing, so the selection is first widened. For each selected
        /// leaf whose parent is not selected, the parent is added. Example: selecting only a child
        /// of summary S collapses S.
        /// </summary>
        public void CollapseSelected()
        {
            SelectRows(false);
            bool a;
            LinkedList<TRow> m = new LinkedList<TRow>();
            // SelectedRows changes inside the loop, so each addition breaks out and the scan
            // restarts. The list m stops a leaf from being handled twice. The loop ends after a
            // full pass adds no parent.
            do
            {
                a = false;
                foreach (TRow r in SelectedRows)
                {
                    if (r.SubRows.Count == 0 && r.Parent != null
                        && !m.Contains(r) && !SelectedRows.Contains(r.Parent))
                    {
                        m.AddLast(r);
                        // KeyControl is set only for the SelectRow call, so the parent is selected
                        // together with the rows already selected.
                        KeyControl = true;
                        SelectRow(r.Parent, false);
                        KeyControl = false;
                        a = true;
                        break;
                    }
                }
            }
            while (a);
            bool singleRow = SelectedRows.Count == 1;
            foreach (TRow t in SelectedRows)
            {
                if (t.Expanded && TRows.IndexOf(t) >= 0)
                    RaiseBeforeCollapse(TRows.IndexOf(t), singleRow ? t : null);
            }
        }

        /// <summary>
        /// The sign gives the direction and the magnitude gives the number of levels. Example: -2
        /// calls OutdentSelected(2), and 0 does nothing.
        /// </summary>
        private void OutlineSelected(int levels)
        {
            if (levels == 0)
                return;
            if (levels > 0)
                IndentSelected(levels);
            else
                OutdentSelected(levels * (-1));
        }

        /// <summary>
        /// Works only in HPPMode. With more than one selected row, the whole set is outdented;
        /// otherwise only the focused row is. m_IsInIndentOutdent marks the operation; it is
        /// cleared when the project summary task refuses it, and left set on the other early
        /// returns below.
        /// </summary>
        public void OutdentSelected(int levels = 1)
        {
            if (!Global.HPPMode)
                return;
            m_IsInIndentOutdent = true;
            SaveSelection();
            // With several rows, only rows whose Tag is a Task are collected. In collaborative
            // mode their UniqueIDs go to CollaborationManager without the summary-task check.
            ArrayList selectedRows = GetSelectedRows();
            if (selectedRows.Count > 1)
            {
                var tasks = new List<Task>();
                foreach (TRow row in selectedRows)
                {
                    if (row.Tag is Task)
                        tasks.Add((Task)row.Tag);
                }
                if (IsCollaborative)
                {
                    CollaborationManager.Instance.Outdent(tasks.Select(t => t.UniqueID).ToList());
                }
                else
                {

                    // When the project summary task is shown, the outdent is refused if that task
                    // is in the set or if ProjectTask is null.
                    if (mFile.ProjectHeader.ShowProjectSummaryTask)
                    {
                        if (tasks.Contains(mFile.ProjectTask) || mFile.ProjectTask == null)
                        {
                            if (ShowMessageBox != null)
                                ShowMessageBox(mFile.Lang.ValueForKeyNewLine("kIndentOutdent_ProjectSummary_Error")
                                    , Global.ProductName);
                            m_IsInIndentOutdent = false;
                            return;
                        }
                    }
                    // OutdentTasks returns true only when it changed something. Only then is the
                    // change flag set and the screen refreshed.
                    if (mView.OutdentTasks(tasks, levels))
                    {
                        Global.app.changesWereMade = true;
                        ScreenControlParent.RefreshScreen(true);
                    }
                }
            }
            else
            {
                if (FocusedCell == null)
                    return;
                // With one row or none, the focused row's Tag is used as the task.
                Task t = (Task)FocusedCell.PRow.Tag;
                if (t == null)
                    return;
                if (mFile.ProjectHeader.ShowProjectSummaryTask)
                {
                    if (t == mFile.ProjectTask || mFile.ProjectTask == null)
                    {
                        if (ShowMessageBox != null)
                            ShowMessageBox(mFile.Lang.ValueForKeyNewLine("kIndentOutdent_ProjectSummary_Error")
                                , Global.ProductName);
                        m_IsInIndentOutdent = false;
                        return;
                    }
                }
                if (IsCollaborative)
                {
                    CollaborationManager.Instance.Outdent(new List<int>() { t.UniqueID });
                }
                else
                {
                    if (mView.OutdentTasks(new List<Task>() { t }, levels))
                    {
                        ScreenControlParent.RefreshScreen(true);
                        Global.app.changesWereMade = true;
                    }
                }
            }
            RestoreSelection();
            m_IsInIndentOutdent = false;
        }

        public void IndentSelected(int levels = 1)
        {
            if (!Global.HPPMode)
                return;
            m_IsInIndentOutdent = true;
            SaveSelection();
            // Follows the same paths as OutdentSelected, calling Indent and IndentTasks instead.
            ArrayList selectedRows = GetSelectedRows();
            if (selectedRows.Count > 1)
            {
                var tasks = new List<Task>();
                foreach (TRow row in selectedRows)
                {
                    if (row.Tag is Task)
                        tasks.Add((Task)row.Tag);
                }
                if (IsCollaborative)
                {
                    CollaborationManager.Instance.Indent(tasks.Select(t => t.UniqueID).ToList());
                }
                else
                {
                    if (mFile.ProjectHeader.ShowProjectSummaryTask)
                    {
                        // The summary-task refusal is the same as for outdent: the summary in the
                        // set, or ProjectTask null, blocks the indent and clears
                        // m_IsInIndentOutdent.
                        if (tasks.Contains(mFile.ProjectTask) || mFile.ProjectTask == null)
                        {
                            if (ShowMessageBox != null)
                                ShowMessageBox(mFile.Lang.ValueForKeyNewLine("kIndentOutdent_ProjectSummary_Error")
                                    , Global.ProductName);
                            m_IsInIndentOutdent = false;
                            return;
                        }
                    }
                    if (mView.IndentTasks(tasks, levels))
                    {
                        Global.app.changesWereMade = true;
                        ScreenControlParent.RefreshScreen(true);
                    }
                }
            }
            else
            {
                if (FocusedCell == null)
                    return;
                Task t = (Task)FocusedCell.PRow.Tag;
                if (t == null)
                    return;
                if (mFile.ProjectHeader.ShowProjectSummaryTask)
                {
                    if (t == mFile.ProjectTask || mFile.ProjectTask == null)
                    {
                        if (ShowMessageBox != null)
                            ShowMessageBox(mFile.Lang.ValueForKeyNewLine("kIndentOutdent_ProjectSummary_Error")
                                , Global.ProductName);
                        m_IsInIndentOutdent = false;
                        return;
                    }
                }
                if (IsCollaborative)
                {
                    CollaborationManager.Instance.Indent(new List<int>() { t.UniqueID });
                }
                else
                {
                    if (mView.IndentTasks(new List<Task>() { t }, levels))
                    {
                        ScreenControlParent.RefreshScreen(true);
                        Global.app.changesWereMade = true;
                    }
                }
            }
            RestoreSelection();
            m_IsInIndentOutdent = false;
        }

        /// <summary>
        /// Applies the same test that blocks indent and outdent. It is true only while the summary
        /// task is shown and the focused row holds it, or ProjectTask is null.
        /// </summary>
        public bool SummaryTaskSelected()
        {
            if (FocusedCell == null)
                return false;
            Task t = (Task)FocusedCell.PRow.Tag;
            if (t == null)
                return false;
            if (mFile.ProjectHeader.ShowProjectSummaryTask)
            {
                if (t == mFile.ProjectTask || mFile.ProjectTask == null)
                {
                    return true;
                }
            }
            return false;
        }

        public bool HideState()
        {
            // True when the focused cell's column is selected and more than two columns exist.
            return FocusedCell != null && (FocusedCell.PColumn.Selected && TColumns.Count > 2);
        }

        public void HideColumn()
        {
            if (AllNonFixedColumnsSelected)
                return;
            // The position comes from the focused cell or, failing that, from the first selected
            // column. Without a focused cell the method still returns further down.
            var pos = -1;
            if (FocusedCell != null)
            {
                pos = TColumns.IndexOf(FocusedCell.PColumn);
            }
            else
            {
                var i = 0;
                foreach (TColumn c in TColumns.GetList())
                {
                    if (c.Selected)
                    {
                        pos = i;
                        break;
                    }
                    i++;
                }
            }
            if (pos < 0 || pos >= TColumns.Count)
                return;
            if (FocusedCell == null)
                return;
            if (Global.app.activeView == Global.app.upperView)
            {
                // In the upper view, with an auto-filter active or the task update configurator
                // open, the column's right button is disposed before the column is removed.
                if (mFile.AutoFilterActive || InTaskUpdateConfigurator)
                {
                    if (TColumns[pos].RightButton != null)
                    {
                        TColumns[pos].RightButton.Dispose();
                    }
                }
            }
            // Nothing is hidden if any selected column is fixed. The undo action is registered
            // only after this check.
            if (SelectedColumns.Any(c => ((TColumn)c).Fixed))
                return;
            mFile.undoManager.RegisterAction(ActionType.HIDE, null, ClassType.UNDEFINED, 65535, null);
            // The selected columns are hidden, or the focused column when none is selected.
            var list = (SelectedColumns.Count > 0) ? SelectedColumns.ToList() : new List<object>() { FocusedCell.PColumn };
            foreach (TColumn c in list)
            {
                // Each column's index is looked up again because earlier removals shift the
                // indexes. Each row's Cells list stays aligned with TColumns by removing the same
                // index from TRows, TRowsEmpty and TRowEmpty. TRowEmpty is skipped when it already
                // belongs to TRowsEmpty, so its cell is not removed twice.
                int pos1 = TColumns.IndexOf(c);
                foreach (TRow r in TRows.GetList())
                    r.Cells.RemoveAt(pos1);
                foreach (TRow r in TRowsEmpty.GetList())
                    r.Cells.RemoveAt(pos1);
                TColumns.RemoveAt(pos1);
                if (!TRowsEmpty.Contains(TRowEmpty))
                    TRowEmpty.Cells.RemoveAt(pos1);
            }
            // The column that moved into pos, which was to the right of the hidden one, is
            // selected. If none is left there, cell (1, 0) is selected when the second column has
            // more than one cell.
            if (pos < TColumns.Count)
            {
                SelectColumn(TColumns[pos]);
            }
            else if (TColumns.Count > 1)
            {
                if (TColumns[1].Cells.Count > 1)
                    SelectCell(GetCellByPosition(new CellPosition(1, 0)));
                Invalidate(true);
            }
            // The scrollbar range shrinks by the number of columns removed, and Value is clamped
            // to Minimum. This happens only when the range stays larger than Minimum.
            if (hScrollBar.Minimum < hScrollBar.Maximum - list.Count)
            {
                hScrollBar.RaiseEvents = true;
                hScrollBar.Value = Math.Max(hScrollBar.Minimum, hScrollBar.Value - list.Count);
                hScrollBar.Maximum -= list.Count;
            }
            Global.app.changesWereMade = true;
            cellstart = FocusedCell;
            Invalidate(true);
            // In a split window the other pane's table is refreshed too.
            if (Global.app.IsWindowSplit)
            {
                if (ScreenControlParent.IsLower)
                    Global.app.upperView.RefreshTable();
                else
                    Global.app.lowerView.RefreshTable();
            }
        }

        public void RefreshColumns()
        {
            var b = false;
            // A different column count, or a different field type at any index, triggers a full
            // Init. Otherwise only the options are reapplied. SetTitle runs for each column
            // checked before the first mismatch.
            if (TColumns.Count != mTable.Columns.Count)
            {
                b = true;
            }
            else
            {
                for (int i = 0; i < TColumns.Count; i++)
                {
                    TColumns[i].SetTitle();
                    if (TColumns[i].FieldType !=
                        ((Column)mTable.Columns[i]).FieldType)
                    {
                        b = true;
                        break;
                    }
                }
            }
            if (b)
                Init(mFile, mView, AllItems);
            else
                ApplyOptions();
        }

        public void RefreshItems(bool newItems)
        {
            // With newItems, the row collection is rebuilt from AllItems between saving and
            // restoring the selection. In collaborative mode the columns' cell lists are cleared
            // and the old TRows is not disposed.
            if (newItems)
            {
                SaveSelection();
                foreach (TColumn c in TColumns)
                {
                    c.Refresh();
                    if (IsCollaborative) c.Cells.Clear();
                }
                SetAllItems();
                if (!IsCollaborative && TRows != null)
                    TRows.Dispose();
                // When there is no file, the summary task is treated as shown.
                TRows = new TRowsCollection(this, AllItems, TColumns, mFile != null ? mFile.ProjectHeader.ShowProjectSummaryTask : true, mView.ScreenType);
                RestoreSelection();
            }
            else
            {
                // Without newItems, only the text of rows that have a Tag is refreshed.
                foreach (TRow r in TRows)
                    if (r.Tag != null)
                        foreach (TCell c in r.Cells)
                            c.RefreshText();
            }
            Invalidate(true);
        }

        public ScreenControl ScreenControlParent { get; set; }

        public void InsertColumn()
        {
            TColumn tc;
            Column fc;
            var pos = -1;
            if (FocusedCell != null)
            {
                pos = TColumns.IndexOf(FocusedCell.PColumn);
            }
            else
            {
                var i = 0;
                foreach (TColumn c in TColumns.GetList())
                {
                    if (c.Selected)
                    {
                        pos = i;
                        break;
                    }
                    i++;
                }
            }
            if (pos < 0 || pos >= TColumns.Count)
                return;
            tc = TColumns[pos];
            fc = (Column)mTable.Columns[pos];
            // ShowColumnDefinition receives the position and true. ret is null when no handler is
            // set, and then nothing more happens.
            bool? ret = ShowColumnDefinition?.Invoke(pos, true);
            // The position and old column are stored whatever ret is. AfterInsertColumnDefition is
            // public and reads these fields. It returns at once when they hold -1 or null.
            indexOldColumn = pos;
            oldColumnGlobal = tc;
            if (ret != null && ((bool)ret))
            {
                AfterInsertColumnDefition();
            }
        }

        /// <summary>
        /// mTable.Columns must already hold the new column at pos, because the new TColumn is built
        /// from mTable.Columns[pos].
        /// </summary>
        public void AfterInsertColumnDefition()
        {
            if (indexOldColumn == -1 || oldColumnGlobal == null)
                return;
            int pos = indexOldColumn;
            TColumn tc = oldColumnGlobal;
            // In the upper view, the auto-filter gets an entry for the new field type if it has
            // none.
            if (Global.app.activeView == Global.app.upperView)
            {
                var obj = mTable.Columns[pos] as Column;
                if (Global.app.upperView.View.AutoFilter.Columns[obj.FieldType] == null)
                {
                    var itemType = Global.app.upperView.View.ItemsType;
                    int ft = obj.FieldType;
                    var caf = new ColumnAutoFilter(mFile, AutoFilterListItemGenericTag.GenericInformationTypes.Generic,
                        ft, itemType, ScreenType);
                    Global.app.upperView.View.AutoFilter.AddColumn(ft, caf);
                }
            }
            TColumn nc = new TColumn(this, (Column)mTable.Columns[pos], false);
            TColumns.Insert(pos, nc);
            // In collaborative mode the task fields are reloaded through CollaborationManager
            // instead of adding cells here.
            if (IsCollaborative)
            {
                CollaborationManager.Instance.UpdateTaskOtherFields(false);
                indexOldColumn = -1;
                oldColumnGlobal = null;
                return;
            }
            else
            {
                // A new cell is inserted at pos in every row. For the first row, copies of the
                // cells the old column holds ahead of that row's cell are added first, so nc.Cells
                // starts in the same order as tc.Cells.
                bool First = true;
                foreach (TRow r in TRows.GetList())
                {
                    TCell c = new TCell(nc, r, r.Tag);
                    r.Cells.Insert(pos, c);
                    if (First)
                    {
                        foreach (TCell vtCell in tc.Cells)
                        {
                            if (vtCell.PRow == c.PRow)
                                break;
                            nc.Cells.Add(new TCell(nc, vtCell.PRow, vtCell.Tag));
                        }
                    }
                    nc.Cells.Add(c);
                    First = false;
                }
                // The same is done for TRowsEmpty. TRowEmpty also gets a cell at pos, but that
                // cell is not added to nc.Cells.
                First = true;
                foreach (TRow r in TRowsEmpty.GetList())
                {
                    TCell c = new TCell(nc, r);
                    r.Cells.Insert(pos, c);
                    if (First)
                    {
                        foreach (TCell vtCell in tc.Cells)
                        {
                            if (vtCell.PRow == c.PRow)
                                break;
                            nc.Cells.Add(new TCell(nc, vtCell.PRow, vtCell.Tag));
                        }
                    }
                    nc.Cells.Add(c);
                    First = false;
                }
                TRowEmpty.Cells.Insert(pos, new TCell(nc, TRowEmpty));
                // One more column can now be scrolled to.
                hScrollBar.Maximum++;
                Invalidate(true);
                if (Global.app.IsWindowSplit)
                {
                    if (ScreenControlParent.IsLower)
                        Global.app.upperView.RefreshTable();
                    else
                        Global.app.lowerView.RefreshTable();
                }
                FocusedCell = FocusedCell;
                Global.app.changesWereMade = true;
            }
            indexOldColumn = -1;
            oldColumnGlobal = null;
        }

        /// <summary>
        /// Returns 1000 when the column counts differ, otherwise the index of the first field-type
        /// mismatch, or 0 when every column matches.
        /// </summary>
        public int CheckColumnsToBeCorrect()
        {
            if (TColumns.Count != mTable.Columns.Count)
                return 1000;
            for (int i = 0; i < TColumns.Count; i++)
            {
                if (TColumns[i].FieldType !=
                    ((Column)mTable.Columns[i]).FieldType)
                    return i;
            }
            return 0;
        }

        /// <summary>
        /// Counts the visible rows at indexes 0 through _index, minus one. Example: rows visible,
        /// hidden, visible with _index 2 give 1. A hidden row gets the position of the nearest
        /// visible row above it, and -1 means no visible row up to there.
        /// </summary>
        public int GetRowVisibleIndex(int _index)
        {
            int visibleIndex = -1;
            for (int i = 0; i <= _index && i < TRows.Count; i++)
            {
                if (TRows[i].Visible)
                {
                    visibleIndex++;
                }
            }
            return visibleIndex;
        }

        /// <summary>
        /// Returns the first row that has exactly vi visible rows before it, and that row may
        /// itself be hidden. Example: rows visible, visible, hidden with vi = 1 give 1. The result
        /// is -1 when no such row exists.
        /// </summary>
        public int GetIndexForVisibleIndex(int vi)
        {
            int index = 0;
            int visibleIndex = 0;
            foreach (TRow t in TRows)
            {
                if (visibleIndex == vi)
                {
                    return index;
                }

                if (t.Visible)
                {
                    visibleIndex++;
                }
                index++;
            }

            return -1;
        }

        /// <summary>
        /// Counts rows that are both visible and not External before index. Example: rows visible,
        /// External, visible with index 2 give 1. An External row, or an index past the end, gives
        /// -1.
        /// </summary>
        public int GetVisibleIndexForIndex(int index)
        {
            int i = 0;
            int vi = 0;
            foreach (TRow t in TRows)
            {
                if (i == index)
                {
                    return t.External ? -1 : vi;
                }

                if (t.Visible && !t.External)
                {
                    vi++;
                }
                i++;
            }

            return -1;
        }
    }
}

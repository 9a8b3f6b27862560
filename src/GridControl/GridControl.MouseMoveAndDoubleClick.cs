using System;

using Velvario.MPPPCL;
using Velvario.MPPPCL.Resources;
using Velvario.MPPPCL.Support.Collections;
using Mpp = Velvario.MPPPCL.Mpp;

using AlveTra;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using AlveTra.Collaborative_Gantt_Chart;
using System.Linq;

namespace AlveTra.GridControl
{
    public partial class GridControl : UserControl, IDisposable
    {
        public void OnMouseMove(MouseEventArgs e)
        {

            //Mouse move happens all throughout the application. IsMouseOver seems to refer
            //to the Window - even if the mouse is not in the window! Focus to ensure you
            //are in the window. Important for Collaborative Gantt chart
            Focus();

            if (!Focused)
            {
                //Important that you check last so no events mess up the status notification
                //as the focus changes.
                return;
            }

            #region if there are no columns
            // The code treats X below TColumns[0].Width as the row-action strip, so with fewer
            // than two columns there is nothing to hit-test.
            if (TColumns.Count < 2)
                return;
            #endregion

            int column = GetColumnAt(e.X);
            int row = GetRowAt(e.Y);

            // OverCell is stored as (row, column), so its X holds the row index and its Y the
            // column index, the reverse of screen order. Both are -1 when the pointer is off the
            // grid.
            OverCell = new Point(row, column);

            // A drag in progress takes every move event and returns before the cursor logic, so
            // the cursor stays fixed while dragging.
            if (Resizing || ResizingRows)
            {
                if (Resizing)
                {
                    CResize(e.X);
                    return;
                }
                else
                {
                    RResize(e.Y);
                    return;
                }
            }
            else if (MovingColumn)
            {
                CMove(e.X, true);
                return;
            }
            else if (MovingRow)
            {
                RMove(e.Y, true);
                return;
            }

            Cursor cursor;

            // Change cursor depending on column or row action
            if (e.Y <= TColumns.Height && SelectedRows.Count == 0)
            {
                switch (GetColumnAction(e.X))
                {
                    case ColumnAction.Cross:
                        cursor = CustomCursors.CursorCross;
                        break;
                    case ColumnAction.Down:
                        if (mView != null && mView.ScreenType == Mpp.ScreenTypes.Resources)
                        {
                            cursor = Cursors.Default;
                        }
                        else
                        {
                            cursor = CustomCursors.CursorDownArrow;
                            if (MouseButtons == MouseButtons.Left)
                            {
                                int columnAt = GetColumnAt(e.X);
                                if (columnAt >= 0 && columnAt < TColumns.Count)
                                {
                                    TColumn column2 = TColumns[columnAt];
                                    if (!column2.Selected)
                                    {
                                        // KeyControl is raised only around the call so
                                        // SelectColumn treats it as a Ctrl selection. The Selected
                                        // check stops a column already picked from being selected
                                        // again on every move.
                                        KeyControl = true;
                                        SelectColumn(column2);
                                        KeyControl = false;
                                    }
                                }
                            }
                        }
                        break;
                    case ColumnAction.Move:
                        cursor = CustomCursors.CursorMove;
                        break;
                    case ColumnAction.Out:
                        cursor = Cursors.Default;
                        break;
                    case ColumnAction.Resize:
                        cursor = CustomCursors.CursorVResize;
                        break;
                    case ColumnAction.Show:
                        cursor = CustomCursors.CursorVResize;
                        break;
                    default:
                        cursor = Cursors.Default;
                        break;
                }
                if (cursor != Cursor)
                {
                    Cursor = cursor;
                }
            }
            else
            {
                // In row area or down arrow area
                if (SelectedFirstRow != null)
                {
                    cursor = CustomCursors.CursorRightArrow;
                    switch (this.GetRowAction(e.Y))
                    {
                        case ColumnAction.Show:
                            {
                                cursor = CustomCursors.CursorRightArrow;
                                if (e.Button == MouseButtons.Left)
                                {
                                    // With auto filter active, a Shift or Ctrl drag over the row
                                    // headers is ignored.
                                    if (mFile != null && mFile.AutoFilterActive)
                                    {
                                        if (KeyShift || KeyControl)
                                        {
                                            return;
                                        }
                                    }
                                    // Each move event clears everything and reselects from the
                                    // anchor SelectedFirstRow, so dragging back shrinks the range
                                    // instead of leaving rows selected.
                                    SelectAll(false);

                                    // Rows live in two lists, data rows in TRows and empty rows
                                    // after them in TRowsEmpty. An index of -1 means the anchor
                                    // row is in TRowsEmpty.
                                    int index1 = TRows.IndexOf(SelectedFirstRow);
                                    if (index1 >= 0)
                                    {

                                        int row1 = GetRowAt(e.Y);
                                        // -1 means the pointer is below the data rows. If it is
                                        // past the empty rows too, the last empty row is used. The
                                        // range then runs from the anchor to the end of TRows and
                                        // continues through TRowsEmpty[0..row1].
                                        if (row1 == -1)
                                        {
                                            row1 = GetEmptyRowAt(e.Y);
                                            if (row1 == -1)
                                                row1 = TRowsEmpty.Count - 1;
                                            KeyControl = true;
                                            for (int I = index1; I < TRows.Count; I++)
                                            {

                                                SelectRow(TRows[I]);
                                            }
                                            for (int I = 0; I <= row1; I++)
                                            {
                                                SelectRow(TRowsEmpty[I]);
                                            }
                                            // Near the header the row above the target is brought
                                            // into view, elsewhere the row below. This keeps the
                                            // drag scrolling. For example, row1 = 3 shows
                                            // TRowsEmpty[2] in the first case and TRowsEmpty[4] in
                                            // the second.
                                            if (row1 >= 0 && e.Y <= TColumns.Height)
                                            {
                                                EnsureVisible(row1 > 0 ? TRowsEmpty[row1 - 1] : TRowsEmpty[row1]);
                                                if (row1 == 0 && TRows.Count > 0) // Scroll to last control/row in TRows if it's empty
                                                    EnsureVisible(TRows[TRows.Count - 1]);
                                            }
                                            else if (row1 >= 0)
                                            {
                                                EnsureVisible(row1 < TRowsEmpty.Count - 1 ? TRowsEmpty[row1 + 1] : TRowsEmpty[row1]);

                                            }
                                            

                                            KeyControl = false;
                                        }
                                        else
                                        {
                                            // Normalises the range whichever way the drag goes and
                                            // clamps it to TRows. For example, anchor 7 and
                                            // pointer 3 select rows 3 to 7.
                                            int beforeRow1 = Math.Max(0, Math.Min(index1, row1));
                                            int afterRow2 = Math.Min(Math.Max(index1, row1), TRows.Count - 1);
                                            KeyControl = true;
                                            for (int I = beforeRow1; I <= afterRow2; I++)
                                            {
                                                SelectRow(TRows[I]);
                                            }
                                            // The upward-scroll zone reaches 50 px below the
                                            // header so the user can scroll up without leaving the
                                            // grid.
                                            if (e.Y <= TColumns.Height + 50)
                                                EnsureVisible(row1 > 0 ? TRows[row1 - 1] : TRows[row1]);
                                            else
                                            {
                                                EnsureVisible(row1 < TRows.Count - 1 ? TRows[row1 + 1] : TRows[row1]);
                                                if (row1 == TRows.Count - 1 && TRowsEmpty.Count > 0) // Scroll to first control/row in TRowsEmpty
                                                    EnsureVisible(TRowsEmpty[0]);
                                            }
                                            KeyControl = false;
                                        }
                                    }
                                    else
                                    {
                                        index1 = TRowsEmpty.IndexOf(SelectedFirstRow);

                                        int row1 = GetRowAt(e.Y);
                                        if (row1 == -1)
                                        {
                                            row1 = GetEmptyRowAt(e.Y);
                                            if (row1 == -1)
                                                row1 = TRowsEmpty.Count - 1;
                                            int beforeRow1 = Math.Max(0, Math.Min(index1, row1));
                                            int afterRow2 = Math.Min(Math.Max(index1, row1), TRowsEmpty.Count - 1);
                                            KeyControl = true;
                                            for (int I = beforeRow1; I <= afterRow2; I++)
                                            {
                                                SelectRow(TRowsEmpty[I]);
                                            }
                                            bool toTopOfTRows = false;
                                            // These are the neighbours just outside the selected
                                            // range, clamped at both ends of TRowsEmpty, and they
                                            // are used to scroll the drag onward.
                                            int sourceRow1 = beforeRow1 > 0 ? beforeRow1 - 1 : beforeRow1;
                                            int sourceRow2 = afterRow2 < TRowsEmpty.Count - 1 ? afterRow2 + 1 : afterRow2;

                                            // The drag scrolls upward when the pointer is in the
                                            // header or above the anchor.
                                            if (e.Y <= TColumns.Height || row1 < index1)
                                            {
                                                toTopOfTRows = true;
                                            }
                                            EnsureVisible(toTopOfTRows ? TRowsEmpty[sourceRow1] : TRowsEmpty[sourceRow2]);

                                            if (beforeRow1 == 0 && toTopOfTRows && TRows.Count > 0) // Scroll to last control/row in TRows if it's empty
                                                EnsureVisible(TRows[TRows.Count - 1]);
                                            KeyControl = false;
                                        }
                                        else
                                        {

                                            KeyControl = true;
                                            // The anchor is an empty row and the pointer is over
                                            // data rows. The selection covers empty rows 0 to the
                                            // anchor plus data rows from the pointer to the end of
                                            // TRows.
                                            for (int I = 0; I <= index1; I++)
                                            {
                                                SelectRow(TRowsEmpty[I]);
                                            }
                                            for (int I = row1; I < TRows.Count; I++)
                                                SelectRow(TRows[I]);
                                            if (e.Y > TColumns.Height + 50)
                                            {
                                                EnsureVisible(row1 < TRows.Count - 1 ? TRows[row1 + 1] : TRows[row1]);
                                                if (row1 == TRows.Count - 1)
                                                    EnsureVisible(TRowsEmpty[0]);
                                            }
                                            else
                                                EnsureVisible(row1 > 0 ? TRows[row1 - 1] : TRows[row1]);

                                            KeyControl = false;
                                        }
                                    }

                                    // Invalidate(true) also repaints child controls.
                                    Invalidate(true);
                                }
                                break;
                            }
                        case ColumnAction.Resize:
                            {
                                cursor = Cursors.SizeNS;
                                break;
                            }
                        case ColumnAction.Move:
                            {
                                cursor = CustomCursors.CursorMove;
                                break;
                            }
                    }
                }
                else if (OutliningCell)
                {
                    // While outlining, only the outline drag runs and the cursor is left as it is.
                    CellOutline(e.Location);
                    return;
                }
                else
                {
                    // in cell area
                    ColumnAction action = GetColumnAction(e.X);
                    if (action == ColumnAction.Out)
                    {
                        cursor = Cursors.Default;
                    }
                    else
                    {
                        cursor = CustomCursors.CursorCross;
                        if (e.X < this.TColumns[0].Width)
                        {
                            switch (this.GetRowAction(e.Y))
                            {
                                case ColumnAction.Show:
                                    {
                                        cursor = CustomCursors.CursorRightArrow;
                                        break;
                                    }
                                case ColumnAction.Resize:
                                    {
                                        cursor = Cursors.SizeNS;
                                        break;
                                    }
                                case ColumnAction.Move:
                                    {
                                        cursor = CustomCursors.CursorMove;
                                        break;
                                    }
                            }
                        }
                        int columnAt = this.GetColumnAt(e.X);
                        int rowAt = this.GetRowAt(e.Y);
                        // This is a drag-select of cells. firstCellRow is -1 when the anchor cell
                        // is in TRowsEmpty, and that case is handled in the else branch.
                        if (((this.MouseButtons == AlveTra.PseudoInteractions.MouseButtons.Left) && (this.SelectedCells.Count > 0)) && (this.SelectedFirstCell != null))
                        {
                            int firstCellRow = this.TRows.IndexOf(this.SelectedFirstCell.PRow);
                            if ((rowAt >= 0) && (rowAt < this.TRows.Count))
                            {
                                if ((firstCellRow >= 0) && (firstCellRow < this.TRows.Count))
                                {
                                    if (((columnAt >= 0) && (columnAt < this.TColumns.Count)) && (this.SelectedFirstCell != null))
                                    {
                                        if (this.KeyControl || this.KeyShift)
                                        {
                                            if (this.KeyShift && (this.SelectedCells.Count > 0))
                                            {
                                                // With Shift, the anchor moves to the first cell
                                                // already selected, so the area grows from the
                                                // original selection.
                                                this.SelectedFirstCell = this.SelectedCells[0] as TCell;
                                                this.SelectAreaOfCells(firstCellRow, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), rowAt, columnAt, true, true);
                                            }
                                            else
                                            {
                                                this.SelectAreaOfCells(firstCellRow, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), rowAt, columnAt, true, false);
                                            }
                                        }
                                        else
                                        {
                                            this.SelectAreaOfCells(firstCellRow, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), rowAt, columnAt, true, true);
                                        }
                                    }
                                }
                                else
                                {
                                    firstCellRow = this.TRowsEmpty.IndexOf(this.SelectedFirstCell.PRow);
                                    if (((firstCellRow >= 0) && (firstCellRow < this.TRowsEmpty.Count)) && (((columnAt >= 0) && (columnAt < this.TColumns.Count)) && (this.SelectedFirstCell != null)))
                                    {
                                        if (this.KeyControl || this.KeyShift)
                                        {
                                            if (this.KeyShift && (this.SelectedCells.Count > 0))
                                            {
                                                this.SelectedFirstCell = this.SelectedCells[0] as TCell;
                                                // The area spans both lists: data rows from the last
                                                // TRows row to the pointer, and empty rows from 0 to
                                                // the anchor.
                                                this.SelectAreaOfCells(this.TRows.Count - 1, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), rowAt, columnAt, true, true);
                                                this.SelectAreaOfEmptyCells(0, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), firstCellRow, columnAt, true, true);
                                            }
                                            else
                                            {
                                                this.SelectAreaOfCells(this.TRows.Count - 1, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), rowAt, columnAt, true, false);
                                                this.SelectAreaOfEmptyCells(0, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), firstCellRow, columnAt, true, true);
                                            }
                                        }
                                        else
                                        {
                                            this.SelectAreaOfCells(this.TRows.Count - 1, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), rowAt, columnAt, true, true);
                                            this.SelectAreaOfEmptyCells(0, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), firstCellRow, columnAt, true, false);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The pointer is below the data rows, so rowAt is re-read as an
                                // index into TRowsEmpty.
                                rowAt = this.GetEmptyRowAt(e.Y);
                                if ((rowAt >= 0) && (rowAt < this.TRowsEmpty.Count))
                                {
                                    if (((firstCellRow >= 0) && (firstCellRow < this.TRows.Count)) && (((columnAt >= 0) && (columnAt < this.TColumns.Count)) && (this.SelectedFirstCell != null)))
                                    {
                                        if (this.KeyControl || this.KeyShift)
                                        {
                                            if (this.KeyShift && (this.SelectedCells.Count > 0))
                                            {
                                                this.SelectedFirstCell = this.SelectedCells[0] as TCell;
                                                this.SelectAreaOfCells(firstCellRow, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), this.TRows.Count - 1, columnAt, true, true);
                                                this.SelectAreaOfEmptyCells(0, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), rowAt, columnAt, true, true);
                                            }
                                            else
                                            {
                                                this.SelectAreaOfCells(firstCellRow, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), this.TRows.Count - 1, columnAt, true, false);
                                                this.SelectAreaOfEmptyCells(0, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), rowAt, columnAt, true, false);
                                            }
                                        }
                                        else
                                        {
                                            this.SelectAreaOfCells(firstCellRow, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), this.TRows.Count - 1, columnAt, true, true);
                                            this.SelectAreaOfEmptyCells(0, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), rowAt, columnAt, true, false);
                                        }
                                    }
                                }
                                else
                                {
                                    firstCellRow = this.TRowsEmpty.IndexOf(this.SelectedFirstCell.PRow);
                                    if (((firstCellRow >= 0) && (firstCellRow < this.TRowsEmpty.Count)) && (((columnAt >= 0) && (columnAt < this.TColumns.Count)) && (this.SelectedFirstCell != null)))
                                    {
                                        if (this.KeyControl || this.KeyShift)
                                        {
                                            if (this.KeyShift && (this.SelectedCells.Count > 0))
                                            {
                                                this.SelectedFirstCell = this.SelectedCells[0] as TCell;
                                                this.SelectAreaOfEmptyCells(rowAt, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), firstCellRow, columnAt, true, true);
                                            }
                                            else
                                            {
                                                this.SelectAreaOfEmptyCells(rowAt, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), firstCellRow, columnAt, true, true);
                                            }
                                        }
                                        else
                                        {
                                            this.SelectAreaOfEmptyCells(rowAt, this.TColumns.IndexOf(this.SelectedFirstCell.PColumn), firstCellRow, columnAt, true, true);
                                        }
                                    }
                                }
                            }
                        }
                        else
                        {
                            TRow rowOver = null;
                            if (rowAt != -1)
                                rowOver = this.TRows[rowAt];
                            if ((rowOver != null) && (columnAt != -1))
                            {
                                if (rowOver.HasPlusMinus && ((TCell)rowOver.Cells[columnAt]).ShowPlusMinus)
                                {
                                    int indent = rowOver.Indent;
                                    Point cellStart = this.GetCellStart(e.X, e.Y);
                                    // The plus/minus box is the 14 px to the left of the indent,
                                    // from 2 to 14 px below the cell top. For example, with
                                    // cellStart.X = 100 and indent = 30, X from 116 to 130 hits
                                    // it.
                                    if (((e.X >= ((cellStart.X + indent) - 14)) && (e.X <= (cellStart.X + indent))) && ((e.Y >= (cellStart.Y + 2)) && (e.Y <= (cellStart.Y + 14))))
                                    {
                                        cursor = Cursors.Default;
                                    }
                                }
                                if (((TCell)rowOver.Cells[columnAt]).HasHyperlink || ((TCell)rowOver.Cells[columnAt]).isHyperlink)
                                {
                                    Point point2 = this.GetCellStart(e.X, e.Y);
                                    // OverHyperlink expects coordinates relative to the cell. For
                                    // example, a pointer at (250, 90) over a cell starting at
                                    // (200, 80) passes (50, 10).
                                    point2.X = e.X - point2.X;
                                    point2.Y = e.Y - point2.Y;
                                    if (((TCell)rowOver.Cells[columnAt]).OverHyperlink(point2))
                                    {
                                        cursor = Cursors.Hand;
                                    }
                                }
                            }
                            // The event is raised only when the pointer leaves the highlighted
                            // row, not on every move.
                            if (this.Highlight != rowAt)
                                ScreenControlParent.RaiseHighlightMousePositionChanged(this, e.Y);
                        }
                    }
                }
                if (this.IsEditable())
                {
                    int columnAt = this.GetColumnAt(e.X);
                    int rowAt = this.GetRowAt(e.Y);
                    // In the Name column, the 40 px after the indent is a grab zone for outlining.
                    // This check comes after the hover checks, so it overrides the cursor they
                    // picked.
                    if (((columnAt >= 0) && (rowAt >= 0)) && (this.TColumns[columnAt].FieldType == (int)Mpp.MppTask.FieldType.Name))
                    {
                        TCell tcell = (TCell)this.TRows[rowAt].Cells[columnAt];
                        if (!tcell.DisableOutline)
                        {
                            Point cellLocation = this.GetCellLocation(tcell);
                            cellLocation.X += tcell.Indent;
                            if ((e.X > cellLocation.X) && (e.X < (cellLocation.X + 40)))
                            {
                                cursor = Cursors.SizeWE;
                            }
                        }
                    }
                }

                // Change the cursor
                if (Cursor != cursor)
                    Cursor = cursor;

                // This is set after the comparison above so the wait cursor wins over every other
                // choice while an edit response is pending.
                if (IsCollaborative && CollaborationManager.Instance.WaitEditResponse)
                {
                    Cursor = Cursors.WaitCursor;
                }
            }
        }

        /// <summary>
        /// This override is empty and does not call the base, so the wheel does nothing here.
        /// </summary>
        protected override void OnMouseWheel(MouseEventArgs e) {
        }

        // User actions when double clicking a cell
        public void OnDoubleClick(EventArgs e) {
            // A double click ends any drag state, so the next move event does not continue a
            // resize or move.
            MovingColumn = false;
            MovingRow = false;
            OutliningCell = false;
            Resizing = false;
            ResizingRows = false;

            // EventArgs carries no position, so the pointer is read from MousePosition.
            Point pt = PointToClient(MousePosition);
            // Double click inside a column title formats the column
            if(pt.Y < TColumns.Height) {
                if(TRows.Count > 0 || Global.HPPMode) {
                    int columnStart = GetColumnStartAt(pt.X);
                    int columnAt = GetColumnAt(pt.X);
                    if(columnAt != -1) {
                        int columnWidth = TColumns[columnAt].Width;
                        // The 2 px margin keeps border hits out, leaving them to the fit-to-text
                        // branch below.
                        if(pt.X > columnStart + 2 && pt.X < columnStart + columnWidth - 2)
                            FormatColumn();
                    }
                }
            }
            // 0 covers a button that was already released by the time this runs.
            if(AlveTra.PseudoInteractions.MouseButtons.Left == MouseButtons || AlveTra.PseudoInteractions.MouseButtons.Middle == MouseButtons || 0 == MouseButtons) {
                // Double click on a column border fits the column to its text
                Point point = PointToClient(MousePosition);
                if(point.Y < TColumns.Height) {
                    if(TRows.Count > 0 || Global.HPPMode) {
                        if(GetColumnAction(point.X) == ColumnAction.Resize) {
                            int columnAt = GetColumnAt(point.X);
                            TColumn column = TColumns[columnAt];
                            // When the next column is narrower than one WidthMultiplier step, the
                            // border being clicked belongs to that column, so it is the one
                            // fitted.
                            if(columnAt + 1 < TColumns.Count && TColumns[columnAt + 1].Width < TColumn.WidthMultiplier) {
                                columnAt++;
                                column = TColumns[columnAt];
                            } else {
                                // This finds the left edge of columnAt. It starts with column 0's
                                // width and adds the columns scrolled into view from
                                // hScrollBar.Value + 1. A pointer within 6 px to the right of that
                                // edge is on the left border, so the column before it is the one
                                // fitted.
                                int columnsWidth = TColumns[0].Width;
                                for(int i = hScrollBar.Value + 1; i < columnAt; i++) {
                                    columnsWidth += TColumns[i].Width;
                                }
                                if(((point.X - columnsWidth) >= 0) && ((point.X - columnsWidth) <= 6)) {
                                    columnAt--;
                                    column = TColumns[columnAt];
                                }
                            }
                            int textWidth = Math.Max(10, column.TextWidth);
                            if((textWidth % TColumn.WidthMultiplier) != 0) {
                                // Rounds up to the next multiple of WidthMultiplier. For example,
                                // with a multiplier of 8, a text width of 45 becomes 48, while 48
                                // stays 48. Math.Max keeps the result at least 10.
                                textWidth = (int)((((int)(textWidth / TColumn.WidthMultiplier)) + 1) * TColumn.WidthMultiplier);
                            }
                            // Columns with FieldType 0xffff keep their width.
                            if(column.FieldType != 0xffff)
                                column.Width = textWidth;
                            Invalidate(true);
                        }
                    }
                }
            }
            int indexRow = GetRowAt(pt.Y);
            int indexColumn = GetColumnAt(pt.X);
            // In panelGridUnassigned, a double click on column 1 does nothing.
            if(Parent != null && Parent.Name == "panelGridUnassigned" && indexColumn == 1) {
                return;
            }
            // On the resources screen, column 2 is hit-tested against each assignment's drawn bar.
            // Only an unscheduled assignment opens task info, and the method returns whether or
            // not one is hit.
            if(mView != null && mView.ScreenType == Mpp.ScreenTypes.Resources && indexColumn == 2) {
                foreach(Mpp.ResourceAssignment assignment in Global.app.activeView.View.mFile.AllResourceAssignments) {
                    if(pt.X >= assignment.DrawStart + assignment.DrawOffset.X &&
                        pt.X <= assignment.DrawFinish + assignment.DrawOffset.X &&
                        pt.Y >= assignment.DrawOffset.Y &&
                        pt.Y <= assignment.DrawHeight + assignment.DrawOffset.Y &&
                        assignment.IsUnscheduled) {
                        if(ShowTaskInfo != null)
                            ShowTaskInfo(assignment.Task, null);
                        break;
                    }
                }
                return;
            }
            if(indexRow >= 0 && indexRow < TRows.Count && indexColumn >= 0 && indexColumn < TColumns.Count) {
                // The selection is saved before the info dialogs and restored after them.
                SaveSelection();
                TRow row1 = TRows[indexRow];
                // A null Tag2 marks a plain task row rather than an assignment row.
                if(null != row1.Tag && row1.Tag is Mpp.Task && null == row1.Tag2) {
                    Mpp.Task task1 = (Mpp.Task)row1.Tag;
                    // && binds before ||, so this is entered when the task is not a null task, or
                    // when it has no RecurringTask at all.
                    if(task1 != null && !task1.IsNull || task1.RecurringTask == null) {
                        // A recurring task with a RecurringTask opens the recurring dialog instead
                        // of task info.
                        if(task1.Recurring != null && (bool)task1.Recurring && task1.RecurringTask != null) {
                            if(ShowReccuringTaskInfo != null)
                                ShowReccuringTaskInfo(task1);
                        } else if(!task1.IsNull && !task1.IsGroup && null != ShowTaskInfo)
                            ShowTaskInfo(task1, TColumns[indexColumn].FieldType);
                    }
                }
                if(indexRow < TRows.Count && null != TRows[indexRow].Tag && TRows[indexRow].Tag is Mpp.Resource && null == TRows[indexRow].Tag2) {
                    Mpp.Resource resource = (Mpp.Resource)TRows[indexRow].Tag;
                    if(resource != null && !resource.IsNull && !resource.IsGroup && null != ShowResourceInfo)
                        ShowResourceInfo(resource);
                }
                // Tag2 is cast directly to ResourceAssignment, so any row with Tag2 set must hold
                // one.
                if(indexRow < TRows.Count && null != TRows[indexRow].Tag && null != TRows[indexRow].Tag2) {
                    Mpp.ResourceAssignment ra = (Mpp.ResourceAssignment)TRows[indexRow].Tag2;
                    if(null != ra && null != ShowAssignmentInfo)
                        ShowAssignmentInfo(ra);
                }
                RestoreSelection();
            }
        }

        // Auto adjust column size
        public void ExpandColumns() {
            // This only widens columns whose text overflows and never shrinks them. It uses the
            // same rounding as the double-click fit, but without the minimum of 10.
            foreach(TColumn column in TColumns) {
                if(column.TextWidth > column.Width) {
                    int textWidth = column.TextWidth;
                    if((textWidth % TColumn.WidthMultiplier) != 0) {
                        textWidth = (int)((((int)(textWidth / TColumn.WidthMultiplier)) + 1) * TColumn.WidthMultiplier);
                    }
                    if(column.FieldType != 0xffff)
                        column.Width = textWidth;
                }
            }
        }
    }
}

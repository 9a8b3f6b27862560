/*
 * Provides navigation, scrolling and housekeeping for the grid. Cell and row stepping skip
 * zero-width columns and hidden rows, and they run on from the data rows in TRows into the blank
 * rows in TRowsEmpty. The EnsureVisible methods move the horizontal bar or the internal
 * vScrollBar_Value, then turn that row position into a count of visible rows for the parent
 * screen's ScrollVTo. Selection changes become a typed list of tasks or resources, chosen by the
 * view's screen type, before the parent is notified. Disposal clears the selection collections
 * first, then disposes the rows, TRowEmpty and every column's cells.
 */
using System;
using System.Collections.Generic;
using System.Text;

using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;

namespace AlveTra.GridControl
{
	public partial class GridControl : AlveTra.Screens.UserControl, IDisposable
	{
        /// <summary>
        /// Header cells are joined by the current culture's list separator and the header line ends
        /// with a newline. Each row's own text is then appended with no separator, so any line
        /// breaks between rows come from TRow.ToString. With no columns, the header line is left
        /// out.
        /// </summary>
        public override String ToString()
		{
			StringBuilder txt = new StringBuilder();
			if (TColumns.Count > 0)
			{
				txt.Append(TColumns[0].ToString());
				for (int iCol = 1; iCol < TColumns.Count; iCol++)
				{
					txt.Append(System.Globalization.CultureInfo.CurrentCulture.TextInfo.ListSeparator);
					txt.Append(TColumns[iCol].ToString());
				}
				txt.Append(Environment.NewLine);
			}
			for (int iRow = 0; iRow < TRows.Count; iRow++)
			{
				txt.Append(TRows[iRow].ToString());
			}
			return txt.ToString();
		}
        /// <summary>
        /// Returns the position of the first column holding the Name field for the view's item
        /// type, task or resource. It returns -1 when there is no view or no such column, and each
        /// result is also stored in IndexOfNameColumnValue. For example, a task view whose second
        /// column is the Name field gives 1.
        /// </summary>
        public int IndexOfNameColumn
        {
            get
            {
                if (mView == null)
                {
                    return -1;
                }
                int index = -1;
                foreach (TColumn column in TColumns)
                {
                    index++;
                    // && binds tighter than ||, so each line pairs an item type with its own Name
                    // field.
                    if (mView.ItemsType == ClassType.Task && column.FieldType == (int)MppTask.FieldType.Name
                        ||
                        mView.ItemsType == ClassType.Resource && column.FieldType == (int)MppResource.FieldType.Name
                        )
                    {
                        return IndexOfNameColumnValue = index;
                    }
                }
                return IndexOfNameColumnValue = -1;
            }
        }

        public event ChangedEventHandler EditControlChanged;

        /// <summary>
        /// If the OnFollowLink handler throws, the exception is caught and a warning box is shown,
        /// so the handler's failure does not reach the caller.
        /// </summary>
        void FollowLink(String mLink)
        {
            try
            {
                OnFollowLink?.Invoke(mLink);
            }
            catch
            {
                ShowMessageBox?.Invoke(msgOpenLinkWarning, Global.ProductName);
            }
        }

        /// <summary>
        /// Moves right past zero-width columns, which count as hidden. Without ChangeRow it returns
        /// null at the end of the row. With ChangeRow it wraps through NextRow and searches from
        /// column 1, so a wrap never lands on column 0.
        /// </summary>
        TCell NextCell(
            TCell mCell
            , bool ChangeRow
            )
        {
            TCell nCell = null;
            // A cell's position in its row's Cells is used as its index into TColumns, so Cells
            // and TColumns must stay aligned.
            int index = mCell.PRow.Cells.IndexOf(mCell);
            int i = index + 1;
            if (!ChangeRow)
            {
                index = mCell.PRow.Cells.IndexOf(mCell);
                for (; i < TColumns.Count; i++)
                {
                    if (TColumns[i].Width != 0) break;
                }
                // Example: with 5 columns, from cell 2 where columns 3 and 4 have width 0, i ends
                // at 5 and null is returned.
                if (i < TColumns.Count && i != index)
                {
                    nCell = (TCell)mCell.PRow.Cells[i];
                }
            }
            else
            {
                index = mCell.PRow.Cells.IndexOf(mCell);
                for (; i < TColumns.Count; i++)
                {
                    if (TColumns[i].Width != 0) break;
                }
                if (i < TColumns.Count && i != index)
                {
                    nCell = (TCell)mCell.PRow.Cells[i];
                }
                else
                {
                    // Here the row has no visible column to the right, so the search moves to the
                    // same column of the next row and then restarts from the left.
                    mCell = NextRow(mCell);
                    if (mCell != null)
                    {
                        i = 1;
                        for (; i < TColumns.Count; i++)
                        {
                            if (TColumns[i].Width != 0) break;
                        }
                        if (i < TColumns.Count)
                        {
                            nCell = (TCell)mCell.PRow.Cells[i];
                        }
                    }
                }
            }
            return nCell;
        }

        /// <summary>
        /// Moves left past zero-width columns. Because the loop requires i &gt; 0, column 0 is
        /// never returned. When ChangeRow is true, no step is tried and null is returned.
        /// </summary>
        TCell PreviousCell(
            TCell mCell
            , bool ChangeRow
            )
        {
            TCell nCell = null;
            if (mCell == null)
            {
                return nCell;
            }
            int index = mCell.PRow.Cells.IndexOf(mCell);
            int i = index - 1;
            if (!ChangeRow)
            {
                index = mCell.PRow.Cells.IndexOf(mCell);
                for (; i > 0; i--)
                {
                    if (TColumns[i].Width != 0) break;
                }
                if (i > 0 && i != index)
                {
                    nCell = (TCell)mCell.PRow.Cells[i];
                }
            }
            return nCell;
        }

        /// <summary>
        /// Returns the cell in the same column on the next visible row. After the last visible data
        /// row it moves to the first empty row, steps from one empty row to the next, and returns
        /// null past the last empty row.
        /// </summary>
        TCell NextRow(TCell mCell)
        {
            TCell nCell = null;
            if (mCell == null)
            {
                return nCell;
            }
            int iRow = TRows.IndexOf(mCell.PRow) + 1;
            int index = mCell.PRow.Cells.IndexOf(mCell);
            if (iRow > 0 && iRow < TRows.Count)
            {
                for (; iRow < TRows.Count; iRow++)
                {
                    if (TRows[iRow].Visible) break;
                }
                if (iRow < TRows.Count)
                {
                    // Using the same cell index in another row relies on every row having one cell
                    // per column.
                    nCell = (TCell)TRows[iRow].Cells[index];
                }
                else if (TRowsEmpty.Count > 0)
                {
                    nCell = (TCell)TRowsEmpty[0].Cells[index];
                }
            }
            else
            {
                // Two cases reach this branch. If the cell is on the last data row, iRow equals
                // Count and the step goes to empty row 0. If the cell is not in TRows, IndexOf
                // gave -1, so the cell's position in TRowsEmpty decides. Example: from empty row 1
                // of 3 the result is empty row 2; from empty row 2 the bound check leaves null.
                if (iRow == TRows.Count && TRows.Count > 0) iRow = 0;
                else iRow = TRowsEmpty.IndexOf(mCell.PRow) + 1;
                if (iRow < TRowsEmpty.Count && iRow >= 0)
                {
                    nCell = (TCell)TRowsEmpty[iRow].Cells[index];
                }
            }
            return nCell;
        }

        /// <summary>
        /// Returns the cell in the same column on the previous visible row. When there is none, it
        /// returns the given cell itself, so at the top the cursor stays in place instead of
        /// becoming null.
        /// </summary>
        TCell PreviousRow(TCell mCell)
        {
            TCell nCell = null;
            if (mCell == null)
            {
                return nCell;
            }
            int iRow = TRows.IndexOf(mCell.PRow) - 1;
            int index = mCell.PRow.Cells.IndexOf(mCell);
            if (TRows.IndexOf(mCell.PRow) == 0)
            {
                nCell = mCell;
            }
            else if (iRow >= 0)
            {
                for (; iRow >= 0; iRow--)
                {
                    if (TRows[iRow].Visible) break;
                }
                if (iRow >= 0)
                {
                    nCell = (TCell)TRows[iRow].Cells[index];
                }
                else
                {
                    nCell = mCell;
                }
            }
            else
            {
                // The cell is in TRowsEmpty. It steps to the previous empty row, or from empty row
                // 0 back to the last visible data row.
                iRow = TRowsEmpty.IndexOf(mCell.PRow) - 1;
                if (iRow < 0)
                {
                    iRow = TRows.Count - 1;
                    for (; iRow >= 0; iRow--)
                    {
                        if (TRows[iRow].Visible) break;
                    }
                    if (iRow >= 0)
                    {
                        nCell = (TCell)TRows[iRow].Cells[index];
                    }
                    else
                    {
                        nCell = mCell;
                    }
                }
                else
                {
                    nCell = (TCell)TRowsEmpty[iRow].Cells[index];
                }
            }
            return nCell;
        }

        public void EnsureVisible(TCell mCell)
        {
            // The column is scrolled into view before the row.
            EnsureVisible(mCell.PColumn);
            EnsureVisible(mCell.PRow);
        }

        void EnsureVisible(TColumn mColumn)
        {
            // The comparisons use the column's index minus one. Example: a column at index 4 with
            // the bar at 5 sets the bar to 3.
            int index = TColumns.IndexOf(mColumn) - 1;
            if (index < hScrollBar.Value)
            {
                hScrollBar.Value = index;
            }
            else if (index > hScrollBar.Value)
            {
                // The bar advances one step at a time until the column's right edge fits within
                // Width. The check against index ends the loop at the column itself, so it stops
                // even when the column cannot fit.
                int x = GetColumnStart(index + 1) + mColumn.Width;
                while (x > Width)
                {
                    if (hScrollBar.Value >= index) break;
                    hScrollBar.Value++;
                    x = GetColumnStart(index + 1) + mColumn.Width;
                }
            }
        }

        /// <summary>
        /// Uses one combined row index in which empty row k is numbered TRows.Count + k. It first
        /// moves vScrollBar_Value so the row is in view, then turns that value into the parent's
        /// scroll units, which count only visible data rows plus any empty rows.
        /// </summary>
        void EnsureVisible(TRow mRow)
        {
            int _vScrollBar_Value = vScrollBar_Value;
            int index = TRows.IndexOf(mRow);
            if (index < 0)
            {
                index = TRowsEmpty.IndexOf(mRow);
                if (index >= 0) index += TRows.Count;
            }
            // A row in neither list is matched by an equal Tag among the data rows. If nothing
            // matches, index ends at TRows.Count.
            if (index == -1) // it can be a repeat of the current task.
            {
                index = 0;
                foreach (TRow row in TRows)
                {
                    if (row.Tag.Equals(mRow.Tag))
                    {
                        break;
                    }
                    index++;
                }
            }
            if (index < _vScrollBar_Value)
            {
                vScrollBar_Value = index;
                // scroll_value counts the visible data rows up to and including the target, minus
                // one, which gives a zero-based position. Example: with rows 0 to 4, row 2 hidden
                // and target 4, the result is 3. An empty-row target adds its offset beyond
                // TRows.Count.
                int scroll_value = -1;
                if (index < TRows.Count)
                {
                    for (int Row = 0; Row <= index; Row++)
                    {
                        if (TRows[Row].Visible) scroll_value++;
                    }
                }
                else
                {
                    for (int Row = 0; Row < TRows.Count; Row++)
                    {
                        if (TRows[Row].Visible) scroll_value++;
                    }
                    scroll_value += (index - TRows.Count);
                }
                ScreenControlParent.ScrollVTo(scroll_value);
            }
            else if (index > _vScrollBar_Value)
            {
                int y = GetRowStart(index) + mRow.Height;
                // The row's bottom edge must end at least 16 above Height. The loop also stops
                // once the bar reaches the row.
                while (y > Height - 16)
                {
                    if (vScrollBar_Value >= index) break;
                    vScrollBar_Value++;
                    y = GetRowStart(index) + mRow.Height;
                }
                // The parent is scrolled only when the position actually changed, and it uses the
                // same visible-row conversion as above.
                if (_vScrollBar_Value != vScrollBar_Value)
                {
                    int scroll_value = -1;
                    if (vScrollBar_Value < TRows.Count)
                    {
                        for (int Row = 0; Row <= vScrollBar_Value; Row++)
                        {
                            if (TRows[Row].Visible) scroll_value++;
                        }
                    }
                    else
                    {
                        for (int Row = 0; Row < TRows.Count; Row++)
                        {
                            if (TRows[Row].Visible) scroll_value++;
                        }
                        scroll_value += (vScrollBar_Value - TRows.Count);
                    }
                    ScreenControlParent.ScrollVTo(scroll_value);
                }
            }
        }

        /// <summary>
        /// Works like EnsureVisible(TRow) but handles only data rows and reaches the parent through
        /// Parent.Parent cast to ScreenControl. Its forward loop advances while the row's bottom
        /// edge y is still positive, and stops at the row index at the latest.
        /// </summary>
        void EnsureVisibleForPage(TRow mRow)
        {
            int _vScrollBar_Value = vScrollBar_Value;
            int index = TRows.IndexOf(mRow);
            if (index < _vScrollBar_Value)
            {
                vScrollBar_Value = index;
                int scroll_value = -1;
                for (int Row = 0; Row <= index; Row++)
                {
                    if (TRows[Row].Visible) scroll_value++;
                }
                ((AlveTra.Screens.ScreenControl)(Parent.Parent)).ScrollVTo(scroll_value);
            }
            else if (index > _vScrollBar_Value)
            {
                int y = GetRowStart(index) + mRow.Height;
                while (y > 0)
                {
                    if (vScrollBar_Value >= index) break;
                    vScrollBar_Value++;
                    y = GetRowStart(index) + mRow.Height;
                }
                if (_vScrollBar_Value != vScrollBar_Value)
                {
                    int scroll_value = -1;
                    for (int Row = 0; Row <= vScrollBar_Value; Row++)
                    {
                        if (TRows[Row].Visible) scroll_value++;
                    }
                    ((AlveTra.Screens.ScreenControl)(Parent.Parent)).ScrollVTo(scroll_value);
                }
            }
        }

        void menuColumnHide_Click(object sender, EventArgs e)
        {
            HideColumn();
        }

        /// <summary>
        /// Nothing happens when the grid has no parent screen.
        /// </summary>
        void SetHighlight(int newHighlight)
        {
            if (ScreenControlParent != null)
            {
                ScreenControlParent.HightlightRow = newHighlight;
            }
        }
        /// <summary>
        /// The screen's highlighted row is mapped through GetRowAt and stored only when it differs,
        /// while Update runs every time.
        /// </summary>
        public void HighlightEventHandler(object sender, AlveTra.Screens.HighlightEventArgs e) 
        {
            int newHighlight = GetRowAt(e.HighlightedRow);
            if (newHighlight != Highlight)
            {
                Highlight = newHighlight;
            }
            Update();
        }

		/// <summary>
		/// Takes the target column from the focused cell, or else from the first selected column,
		/// and opens the definition dialog through ShowColumnDefinition. On confirmation it
		/// registers a new auto-filter entry for the column's field and resets the title. If the
		/// field type changed, it rebuilds every cell in that column.
		/// </summary>
		void FormatColumn()
		{
            int index = -1;
            if (FocusedCell != null) 
                index = TColumns.IndexOf(FocusedCell.PColumn);
            else
            {
                int _column = 0;
                foreach (dynamic item in TColumns.GetList())
                {
                    if (item.Selected)
                    {
                        index = _column;
                        break;
                    }
                    _column++;
                }
            }
			if (index < 0 || index >= TColumns.Count) return;
			Column column = (Column)mTable.Columns[index];
			// This is read before the dialog so that a change made to the same Column can be found
			// by comparing it afterwards.
			int fieldType = column.FieldType;
            // A null result, meaning no handler is attached, is treated like a cancel.
            bool? OK = ShowColumnDefinition?.Invoke(index, false);
            if (OK.HasValue && OK.Value)
			{
				TColumn _column = TColumns[index];
                if (Global.app.mFile.AutoFilterActive)
                {
                    _column.RightButton.FieldType = _column.FieldType;
                    _column.RightButton.Dispose();
                }
                AutoFilter autoFilter = Global.app.upperView.View.AutoFilter;
				ColumnAutoFilter columnAutoFilter = new ColumnAutoFilter(
					mFile
					, AutoFilterListItemGenericTag.GenericInformationTypes.AllChanged
					, _column.FieldType
					, mView.ItemsType
					, mView.ScreenType
					);
				autoFilter.AddColumn(_column.FieldType, columnAutoFilter);
				_column.SetTitle();
				if (fieldType != column.FieldType)
				{
					foreach (TRow row in TRows.GetList())
					{
						// New cells replace the old ones in each row, so that their content
						// follows the column's new field.
						row.Cells[index] = new TCell(_column, row, row.Tag);
					}
				}
				Invalidate(true);
				FocusedCell = FocusedCell;
				Global.app.changesWereMade = true;
			}
		}

        void menuColumnInsert_Click(object sender, EventArgs e)
        {
            InsertColumn();
        }

        void menuColumnSort_Click(object sender, EventArgs e)
        {
            ((AlveTra.Screens.ScreenControl)(Parent.Parent)).Sort();
        }

        void menuMoreTables_Click(object sender, EventArgs e)
        {
        }

        void menuTablesTable_Click(object sender, EventArgs e)
        {
        }

		/// <summary>
		/// Repaints only the bands of the old and new highlighted rows, each across the full client
		/// width and as tall as its row. Indices outside TRows, such as -1, are skipped.
		/// </summary>
		protected void Invalidate(int OldHighlightedRow, int NewHighlightedRow)
		{
			int x;
			int y;
			int width;
			int height;
            if (OldHighlightedRow >= 0 && OldHighlightedRow < TRows.Count)
            {
                x = 0;
                y = GetRowStart(OldHighlightedRow);
                width = this.ClientRectangle.Width;
                height = TRows[OldHighlightedRow].Height;
                this.Invalidate(new Rectangle(x, y, width, height));
            }
            if (NewHighlightedRow >= 0 && NewHighlightedRow < TRows.Count)
            {
                x = 0;
                y = GetRowStart(NewHighlightedRow);
                width = this.ClientRectangle.Width;
                height = TRows[NewHighlightedRow].Height;
                this.Invalidate(new Rectangle(x, y, width, height));
            }
		}

        void contextMenuTables_Popup(object sender, EventArgs e)
        {
        }

        void SetLanguage(bool ByPass)
        {
        }

		#region IDisposable Members

		/// <summary>
		/// Selections are cleared before the rows and columns they refer to are disposed. Cells are
		/// disposed through each column's Cells list before TColumns itself.
		/// </summary>
		void IDisposable.Dispose()
		{
			if (SelectedCells != null)
			{
				SelectedCells.Clear();
			}
			if (SelectedColumns != null)
			{
				SelectedColumns.Clear();
			}
            if (SelectedItems != null)
            {
                SelectedItems.Clear();
            }
			if (SelectedRows != null)
			{
				SelectedRows.Clear();
			}
			if (TRows != null)
			{
				TRows.Dispose();
			}
			if (TRowEmpty != null)
			{
				TRowEmpty.Dispose();
			}
			if (TColumns != null)
			{
				foreach (TColumn column in TColumns)
				{
					foreach (TCell cell in column.Cells)
					{
						cell.Dispose();
					}
				}
				TColumns.Dispose();
			}
		}

		#endregion
		
        /// <summary>
        /// Holds an immutable pair of column and row indices.
        /// </summary>
        public class CellPosition
        {
            public readonly int Column;
            public readonly int Row;
            public CellPosition(int column, int row)
            {
                Column = column;
                Row = row;
            }
        }

        /// <summary>
        /// Only data rows that are visible and not External are counted. Rows in TRowsEmpty are not
        /// included.
        /// </summary>
        internal int GetVisibleRowsCount()
        {
            int count=0;
            foreach (TRow row in TRows)
            {
                if (row.Visible && !row.External) count++;
            }
            return count;
        }

        void GridControl_Load(object sender, EventArgs e)
        {
            this.Focus();
            this.Invalidate(true);
        }

        /// <summary>
        /// Compares boxed ints by subtraction, so a positive result means x is larger. Arguments
        /// that are not ints throw when unboxed.
        /// </summary>
        public class IntegerComparer : IComparer<Object>
        {
            public int Compare(object x, object y)
            {
                return ((int)x - (int)y);
            }
        }

		/// <summary>
		/// Runs only when the parent screen allows row resizing. Every cell of every visible row
		/// may grow its row, and the parent is repainted once at the end.
		/// </summary>
		public void EnlargeTheRowsToFitLargeFonts()
		{
			if (this.ScreenControlParent.CanResizeRowsInGrid)
			{
				foreach (TRow row in TRows)
				{
					if (row.Visible)
					{
						foreach (TCell cell in row.Cells)
						{
							cell.EnlargeTheRowToFitLargeFonts(false);
						}
					}
				}
				this.ScreenControlParent.Invalidate(true);
			}
		}

		/// <summary>
		/// Records the focused row's task on the file first. Then, for any view except the lower
		/// one, it rebuilds the typed selection for sheet views and notifies the parent with
		/// SelectedItems. Rows created by a group style are skipped, and Contains checks keep out
		/// duplicates.
		/// </summary>
		void RaiseSelectionChanged()
		{
			if (FocusedCell == null) return;
            if (FocusedCell.PRow.Tag is Task)
            {
                mFile.FocusedTask = (Task)FocusedCell.PRow.Tag;
            }
            // The lower view only updates the focused task and raises no selection event.
            if (this.ScreenControlParent == Global.app.lowerView) return;
            if (this.ScreenControlParent.View != null)
            {
                switch (this.ScreenControlParent.View.ScreenType)
                {
                    case ScreenTypes.ResourceSheet:
                        SelectedResources.Clear();
                        foreach (TCell cell in SelectedCells)
                        {
                            if (cell.PRow.Tag is Resource
                                && !((Resource)cell.PRow.Tag).IsCreatedByAGroupStyle
                                && !SelectedResources.Contains(cell.Tag)
                                )
                            {
                                this.SelectedResources.Add(cell.Tag);
                            }
                            if (cell.PRow.Tag is Task
                                && !((Task)cell.PRow.Tag).IsCreatedByAGroupStyle
                                )
                            {
                                // On a resource sheet, task rows carry their ResourceAssignment in
                                // Tag2. A missing resource falls back to the global unassigned
                                // resource.
                                Resource resource = ((ResourceAssignment)cell.PRow.Tag2).Resource;
                                if (resource == null)
                                {
                                    resource = Global.app.UnassignedRes;
                                }
                                if (!this.SelectedResources.Contains(resource))
                                {
                                    this.SelectedResources.Add(resource);
                                }
                            }
                        }
                        this.ScreenControlParent.RaiseSelectionChanged(this.ScreenControlParent, this.SelectedItems);
                        break;
                    case ScreenTypes.TaskSheet:
                        SelectedTasks.Clear();
                        foreach (TCell cell in SelectedCells)
                        {
                            if (cell.PRow.Tag is Task
                                && !((Task)cell.PRow.Tag).IsCreatedByAGroupStyle
                                && !this.SelectedTasks.Contains(cell.Tag)
                                )
                            {
                                this.SelectedTasks.Add(cell.Tag);
                            }
                            // On a task sheet, a resource row adds its parent row's task.
                            if (cell.PRow.Tag is Resource && !this.SelectedTasks.Contains(cell.PRow.Parent.Tag))
                            {
                                this.SelectedTasks.Add(cell.PRow.Parent.Tag);
                            }
                        }
                        this.ScreenControlParent.RaiseSelectionChanged(this.ScreenControlParent, this.SelectedItems);
                        break;
                    default:
                        this.ScreenControlParent.RaiseSelectionChanged(this.ScreenControlParent, this.SelectedItems);
                        break;
                }
            }
		}

        public enum ColumnAction
        {
            Down,
            Cross,
            Resize,
            Move,
            Show,
            Out
        }

        /// <summary>
        /// The header height follows the timescale height, then the whole parent screen is
        /// repainted.
        /// </summary>
        internal void RedrawWindowToAccommodateTimescaleChanges()
		{
			TColumns.Height = mView.Timescale.Height;
			this.ScreenControlParent.Invalidate(true);
		}

		public delegate void RowAfterCollapseDelegate(int Index, int Count);

		public delegate void RowBeforeCollapseDelegate(int Index);

		public delegate void RowAfterExpandDelegate(int Index, int Count);

		public delegate void RowBeforeExpandDelegate(int Index);


    }

    /// <summary>
    /// Creates an SGanttChart and gives both it and its ganttControl the same size.
    /// </summary>
    public class GridWrapper
    {
        public AlveTra.Screens.SGanttChart s;
        public GridWrapper(AlveTra.PseudoDrawing.Size size)
        {
            this.s = new AlveTra.Screens.SGanttChart();
            this.s.Size = size;
            this.s.ganttControl.Size = size;
        }
    }
}

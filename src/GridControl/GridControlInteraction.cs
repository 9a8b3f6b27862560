/*
 * Handles selection and in-place editing for the grid. Clicks on cells, rows and column headers
 * set the Selected and Focused flags on TCell, TRow and TColumn objects and mirror them in
 * SelectedCells, SelectedRows, SelectedColumns and SelectedItems; KeyControl and KeyShift switch
 * between replace, toggle and range modes. SelectAll(false) is the reset the replace-mode paths
 * call first, and SelectedItems holds row Tags rather than rows, which is what
 * RaiseSelectionChanged reports to listeners. Editing attaches a control to EditedCell in
 * ShowEditControl and commits it in HideEditControl through TCell.UpdateField, either at once or
 * in a completion callback. EditControl_KeyDown commits on Return and the arrow keys, then moves
 * focus to cells found by index in TRows or, for the blank rows below the data, in TRowsEmpty.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;

using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;

using Microsoft.AspNet.SignalR.Client;

using AlveTra.Screens;

namespace AlveTra.GridControl
{
	public partial class GridControl : UserControl, IDisposable
    {


		/// <summary>
		/// Cell click. With no modifier key the selection is replaced by this cell, Control toggles
		/// it, and Shift or ExtendSelection selects a rectangle from the anchor cell cellstart.
		/// Afterwards the clicked row's Tag is synced into SelectedItems and listeners are
		/// notified.
		/// </summary>
		public void SelectCell(TCell mCell)
		{
			// In the timeline screen, cells of the column whose FieldType is 144 are ignored. The
			// method returns before touching any state, so no selection event is raised either.
			if( mView != null && mView.ScreenType == ScreenTypes.TimelineScreen && mCell.PColumn.FieldType == 144 )
				return;
			// Focus moves only to a different cell. The old focused cell is cleared first, so at
			// most one cell carries Focused = true.
			if( FocusedCell != mCell )
			{
				if( FocusedCell != null )
				{
					FocusedCell.Focused = false;
				}

				FocusedCell = mCell;
				FocusedCell.Focused = true;

				
			}
			// Plain click. The selection is reset to this cell alone, and the cell becomes the
			// anchor for later Shift ranges. SelectAll(false) clears Focused on every previously
			// selected cell, including possibly the focused one, so focus is set again afterwards.
			if( !KeyControl && !KeyShift && !ExtendSelection )
			{
				SelectAll( false );
				SelectedCells.Add( mCell );
				cellstart = mCell;
				mCell.Selected = true;
				if( FocusedCell != null )
				{
					FocusedCell.Focused = true;
				}
				
				Invalidate( true );
			}
			// Control click toggles the cell. A selected cell is unselected and removed from
			// SelectedCells; an unselected one is added.
			if( KeyControl )
			{
				if( mCell.Selected ) //remove
				{
					mCell.Selected = false;
					if( SelectedCells.Contains( mCell ) )
						SelectedCells.Remove( mCell );
				}
				else //add
				{
					mCell.Selected = true;
					SelectedCells.Add( mCell );
				}
				Invalidate( true );
			}
			// The range is built only when something is already selected and Control is not held.
			// It therefore depends on cellstart having been set by an earlier plain click.
			if( KeyShift || ExtendSelection )
			{
				if( !KeyControl && SelectedCells.Count > 0 )
				{
					// The anchor's row and column flags are read before SelectAreaOfCells clears
					// the whole selection. If the anchor came from a whole-row or whole-column
					// pick, SelectRows or SelectColumns then rebuilds those selections from the
					// new cell set.
					bool rowStartSelected = cellstart.PRow.Selected;
					bool colStartSelected = cellstart.PColumn.Selected;

					// The rectangle is selected only when the clicked cell has a Tag.
					// SelectAreaOfCells clears the selection, then re-adds this cell as part of
					// the rectangle.
					if (mCell.Tag != null)
					{
						SelectedCells.Add(mCell);
						mCell.Selected = true;

						SelectAreaOfCells(cellstart, mCell, false);
						// The clear inside SelectAreaOfCells resets Focused on selected cells, so
						// focus is reapplied.
						FocusedCell.Focused = true;
					}
					if (colStartSelected)
						SelectColumns(false);
					if (rowStartSelected)
						SelectRows(false);

					Invalidate( true );
				}
			}
            // Remove Cell linked to Deleted Task
            SelectedCells.RemoveAll(
                    (object c)=>
                    {
                        // A cell whose row or column reference has become null is dropped, so
                        // later lookups through PRow and PColumn do not reach it.
                        TCell cell = c as TCell;
                        return (cell.PRow == null || cell.PColumn == null);
                    }
                );

			// The item under the row is recorded once so selection listeners see it, and dropped
			// when Control takes the row's last selected cell out.
			if( KeyControl && !mCell.Selected && !SelectedCells.Exists( c => ((TCell)c).PRow == mCell.PRow ) )
			{
				SelectedItems.Remove( mCell.PRow.Tag );
			}
			else if( !SelectedItems.Contains( mCell.PRow.Tag ) )
			{
				SelectedItems.Add( mCell.PRow.Tag );
			}
			// This is raised on every path past the early return, even when clicking the cell that
			// is already focused and selected.
			RaiseSelectionChanged();
		}

		/// <summary>
		/// Resolves both cells to row and column indexes and delegates with clearSelection true, so
		/// the previous selection is replaced. An index not found in TRows or TColumns (IndexOf
		/// gives -1) is clamped to 0. For example, an anchor at row 5 and a second cell outside
		/// TRows selects rows 0 to 5.
		/// </summary>
		public void SelectAreaOfCells( TCell cell1, TCell cell2, bool DoInvalidate )
		{
			int RowIndex1 = TRows.IndexOf( cell1.PRow );
			int ColumnIndex1 = TColumns.IndexOf( cell1.PColumn );

			int RowIndex2 = TRows.IndexOf( cell2.PRow );
			int ColumnIndex2 = TColumns.IndexOf( cell2.PColumn );
			if( RowIndex1 < 0 )
				RowIndex1 = 0;
			if( ColumnIndex1 < 0 )
				ColumnIndex1 = 0;
			if( RowIndex2 < 0 )
				RowIndex2 = 0;
			if( ColumnIndex2 < 0 )
				ColumnIndex2 = 0;

			SelectAreaOfCells( RowIndex1, ColumnIndex1, RowIndex2, ColumnIndex2, DoInvalidate, true );
		}

		/// <summary>
		/// Selects every cell in the inclusive rectangle between the two corners, given in any
		/// order. Hidden rows are skipped entirely. Each visible row's Tag is added to
		/// SelectedItems, the change event fires only if at least one Tag was new, and repainting
		/// is left to the caller when DoInvalidate is false.
		/// </summary>
		public void SelectAreaOfCells( int RowIndex1, int ColumnIndex1, int RowIndex2, int ColumnIndex2, bool DoInvalidate, bool clearSelection)
		{
			bool isItemSelecChange = false;

			if (clearSelection)
				SelectAll(false);

			// Sorting
			if (RowIndex1 > RowIndex2)
			{
				// Swaps the indexes without a temporary. With RowIndex1 7 and RowIndex2 2:
				// RowIndex1 becomes 9, RowIndex2 becomes 9 - 2 = 7, and RowIndex1 becomes 9 - 7 =
				// 2.
				RowIndex1 = RowIndex1 + RowIndex2;
				RowIndex2 = RowIndex1 - RowIndex2;
				RowIndex1 = RowIndex1 - RowIndex2;
			}
			if (ColumnIndex1 > ColumnIndex2)
			{
				ColumnIndex1 = ColumnIndex1 + ColumnIndex2;
				ColumnIndex2 = ColumnIndex1 - ColumnIndex2;
				ColumnIndex1 = ColumnIndex1 - ColumnIndex2;
			}
			
			// Range on specified cells
			if (RowIndex1 < 0)
				RowIndex1 = 0;
			// Only the row range is clamped; with an empty TRows, RowIndex2 becomes -1 and the
			// loop does not run. Column indexes are used as given, so callers must pass columns
			// that exist in each row's Cells.
			if (RowIndex2 >= TRows.Count)
				RowIndex2 = TRows.Count - 1;
			for (int i = RowIndex1; i <= RowIndex2; i++)
			{
				TRow row = TRows[i];

                //Do not select hidden tasks
                if( row.Visible)
                {
                    for (int j = ColumnIndex1; j <= ColumnIndex2; j++)
                    {
                        TCell mCell = (TCell)row.Cells[j];

                        mCell.Selected = true;

                        if (!SelectedCells.Contains(mCell))
                        {
                            SelectedCells.Add(mCell);
                        }
                    }

                    if (!SelectedItems.Contains(row.Tag))
                    {
                        SelectedItems.Add(row.Tag);
                        isItemSelecChange = true;
                    }
                }
			}
			if (isItemSelecChange)
				RaiseSelectionChanged();

			if (DoInvalidate)
			{
				Invalidate(true);
			}
		}

        /// <summary>
        /// Rectangle selection as in SelectAreaOfCells, but over TRowsEmpty, the blank rows shown
        /// below the data rows. Negative column indexes are skipped cell by cell instead of being
        /// clamped. Visible rows still add their Tag to SelectedItems, and the event fires only
        /// when a Tag was new.
        /// </summary>
        private void SelectAreaOfEmptyCells(	int RowIndex1, int ColumnIndex1, int RowIndex2, int ColumnIndex2,
												bool DoInvalidate, bool clearSelection)
		{
            bool isItemSelecChange = false;

			if (clearSelection)
				SelectAll(false);

			// Sorting
			if (RowIndex1 > RowIndex2) 
			{
				RowIndex1 = RowIndex1 + RowIndex2;
				RowIndex2 = RowIndex1 - RowIndex2;
				RowIndex1 = RowIndex1 - RowIndex2;
			}
			if (ColumnIndex1 > ColumnIndex2) 
			{
				ColumnIndex1 = ColumnIndex1 + ColumnIndex2;
				ColumnIndex2 = ColumnIndex1 - ColumnIndex2;
				ColumnIndex1 = ColumnIndex1 - ColumnIndex2;
			}

			// Range on specified cells
			if (RowIndex1 < 0)
				RowIndex1 = 0;
			// With an empty TRowsEmpty, RowIndex2 becomes -1 and no row is visited.
			if (RowIndex2 >= TRowsEmpty.Count)
				RowIndex2 = TRowsEmpty.Count - 1;

			for (int i = RowIndex1; i <= RowIndex2; i++) 
			{
				TRow row = TRowsEmpty[i];
                //Do not select hidden tasks
                if (row.Visible )
                {
                    for (int j = ColumnIndex1; j <= ColumnIndex2; j++) 
				{
					if( j >= 0 )
					{
						TCell mCell = (TCell)row.Cells[j];

						mCell.Selected = true;

						if( !SelectedCells.Contains( mCell ) )
						{
							SelectedCells.Add( mCell );
						}
					}
				}

                if (!SelectedItems.Contains(row.Tag))
                {
                    SelectedItems.Add(row.Tag);
                    isItemSelecChange = true;
                }
            }
			}
			if( isItemSelecChange )
				RaiseSelectionChanged();

			if (DoInvalidate)
			{
				Invalidate(true);
			}
		}

		/// <summary>
		/// Returns the column after the given one, or null when the column is last or not in
		/// TColumns. A null argument throws.
		/// </summary>
		private TColumn NextColumn(TColumn column)
		{
			if (column == null)
				throw new ArgumentNullException();
			int index = TColumns.IndexOf(column);
			if (index == -1)
				return null;
			if (index + 1 >= TColumns.Count)
				return null;
			else 
			{
				return TColumns[index + 1];
			}
		}

		/// <summary>
		/// Returns the column before the given one, or null when the column is first, not in
		/// TColumns, or when the preceding column is Fixed. Stepping left therefore never lands on
		/// a fixed column.
		/// </summary>
		private TColumn PreviousColumn(TColumn column)
		{
			if (column == null)
				throw new ArgumentNullException();
			int index = TColumns.IndexOf(column);
			if (index == -1)
				return null;
			if (index - 1 < 0)
				return null;
			else 
			{
				TColumn previous = TColumns[index - 1];
				if (previous.Fixed)
					return null;
				return previous;
			}
		}

		/// <summary>
		/// Column header click. With no modifier the column replaces the selection and becomes the
		/// Shift anchor columnStart; Control adds it; Shift selects a range of columns. A column
		/// spans all rows, so every visible row's Tag then becomes a selected item. Listeners and
		/// AfterSelectColumn are notified, and lastSelectedColumn is recorded.
		/// </summary>
		public void SelectColumn(TColumn mColumn)
		{
			// not select in timeline view
			if( mView != null && mView.ScreenType == ScreenTypes.TimelineScreen )
				return;
			
			bool focusChanged = false;
			TCell mCell = null;

			// Focus targets this column's cell in the first data row, or in the first blank row
			// when there are no data rows. The column's position in TColumns serves as the index
			// into Cells.
			if (TRows.Count > 0)
				mCell = (TCell)TRows[0].Cells[TColumns.IndexOf(mColumn)];
			else
				mCell = (TCell)TRowsEmpty[0].Cells[TColumns.IndexOf(mColumn)];

            // While Shift is held focus stays put, so the focused cell's column can serve as the
            // range start below.
            if (!KeyShift && FocusedCell != null && mCell != null
                  && FocusedCell != mCell)
            {
                FocusedCell.Focused = false;
                FocusedCell = mCell;
                FocusedCell.Focused = true;
                focusChanged = true;
            }
            // A Control click on an already selected column only moves focus. It returns before
            // SelectedItems is rebuilt and before any event.
            if ( KeyControl && mColumn.Selected)
			{
				if (focusChanged)
					Invalidate(true);
				return;
			}
			
			// Clear selection if no extended selection
			if (!KeyControl && !KeyShift)
			{
				columnStart = mColumn;
				SelectAll(false);
				SelectedColumns.Add(mColumn);
				mColumn.Selected = true;
				Invalidate(true);
			}
			
			// Add column to selection
			if (KeyControl)
			{
				mColumn.Selected = true;
				SelectedColumns.Add(mColumn);
				Invalidate(true);
			}

			// Select range
			if (KeyShift && !KeyControl)
			{
				// With columns already selected, the range runs from columnStart.
				// SelectRangeOfColumns clears the selection first, so the list ends up holding
				// exactly the range; an anchor at index 2 and a click at index 5 gives columns 2
				// to 5.
				if (SelectedColumns.Count > 0)
				{
					SelectedColumns.Add(mColumn);
					mColumn.Selected = true;
					SelectRangeOfColumns(columnStart, mColumn, false);
				}
				else if (FocusedCell != null)
				{
					// With no column selected, the range runs between the clicked column and the
					// focused cell's column, and its lower end becomes the new anchor. Columns
					// already selected are not added twice.
					int index1 = TColumns.IndexOf(mColumn);
					int index2 = TColumns.IndexOf(FocusedCell.PColumn);
					int startIndex = Math.Min(index1, index2);
					int endIndex = Math.Max(index1, index2);
					columnStart = TColumns[startIndex];
					for (int i = startIndex; i <= endIndex; i++)
					{
						TColumn column = TColumns[i];
						if (!column.Selected)
						{		
							column.Selected = true;
							SelectedColumns.Add(column);
						}
					}
					Invalidate(true);
				}
			}



            // SelectedItems is rebuilt from scratch, so it holds the Tags of all visible rows
            // whatever happened above.
            SelectedItems.Clear();
			foreach (TRow row in TRows.GetList())
			{
                //Do not select hidden tasks
                if( row.Visible )
                    SelectedItems.Add(row.Tag);
			}

			RaiseSelectionChanged();

            AfterSelectColumn?.Invoke( mColumn );

            lastSelectedColumn = mColumn;
		}

		/// <summary>
		/// Selects every column between the two in TColumns order, inclusive, in either order. A
		/// column not in TColumns counts as index 0. This method does not touch SelectedItems or
		/// raise the change event; callers do that.
		/// </summary>
		public void SelectRangeOfColumns(TColumn column1, TColumn column2, bool invalidate, bool clearSelection = true)
		{
            // Sorting
			if (column1 == null)
				throw new ArgumentNullException("column1 can't be null");
			if (column2 == null)
				throw new ArgumentNullException("column2 can't be null");
			
			int index1 = TColumns.IndexOf(column1);
			int index2 = TColumns.IndexOf(column2);

			if (index1 < 0)
				index1 = 0;
			if (index2 < 0)
				index2 = 0;
			if(clearSelection)
				SelectAll(false);

			if (index1 > index2)
			{
				int temp = index1;
				index1 = index2;
				index2 = temp;
			}

			// The Count bound keeps the loop inside TColumns.
			for (int i = index1; i <= index2 && i < TColumns.Count; i++)
			{
				TColumn column = TColumns[i];
				column.Selected = true;
				
				if (!SelectedColumns.Contains(column))
				{
					SelectedColumns.Add(column);
				}
			}
			
			if (invalidate)
				Invalidate(true);
		}

		/// <summary>
		/// Selects a row and repaints.
		/// </summary>
		public void SelectRow(TRow mRow)
		{
			SelectRow(mRow , true);
		}

		/// <summary>
		/// Row header click. Hidden rows and rows that IsRowSelectable rejects are ignored. With no
		/// modifier the row replaces the selection, Control toggles it, and Shift extends from the
		/// last row in SelectedRows. Finally the row's Tag in SelectedItems is made to match its
		/// Selected flag.
		/// </summary>
		public void SelectRow(TRow mRow, bool DoInvalidate)
        {
            if( mRow == null || !mRow.Visible )
                return;

			if (!IsRowSelectable(mRow))
				return;

			bool focusChanged = false;
			TCell mCell = null;

			// Focus goes to the row's cell at index 1, so at least two columns are needed;
			// otherwise focus is left unchanged.
			if (TColumns.Count > 1)
				mCell = (TCell)mRow.Cells[1];

			if (mCell != null && FocusedCell != mCell)
			{
				if( FocusedCell != null)
					FocusedCell.Focused = false;
				FocusedCell = mCell;
				FocusedCell.Focused = true;
				focusChanged = true;
			}

			// A Control click on an already selected row repaints here for the focus move; the
			// toggle below then deselects the row.
			if (KeyControl && mRow.Selected && focusChanged & DoInvalidate)
				Invalidate(true);
			
			// Clear selection if no extended selection
			if (!KeyControl && !KeyShift)
			{
				SelectAll(false);
				SelectedRows.Add(mRow);
				mRow.Selected = true;

				if (FocusedCell != null)
					FocusedCell.Focused = true;
                if (DoInvalidate)
				{
					Invalidate(true);
				}
			}

			// Add row to selection
			if (KeyControl && !KeyShift)
			{
				if (!mRow.Selected)
				{		
					mRow.Selected = true;
					SelectedRows.Add(mRow);
				}
				else
				{
					mRow.Selected = false;
					SelectedRows.Remove(mRow);
				}
				if( DoInvalidate)
				{
					Invalidate(true);
				}
			}

			// Select range
			if (KeyShift)
			{
				// Shift with nothing selected behaves like a plain click.
				if (SelectedRows.Count == 0)
				{
					SelectAll(false);
					SelectedRows.Add(mRow);
					mRow.Selected = true;

					if (DoInvalidate)
					{
						Invalidate(true);
					}
				}
				else
				{
					// The anchor is the most recently added selected row. Both rows are looked up
					// in TRows; an index of -1 means the row is one of the blank rows in
					// TRowsEmpty. Four cases follow, depending on which list each row belongs to.
					TRow row = (TRow)SelectedRows[SelectedRows.Count - 1];
					int selIndex1 = TRows.IndexOf(row);
					int selIndex2 = TRows.IndexOf(mRow);
					if (selIndex1 < 0)
					{
						selIndex1 = TRowsEmpty.IndexOf(row);
						// Both rows are blank rows: the blank rows between them are selected.
						if (selIndex2 < 0)
						{
							selIndex2 = TRowsEmpty.IndexOf(mRow);
							int startIndex = Math.Min(selIndex1, selIndex2);
							int endIndex = Math.Max(selIndex1, selIndex2);
							for (int i = startIndex; i <= endIndex; i++)
							{
								if (i >= 0)
								{
									TRow tr = TRowsEmpty[i];
									tr.Selected = true;
									if (!SelectedRows.Contains(tr))
									{
										SelectedRows.Add(tr);
									}
								}
							}
						}
						else
						{
							// The anchor is blank and the clicked row holds data. This selects
							// from the clicked row to the end of TRows, then the blank rows before
							// the anchor, which is itself already selected.
							for (int i = selIndex2; i < TRows.Count; i++)
							{
								TRow tr = TRows[i];
								tr.Selected = true;
								if (!SelectedRows.Contains(tr))
								{
									SelectedRows.Add(tr);
								}
							}
							for (int i = 0; i < selIndex1; i++)
							{
								TRow tr = TRowsEmpty[i];
								tr.Selected = true;
								if (!SelectedRows.Contains(tr))
								{
									SelectedRows.Add(tr);
								}
							}
						}
					}
					else if (selIndex2 < 0)
					{
						// The anchor holds data and the clicked row is blank. This selects from
						// the anchor to the end of TRows, then blank rows 0 through the clicked
						// one. An anchor at data row 8 of 10 and a click on blank row 1 selects
						// data rows 8 and 9 and blank rows 0 and 1.
						selIndex2 = TRowsEmpty.IndexOf(mRow);
						for (int i = selIndex1; i < TRows.Count; i++)
						{
							TRow tr = TRows[i];
							tr.Selected = true;
							if (!SelectedRows.Contains(tr))
							{
								SelectedRows.Add(tr);
							}
						}
						for (int i = 0; i <= selIndex2; i++)
						{
							TRow tr = TRowsEmpty[i];
							tr.Selected = true;
							if (!SelectedRows.Contains(tr))
							{
								SelectedRows.Add(tr);
							}
						}
					}
					else
					{
						// Both rows hold data. Only this case skips hidden rows, and it also adds
						// each selected row's Tag to SelectedItems.
						int startIndex = Math.Min(selIndex1, selIndex2);
						int endIndex = Math.Max(selIndex1, selIndex2);
						for (int i = startIndex; i <= endIndex; i++)
						{
							TRow tr = TRows[i];
                            //Do not select hidden tasks
                            if (tr.Visible)
                            {
								tr.Selected = true;
								if (!SelectedRows.Contains(tr))
								{
									SelectedRows.Add(tr);
								}

                                if (!SelectedItems.Contains(tr.Tag))
                                {
                                    SelectedItems.Add(tr.Tag);
                                }
                            }
						}
					}

					if (DoInvalidate)
					{
						Invalidate(true);
					}
				}
			}

			// The clicked row's own Tag follows its final flag; for example, it is removed after a
			// Control click deselects the row.
			if( !mRow.Selected )
				SelectedItems.Remove( mRow.Tag );
			else if( !SelectedItems.Contains( mRow.Tag ) )
				SelectedItems.Add( mRow.Tag );

			RaiseSelectionChanged();
		}

        /// <summary>
        /// Adds the column of each selected cell to SelectedColumns once and marks it selected,
        /// iterating over a copy of SelectedCells. SelectCell uses this to restore a column
        /// selection after a Shift range.
        /// </summary>
        private void SelectColumns(bool DoInvalidate)
        {
            ArrayList sel = SelectedCells.Clone();

            foreach (TCell mCell in sel)
            {
                TColumn mColumn = mCell.PColumn;

                if (!SelectedColumns.Contains(mColumn))
                {
                    mColumn.Selected = true;
                    SelectedColumns.Add(mColumn);
                }

            }
            if( DoInvalidate)
            {
                Invalidate(true);
            }
        }

        /// <summary>
        /// Adds the row of each selected cell to SelectedRows once and marks it selected.
        /// </summary>
        private void SelectRows( bool DoInvalidate)
        {
            ArrayList sel = SelectedCells.Clone();

            foreach (TCell c in sel)
            {
                TRow r = c.PRow;
                if (!SelectedRows.Contains(r))
                {
                    r.Selected = true;
                    SelectedRows.Add(r);
                }
            }
            if( DoInvalidate)
            {
                Invalidate(true);
            }
        }

		/// <summary>
		/// Selects or clears everything, notifying BeforeSelectAll first either way. Selecting
		/// marks all columns, puts every row in SelectedRows but only visible rows' Tags in
		/// SelectedItems, and leaves SelectedCells as it was. Clearing resets Selected on every
		/// listed cell, row and column (and Focused on cells), empties all four lists and repaints
		/// without raising the change event.
		/// </summary>
		public void SelectAll(bool Select) 
		{
			BeforeSelectAll?.Invoke(Select);
			if (Select) 
			{
				TCell mCell = null;

				if( TColumns.Count > 1 && TRows.Count > 0 )
				{
					// Focus moves to column 1 of the row at vScrollBar_Value, clamped to the last
					// row. With a value of 40 and 25 rows, row 24 is used.
					int index = vScrollBar_Value<TRows.Count?vScrollBar_Value:TRows.Count - 1;
					mCell = (TCell)TRows[index].Cells[1];
				}
				// Focus is moved only when some cell already had it.
				if (FocusedCell != null && mCell != null
					&& FocusedCell != mCell)
				{
					FocusedCell.Focused = false;
					FocusedCell = mCell;
					FocusedCell.Focused = true;
				}

				TColumns.SelectAll();
				SelectedColumns = TColumns.GetListClone();

				Invalidate(true);

				SelectedItems.Clear();
				SelectedRows.Clear();
				foreach (TRow row in TRows.GetList())
				{
					SelectedRows.Add(row);
                    //Do not select hidden tasks
                    if (row.Visible)
                        SelectedItems.Add(row.Tag);
                }
				RaiseSelectionChanged();
			}
			else 
			{

				foreach (TCell cell in SelectedCells) 
				{
					cell.Selected = false;
					cell.Focused = false;
				}
				SelectedCells.Clear();
				foreach (TRow row in SelectedRows) 
				{
					row.Selected = false;
				}
				SelectedRows.Clear();
				foreach (TColumn column in SelectedColumns) 
				{
					column.Selected = false;
				}
				SelectedColumns.Clear(); 
				
				SelectedItems.Clear();
				Invalidate(true);
			}
		}

        /// <summary>
        /// A row is editable when the grid is editable and not grouped. In task views, subproject
        /// tasks are read-only, and so are subproject summary tasks when includeSubprojectSummary
        /// is true. The else binds to the inner if. Indexes outside TRows, and rows with a null
        /// Tag, keep the grid-level answer.
        /// </summary>
        public bool IsItemEditable(int row, bool includeSubprojectSummary = false)
		{
			bool isEditable = IsEditable() && !IsGroup();
			if (isEditable && mView.ItemsType == ClassType.Tasks && row >= 0 && row < TRows.Count)
			{
				object obj = TRows[row].Tag;
				if (obj != null)
					if (includeSubprojectSummary && ((Task)obj).IsSubproject)
						isEditable = false;
					else if (((Task)obj).IsSubprojectTask)
						isEditable = false;
			}
			return isEditable;
		}

		/// <summary>
		/// Outside HPPMode, or with no view, every row is selectable. In a grouped view no row is.
		/// In a task view, subproject tasks are not selectable.
		/// </summary>
		private bool IsRowSelectable(TRow row)
		{
			bool res = true;

			if (!Global.HPPMode || mView == null)
				return res;

			if (IsGroup())
				return !res;


			if (mView.ItemsType == ClassType.Tasks && row != null)
			{
				object obj = row.Tag;
				if (obj != null && obj is Task)
					if (((Task)obj).IsSubprojectTask)
						res = false;
			}

			return res;
		}

		/// <summary>
		/// The grid counts as grouped when a view is set and HasNoGroup is false.
		/// </summary>
		internal bool IsGroup()
		{
			return (mView != null) && !mView.HasNoGroup;
		}

		/// <summary>
		/// Editing is allowed only in HPPMode, only on the Gantt chart, logical and risks screens,
		/// and only when a table is loaded and IsCompare returns false.
		/// </summary>
		public bool IsEditable()
		{
			bool isEditable = false;
			if (Global.HPPMode && mView != null)
			{
				if (mView.ScreenType == ScreenTypes.GanttChartScreen || mView.ScreenType == ScreenTypes.LogicalScreen
					|| mView.ScreenType == ScreenTypes.RisksScreen)
					isEditable = mTable != null && !mTable.IsCompare();

			}
			return isEditable;
		}

		private bool IsGanttView()
		{
			return (mView != null) && mView.ScreenType == ScreenTypes.GanttChartScreen;
		}

		/// <summary>
		/// Every assignment, null included, notifies EditControlChanged with the new value.
		/// </summary>
		internal PseudoInteractions.Control EditControl
		{
			set { _mEditControl = value; EditControlChanged?.Invoke(_mEditControl); }
			get { return _mEditControl; }
		}

		/// <summary>
		/// Setting the edited cell also stores its position from GetCellPosition; the key handlers
		/// look the cell up again with GetCellByPosition. Setting null clears the position.
		/// </summary>
		private TCell EditedCell
		{
			get
			{
				return editedCell;
			}
			set
			{
				editedCell = value;
				if (editedCell == null)
					EditedCellPosition = null;
				else
					EditedCellPosition = GetCellPosition(editedCell);
			}
		}

		/// <summary>
		/// Initialize edit control for the cell at the given point
		/// </summary>
		/// <param name="x">X-coordinate of the click event</param>
		/// <param name="y">Y-coordinate of the click event</param>
		private void ShowEditControl(int x, int y)
		{
			// A column index of 0 or below is ignored. A y with no data row under it maps to the
			// blank row TRowEmpty, which is edited without being selected.
			if (mFile == null)
				return;		

			int column = GetColumnAt(x);
			if (column <= 0)
				return;
			TRow row = TRowEmpty;
			int rowInd = GetRowAt(y);
			if (rowInd >= 0)
				row = TRows[rowInd];
  
			EditedCell = (TCell)row.Cells[column];

			// The edited cell is also stored as SelectedFirstCell inside the call argument.
			if (row != TRowEmpty)
				SelectCell(SelectedFirstCell = EditedCell);
                
			EditControl = EditedCell.GetEditControl();
		}

		/// <summary>
		/// Starts editing a cell by fetching its edit control and passing the cell and the starting
		/// key (0 by default) to OnShowEditControl. When ExistEditControl reports true, a plain
		/// Control replaces the cell's control and is stored on the cell. Nothing happens without a
		/// cell or a loaded file.
		/// </summary>
		private void ShowEditControl(TCell mCell, int keyCode = 0)
		{
			if (mCell == null || mFile == null)
				return;
			EditedCell = mCell;
			EditControl = EditedCell.GetEditControl();
           

            OnShowEditControl?.Invoke(EditedCell, keyCode);
			EditedCell.parametersForEditor = null;
			if (ExistEditControl != null && ExistEditControl())
			{
				EditControl = new PseudoInteractions.Control();
				EditedCell.EditControl = EditControl;
			}
			if (EditControl != null)
			{
				// m_IsMouseDownFired is consumed once. After a mouse press the flag is reset and
				// the placeholder stays; otherwise RemovePlaceHolder runs.
				if (m_IsMouseDownFired)
					m_IsMouseDownFired = false;
				else 
					RemovePlaceHolder();

				SendFocusCell();
				DisableControls?.Invoke();
			}

		}

		private void EditControl_TextChanged(object sender, EventArgs e)
		{
		}

		/// <summary>
		/// Hide the editing control and if it is editable, start changes
		/// </summary>
		/// <returns>Whether the edit control was successfully hidden</returns>
		public bool HideEditControl()
		{
			// InRecursiveHide blocks re-entry, so a nested call during a hide returns false. Each
			// completing path resets it, either at once or inside the UpdateField callback.
			if (InRecursiveHide)
				return false;
			InRecursiveHide = true;

            //Must update control info before calling update function
            if (GetTextEditControl != null)
            {
                // Text from GetTextEditControl is wrapped in a new Control so UpdateField reads it
                // through EditControl.Text. A null text keeps the current control.
                string text = GetTextEditControl();
                if (text != null)
                {
                    EditControl = new PseudoInteractions.Control();
                    EditControl.Text = text;
                }
            }

            if (EditControl != null && mFile != null && EditedCell != null)
			{
                SendFocusCell();

                // When validation fails the editor keeps focus and false is returned, so the key
                // handlers leave the cursor where it is.
                if (CheckEditControlValue != null && !CheckEditControlValue())
                {
					EditControl.Focus();
                    InRecursiveHide = false;

					return false;
				}

				TCell.UpdateFieldEventArgs e = new TCell.UpdateFieldEventArgs();

				// Immediate path, taken without a TaskSetField handler or in a dependencies view.
				// The field is written, the selection cleared, and the screen refreshed unless
				// collaborative; the cleanup block at the end then resets the edit state.
				if (TCell.TaskSetField == null || mView.ItemsType == ClassType.Dependencies)
				{
					EditedCell.UpdateField(EditControl, e, null);
					EditedCell.RemoveEditControl();
				    SelectedCells.Clear();
				    EditedCell.Selected = false;

					if (!IsCollaborative)
					{
						if (mView != null )
						{
							if( mView.ItemsType == ClassType.Dependencies )
								ScreenControlParent.RefreshScreen(true);
							else
							{
								// For other item types, the refresh is told whether the update
								// added an item. In the view whose EnglishName is "Risk View",
								// editing the risk field with risk management enabled re-applies
								// the active "Group by Risk" group by name through
								// SwitchToGroupAction.
								ScreenControlParent.RefreshScreen(e.NewItemAdded);
								var view = Global.app.activeView.View;
								if (EditedCell.PColumn != null && Global.app.mFile.RiskManagement.Enabled 
										&& EditedCell.PColumn.FieldType == Global.app.mFile.RiskManagement.RiskFieldId
										&& view.EnglishName == "Risk View")
								{
									//Refresh screen with group by risk
									if (view.Group != null && view.Group.EnglishName == "Group by Risk")
									{
										SwitchToGroupAction?.Invoke(Global.app.activeView.View.Group.Name);
									}
								}
							}
						}
					}
				}
				else
				{
					// Callback path. Cleanup, refresh, OnHideEditControl and the reset of
					// EditControl, EditedCell and InRecursiveHide all run when UpdateField invokes
					// the callback. Until then further hides return false, yet this call still
					// returns true.
					EditedCell.UpdateField(EditControl, e, ()=>
						{
							EditedCell.RemoveEditControl();
							SelectedCells.Clear();
							EditedCell.Selected = false;
							if (!IsCollaborative)
							{
								if (mView != null )
								{
									if( mView.ItemsType == ClassType.Dependencies )
										ScreenControlParent.RefreshScreen(true);
									else
										ScreenControlParent.RefreshScreen(e.NewItemAdded);
								}
							}
							OnHideEditControl?.Invoke();
							EditControl = null;
							EditedCell = null;
							InRecursiveHide = false;
						});
				}
			}
			else
			{
				// With no editor, file or edited cell, the edit state is simply reset.
				OnHideEditControl?.Invoke();
                EditControl = null;
                EditedCell = null;
                InRecursiveHide = false;
            }
			
			// Cleanup for the immediate path; on the callback path it is left to the callback.
			if (TCell.TaskSetField == null || mView.ItemsType == ClassType.Dependencies)
			{
				OnHideEditControl?.Invoke();
				EditControl = null;
				EditedCell = null;
				InRecursiveHide = false;
			}

			// EnableControls runs on every path except re-entry and failed validation, pairing
			// with DisableControls in ShowEditControl.
			EnableControls?.Invoke();
			return true;
		}

		/// <summary>
		/// Cancels editing on the selected cell
		/// </summary>
		internal void CancelEditControl()
		{
			// Discards the edit without calling UpdateField: the cell's control is removed and the
			// selection cleared. The edit state is reset even when no editor was open.
			if (EditControl != null && mFile != null)
			{                
				EditedCell.RemoveEditControl();
				EditedCell.Selected = false;
				SelectedCells.Clear();
				Invalidate(true);
			}

			EditControl = null;
			EditedCell = null;
		}

		/// <summary>
		/// Method handles next keys
		///		-Return
		///		-Down
		///		-Up
		/// When iteraction with EditControl 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		public void EditControl_KeyDown(object sender, PseudoInteractions.KeyEventArgs e)
		{

			// CommaPressed and oldtext are reset on every key. Only the comma key sets them again,
			// saving the editor text as it was before the comma.
			TCell selectedCell = null;
			CommaPressed = false;
			oldtext = "";
			PseudoInteractions.Keys keyData = e.KeyData;

			switch(keyData)
			{
				case PseudoInteractions.Keys.Return:
				{
					// The target one row down is found before HideEditControl commits. Its column
					// and row indexes are kept, and isEmpty marks a target in TRowsEmpty. In
					// collaborative mode the move starts from FocusedCell rather than the edited
					// cell.
					TCell editedCell = GetCellByPosition(EditedCellPosition);
					TCell nextRow =	NextRow(editedCell);

					if (IsCollaborative)
						nextRow =	NextRow(FocusedCell);

					int nextColumn = -1, nextRowIndex = -1;
					bool isEmpty = false;
					if (nextRow != null)
					{
						nextColumn = TColumns.IndexOf(nextRow.PColumn);
						nextRowIndex = TRows.IndexOf(nextRow.PRow);
						if (nextRowIndex < 0)
						{
							isEmpty = true;
							nextRowIndex = TRowsEmpty.IndexOf(nextRow.PRow);
						}
					}
					// rowCount detects whether the commit changed the number of data rows; if it
					// did, a blank-row target above 0 becomes blank row 0. For example, a target
					// at blank row 2 with TRows grown from 10 to 11 rows lands on blank row 0.
					int rowCount = TRows.Count;
					// Focus moves only after a successful commit. FocusedCell is cleared so that
					// SelectCell treats the target as a new focus, and the key press is
					// suppressed.
					if (HideEditControl())
					{
						if (nextColumn >= 0 && nextRowIndex >= 0)
						{
							if (isEmpty)
							{
								if (nextRowIndex > 0 && rowCount != TRows.Count)
									nextRowIndex = 0;
								selectedCell = (TCell)TRowsEmpty[nextRowIndex].Cells[nextColumn];
							}
							else
							{
								selectedCell = (TCell)TRows[nextRowIndex].Cells[nextColumn];
							}
							FocusedCell = null;
							EnsureVisible(selectedCell);
							SelectCell(selectedCell);
						}
						Focus();
						e.SuppressKeyPress = true;
						return;
					}
					// After a failed commit the editor stays open and focus does not move.
					break;
				}
				case PseudoInteractions.Keys.Down:
				{
					// Save previous row of cell
					// if hide controll is OK select new cell and set focus
					// This check need for avoid data lost when check of vaildation has been failed
					TCell editedCell = GetCellByPosition(EditedCellPosition);
					
					// Down follows Return, except that FocusedCell is assigned the target directly
					// before SelectCell, and the key press is not suppressed.
					TCell nextRow =	NextRow(editedCell);
					if (IsCollaborative)
						nextRow =	NextRow(FocusedCell);

					int nextColumn = -1, nextRowIndex = -1;
					bool isEmpty = false;
					if (nextRow != null)
					{
						nextColumn = TColumns.IndexOf(nextRow.PColumn);
						nextRowIndex = TRows.IndexOf(nextRow.PRow);
						if (nextRowIndex < 0)
						{
							isEmpty = true;
							nextRowIndex = TRowsEmpty.IndexOf(nextRow.PRow);
						}
					}
					int rowCount = TRows.Count;
					if (HideEditControl())
					{
						if (nextColumn >= 0 && nextRowIndex >= 0)
						{
							if (isEmpty)
							{
								if (nextRowIndex > 0 && rowCount != TRows.Count)
									nextRowIndex = 0;
								FocusedCell = (TCell)TRowsEmpty[nextRowIndex].Cells[nextColumn];
							}
							else
							{
								FocusedCell = (TCell)TRows[nextRowIndex].Cells[nextColumn];
							}
							EnsureVisible(FocusedCell);
							SelectCell(FocusedCell);
						}
						Focus();
						return;
					}
					break;
				}
				case PseudoInteractions.Keys.Escape:
				{
					EscapeKeyAction(e);
					break;
				}
				case PseudoInteractions.Keys.Up:
				{
					TCell editedCell = GetCellByPosition(EditedCellPosition);
					
					TCell previousRow =	PreviousRow(editedCell);
					if (IsCollaborative)
						previousRow =	PreviousRow(FocusedCell);

					int previousColumn = -1, nextRowIndex = -1;
					bool isEmpty = false;
					if (previousRow != null)
					{
						previousColumn = TColumns.IndexOf(previousRow.PColumn);
						nextRowIndex = TRows.IndexOf(previousRow.PRow);
						if (nextRowIndex < 0)
						{
							isEmpty = true;
							nextRowIndex = TRowsEmpty.IndexOf(previousRow.PRow);
						}
						
					}
					// Up uses PreviousRow. When the data row count changed and the target is a
					// blank row above 0, the target index moves back by one. EnsureVisible and
					// SelectCell run even when no previous cell was found.
					int rowCount = TRows.Count;
					if (HideEditControl())
					{
						if (previousColumn >= 0 && nextRowIndex >= 0)
						{
							if (isEmpty)
							{
								if (nextRowIndex > 0 && rowCount != TRows.Count)
									nextRowIndex = nextRowIndex - 1;
								FocusedCell = (TCell)TRowsEmpty[nextRowIndex].Cells[previousColumn];
							}
							else
							{
								FocusedCell = (TCell)TRows[nextRowIndex].Cells[previousColumn];
							}
						}
						EnsureVisible(FocusedCell);
						SelectCell(FocusedCell);
						Focus();
						return;
					}
					break;
				}
				case PseudoInteractions.Keys.Left:
				{
					// It's done for fix protect of management cursor by keyboard 
					// during editing of fields witch have calendar control:
					//          - Project start date
					//          - Task start date
					//          - Task baseline start date
					if (_wasEnteredByMouse)
						break;
					// While _wasEnteredByMouse is set, Left and Right go to the editor. The first
					// press sets it and moves the cell.
					_wasEnteredByMouse = true;

					TCell editCell = GetCellByPosition(EditedCellPosition);

					TCell previousCell = PreviousCell(editCell, false);

					if (IsCollaborative)
						previousCell = PreviousCell(FocusedCell, false);
					
					int previousColumn = -1, previousRowIndex = -1;
					bool isEmpty = false;
					if (previousCell != null)
					{
						previousColumn = TColumns.IndexOf(previousCell.PColumn);
						previousRowIndex = TRows.IndexOf(previousCell.PRow);
						if (previousRowIndex < 0)
						{
							isEmpty = true;
							previousRowIndex = TRowsEmpty.IndexOf(previousCell.PRow);
						}
						
					}
					// After a commit, a blank-row target maps to the last data row in the same
					// column. Only FocusedCell changes; no SelectCell or EnsureVisible follows.
					if (HideEditControl())
					{
						if (previousColumn >= 0 && previousRowIndex >= 0)
						{
							if (isEmpty)
							{
								previousRowIndex = TRows.Count - 1;
								if (previousRowIndex >= 0)
								{
									FocusedCell = (TCell)TRows[previousRowIndex].Cells[previousColumn];
								}
							}
							else
							{
								FocusedCell = (TCell)TRows[previousRowIndex].Cells[previousColumn];
							}
						}
						Focus();
						return;
					}
					break;
				}
				case PseudoInteractions.Keys.Right:
				{
					// It's done for fix protect of management cursor by keyboard 
					// during editing of fields witch have calendar control:
					//          - Project start date
					//          - Task start date
					//          - Task baseline start date
					if (_wasEnteredByMouse)
						break;
					_wasEnteredByMouse = true;

					TCell editCell = GetCellByPosition(EditedCellPosition);
					// Right uses NextCell and otherwise behaves like Left.
					TCell nextCell = NextCell(editCell, false);
					if (IsCollaborative)
						nextCell = NextCell(FocusedCell, false);
					int nextColumn = -1, nextRowIndex = -1;
					bool isEmpty = false;
					if (nextCell != null)
					{
						nextColumn = TColumns.IndexOf(nextCell.PColumn);
						nextRowIndex = TRows.IndexOf(nextCell.PRow);
						if (nextRowIndex < 0)
						{
							isEmpty = true;
							nextRowIndex = TRowsEmpty.IndexOf(nextCell.PRow);
						}
						
					}
					if (HideEditControl())
					{
						if (nextColumn >= 0 && nextRowIndex >= 0)
						{
							if (isEmpty)
							{
								nextRowIndex = TRows.Count - 1;
								if (nextRowIndex >= 0)
								{
									FocusedCell = (TCell)TRows[nextRowIndex].Cells[nextColumn];
								}
							}
							else
							{
								FocusedCell = (TCell)TRows[nextRowIndex].Cells[nextColumn];
							}
						}
						Focus();
						return;
					}
					break;
				}
				default:
				{
					// A comma press saves the current editor text, so EditControl must be set when
					// this key arrives.
					if (e.KeyData == PseudoInteractions.Keys.Oemcomma)
					{
						oldtext = EditControl.Text;
						CommaPressed = true;
					}
					break;
				}
				
			}
		}

		/// <summary>
		/// Cancels editing and reselects the cell that had focus. FocusedCell is cleared first so
		/// that SelectCell restores its Focused flag after CancelEditControl has cleared the
		/// selection. When called from a key event, the key press is suppressed.
		/// </summary>
		internal void EscapeKeyAction(PseudoInteractions.KeyEventArgs e = null)
		{
			TCell oldFocusedCell = FocusedCell;
			
			CancelEditControl();
			
			FocusedCell = null;
			EnsureVisible(oldFocusedCell);
			SelectCell(oldFocusedCell);
			if (e != null)
				e.SuppressKeyPress = true;
		}
	}
}

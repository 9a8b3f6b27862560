/*
 * Copies, deletes and inserts task or resource rows in the grid, and maps cells to row and column
 * positions. Copying either hands the selection to the view (mView) in HPP mode, or writes the
 * selected cell texts as tab-separated lines through SetClipboardText once the selection is
 * confirmed to be a full rectangle. Delete and insert change the view first, then rebuild AllItems
 * with SetAllItems, set the changes flag, clear selected cells, refresh the screen and refocus a
 * cell at the former grid position. View indexes passed to mView come from GetIndex, which places
 * empty rows after the visible task rows. In collaborative mode, inserting tasks goes to
 * CollaborationManager with a view model built from the current selection.
 */
using Velvario.MPPPCL;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support;
using Velvario.MPPPCL.support;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.Collaborative_Gantt_Chart;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using AlveTra.PseudoDrawing;
using AlveTra.Screens;
using CollaborationService.Shared.Operations.Grid.SelectTasksAndResources;
using CollaborationService.Shared.Models;
using Velvario.MPPPCL.support.CopyPasteCutDelete;
using Velvario.MPPPCL.support.SharedMPPFieldTypes;



namespace AlveTra.GridControl {
public partial class GridControl : Screens.UserControl {

    // copy tasks/resources
    public void CopyTask() {
        // In HPP mode the task data is copied through the view; otherwise the texts of the
        // selected cells are put on the clipboard.
        if (Global.HPPMode) {
            CopyTaskData();
        } else {
            CopyToClipboard();
        }
    }

    /// <summary>
    /// Copy current task with its subtasks
    /// </summary>
    public void CopyTaskData() {
        // Stops when no cell has focus, or when the focused row is an empty row (Tag is null) and
        // at most one item is selected.
        if (FocusedCell == null || ((FocusedCell.PRow.Tag == null) && (SelectedItems.Count <= 1))) {
            return;
        }

        // Only a copy with no selected columns, or with every column selected, goes ahead; a
        // partial column selection stops here.
        if ((SelectedColumns.Count != 0) && (SelectedColumns.Count != TColumns.Count)) {
            return;
        }

        // A multi-item selection is copied as a whole, so the focused row's index is not needed.
        if (SelectedItems.Count > 1) {
            mView.CopyTasks(SelectedItems);
            return;
        } 

            int taskI = 0;

            // GetIndex returns -1 for a null row, and a negative index cannot be passed to the
            // view.
            taskI = GetIndex(FocusedCell.PRow);
            if (taskI < 0) {
                return;
            }

            mView.CopyTask(taskI);
        
    }

    /// <summary>
    /// Copy current resource
    /// </summary>
    public void CopyResource() {
        // Same branching as CopyTask, used for resource views.
        if (Global.HPPMode) {
            CopyResourceData();
        } else {
            CopyToClipboard();
        }
    }

    /// <summary>
    /// Copy current resource
    /// </summary>
    public void CopyResourceData() {
        // Same guards as CopyTaskData: a focused cell is required and the column selection must be
        // empty or complete.
        if (FocusedCell == null || ((FocusedCell.PRow.Tag == null) && (SelectedItems.Count <= 1))) {
            return;
        }

        if ((SelectedColumns.Count != 0) && (SelectedColumns.Count != TColumns.Count)) {
            return;
        }

        if (SelectedItems.Count > 1) {
            mView.CopyResources(SelectedItems);
            return;
        } 

            int resI = 0;

            resI = GetIndex(FocusedCell.PRow);
            if (resI < 0) {
                return;
            }

            mView.CopyResource(resI);
        
    }

    /// <summary>
    /// build tab separated text from the selected TCells
    /// </summary>
    /// <returns> success</returns>
    public bool CopyToClipboard() {
        // Filled by SelectionOkForCopyToClipboard with the distinct TColumns and TRows indexes,
        // sorted ascending.
        ArrayList UsedColumns;
        ArrayList UsedRows;
        // When the check fails, KeyControl is reset and failure is reported without touching the
        // clipboard.
        if (!SelectionOkForCopyToClipboard(out UsedColumns, out UsedRows)) {
            KeyControl = false;
            return false;
        } 

            StringBuilder unicodeText = new StringBuilder();

            // One line per row in ascending index order, each ending in CRLF. For example, cells
            // "a","b" in row 3 and "c","d" in row 4 give "a\tb\r\nc\td\r\n".
            foreach (int ri in UsedRows) {
                if (ri < 0 || ri >= TRows.Count) {
                    // The indexes come from TRows.IndexOf, so any index outside TRows throws with
                    // the index as the message.
                    throw new Exception(ri.ToString());
                }

                TRow row = TRows[ri];
                bool firstTime = true;

                foreach (int ci in UsedColumns) {
                    // Column 0 is never copied. firstTime stays true until the first copied cell,
                    // so tabs appear only between cells.
                    if (ci == 0)
                        continue;

                    TCell cell = row.Cells[ci] as TCell;

                    if (!firstTime) {
                        unicodeText.Append("\t");
                    }

                    unicodeText.Append(cell.Text);

                    firstTime = false;
                }

                unicodeText.Append("\r\n");
            }

            // The text is only handed over when a SetClipboardText handler is attached; the method
            // returns true either way.
            SetClipboardText?.Invoke(unicodeText.ToString());
            return true;
        
    } // function CopyToClipboard

    /// <summary>
    /// check for selection and order reversing
    /// </summary>
    /// <param name="UsedColumns">The used column indexes</param>
    /// <param name="UsedRows">The used row indexes</param>
    /// <returns>seccess</returns>
    public bool SelectionOkForCopyToClipboard(out ArrayList UsedColumns, out ArrayList UsedRows) {
        // The out lists are assigned before any check. Any exception is rethrown with the method
        // name in front of its message.
        try {
            UsedColumns = new ArrayList();
            UsedRows = new ArrayList();

            // An empty selection cannot be copied.
            if (SelectedCells.Count == 0) {
                return false;
            }

            IntegerComparer ic = new IntegerComparer();
            ArrayList points = new ArrayList();

            foreach (TCell cell in SelectedCells) {
                // Fixed cells and cells in hidden rows are ignored, along with cells whose row or
                // column is not in TRows or TColumns.
                if (!cell.Fixed && cell.PRow.Visible) {
                    int row = TRows.IndexOf(cell.PRow);
                    int column = TColumns.IndexOf(cell.PColumn);

                    if (row != -1 && column != -1) {
                        points.Add(new Point(column, row));

                        if (!UsedColumns.Contains(column)) {
                            UsedColumns.Add(column);
                        }

                        if (!UsedRows.Contains(row)) {
                            UsedRows.Add(row);
                        }
                    }
                }
            }

            // A full rectangle of R rows by C columns has exactly R*C points. For example, cells
            // (col 1,row 3), (2,3) and (1,4) give 3 points against 2*2=4, so the copy is refused.
            if (points.Count != UsedRows.Count * UsedColumns.Count) {
                return false;
            }

            // Sorting fixes the output order of rows and columns and the positions used in the
            // matrix.
            UsedColumns.Sort(ic);
            UsedRows.Sort(ic);

            // Each used column/row pair gets one slot. A slot left false means a hole in the
            // selection.
            bool[,] matrix = new bool[UsedColumns.Count, UsedRows.Count];
            matrix.Initialize();

            foreach (Point pp in points) {
                matrix[UsedColumns.IndexOf(pp.X), UsedRows.IndexOf(pp.Y)] = true;
            }

            // This catches cases the count test misses, such as one cell listed twice while
            // another is missing, which makes the count match while leaving a slot false.
            foreach (bool b in matrix) {
                if (!b) {
                    return false;
                }
            }

            return true;
        
        } catch (Exception e) {
            throw new System.Exception("GridControl.SelectionOkForCopyToClipboard: " + e.Message);
        }
    }

    /// <summary>
    /// Get the selection information
    /// </summary>
    /// <returns>Returns a BitMatrix of selected Cells with the number of rows, visible and empty, and the number of columns in TColumns</returns>
    /// <remarks>
    /// The return matrix should have the same dimensions as TColumnsCollection and TRowsCollection
    /// </remarks>
    public BitMatrix GetSelectedCellsFromGrid() {
        // The row dimension covers TRows followed by TRowsEmpty, so empty row k maps to
        // TRows.Count + k. Columns use TColumns indexes.
        BitMatrix cellSelection = new BitMatrix(TRows.Count + TRowsEmpty.Count, TColumns.Count);
        int rowIndex;
        // A selected column sets every bit in that column.
        foreach (TColumn selectedColumn in SelectedColumns) {
            cellSelection.SetColumn(TColumns.IndexOf(selectedColumn), true);
        }
        // Each row is looked up in TRows first and then in TRowsEmpty with the offset. For
        // example, with 10 task rows, empty row 2 becomes index 12. Rows found in neither list are
        // skipped.
        foreach (TRow selectedRow in SelectedRows) {
            rowIndex = TRows.IndexOf(selectedRow);
            if (rowIndex < 0) {
                rowIndex = TRowsEmpty.IndexOf(selectedRow);
                if (rowIndex >= 0) {
                    rowIndex += TRows.Count;
                }
            }
            if (rowIndex >= 0) {
                cellSelection.SetRow(rowIndex, true);
            }
        }
        // Single cells use the same row mapping. Bits are only ever set, so column, row and cell
        // selections combine as a union.
        foreach (TCell selectedCell in SelectedCells) {
            rowIndex = TRows.IndexOf(selectedCell.PRow);
            if (rowIndex < 0) {
                rowIndex = TRowsEmpty.IndexOf(selectedCell.PRow);
                if (rowIndex >= 0) {
                    rowIndex += TRows.Count;
                }
            }
            if (rowIndex >= 0) {
                cellSelection.Set(rowIndex, TColumns.IndexOf(selectedCell.PColumn), true);
            }
        }
        return cellSelection;
    }

    /// <returns> success</returns>
    public bool CopyToClipboardMPP() {
        return true;
    }

    // delete tasks/resources
    /// <summary>
    /// Delete current task
    /// </summary>
    public void DeleteTask() {
        // Same guards as the copy methods: focus is required and the column selection must be
        // empty or complete.
        if (FocusedCell == null || ((FocusedCell.PRow.Tag == null) && (SelectedItems.Count <= 1))) {
            return;
        }

        if ((SelectedColumns.Count != 0) && (SelectedColumns.Count != TColumns.Count)) {
            return;
        }

        // The focused column and TRows position are taken before deleting so focus can return to
        // the same grid spot afterwards.
        TCell prevFocused = FocusedCell;
        int curColumnI = TColumns.IndexOf(FocusedCell.PColumn);
        int curRowI = TRows.IndexOf(FocusedCell.PRow);
        TCell result;

        if (SelectedItems.Count > 1) {
            mView.DeleteTasks(SelectedItems);
        } else {
            int taskI = GetIndex(FocusedCell.PRow);
            // When the row cannot be mapped to a view index, the method ends before anything is
            // deleted.
            if (taskI == -1) {
                return;
            }

            mView.DeleteTask(taskI);
        }

        // AllItems is rebuilt before the refresh so the grid reflects the deletion.
        SetAllItems();

        Global.app.changesWereMade = true;
        SelectedCells.Clear();
        ScreenControlParent.RefreshScreen(true);

        // If the old row index is now past the end, or the focused row was not in TRows (-1),
        // focus moves to the first empty row. For example, with 5 rows and focus on row 4,
        // deleting it leaves 4 rows, so 4 >= 4 selects TRowsEmpty[0].
        if (curRowI >= TRows.Count || curRowI == -1) {
            result = TRowsEmpty[0].Cells[curColumnI] as TCell;
        } else {
            result = TRows[curRowI].Cells[curColumnI] as TCell;
        }

        FocusedCell = null;                                // for SelectCell
        // The old cell is deselected so that only the newly focused cell stays selected.
        prevFocused.Selected = false;
        SelectCell(result);
    }

    /// <summary>
    /// Delete current resource
    /// </summary>
    public void DeleteResource() {
        // Same guards and same flow as DeleteTask, with resource calls on the view.
        if (FocusedCell == null || ((FocusedCell.PRow.Tag == null) && (SelectedItems.Count <= 1))) {
            return;
        }

        if ((SelectedColumns.Count != 0) && (SelectedColumns.Count != TColumns.Count)) {
            return;
        }

        TCell prevFocused = FocusedCell;
        int curColumnI = TColumns.IndexOf(FocusedCell.PColumn);
        int curRowI = TRows.IndexOf(FocusedCell.PRow);
        TCell result;

        if (SelectedItems.Count > 1) {
            mView.DeleteResources(SelectedItems);
        } else {
            int resI = GetIndex(FocusedCell.PRow);
            if (resI == -1) {
                return;
            }

            mView.DeleteResource(resI);
        }

        SetAllItems();

        Global.app.changesWereMade = true;
        SelectedCells.Clear();
        ScreenControlParent.RefreshScreen(true);
        // Same fallback to the first empty row when the old row index no longer exists.
        if (curRowI >= TRows.Count || curRowI == -1) {
            result = TRowsEmpty[0].Cells[curColumnI] as TCell;
        } else {
            result = TRows[curRowI].Cells[curColumnI] as TCell;
        }

        FocusedCell = null;                                // for SelectCell
        prevFocused.Selected = false;
                SelectCell(result);
    }

    /// <returns>success</returns>
    internal bool DeleteItem() {
        return true; // ok
    }

    #region Row Functions
    /// <summary>
    /// get selected rows (the selection is cell selection )
    /// </summary>
    private ArrayList GetSelectedRows() {
        // Whole-row selections take precedence. Otherwise the rows of the selected cells are
        // collected once each, in selection order.
        ArrayList rows = new ArrayList();

        if (SelectedRows.Count > 0) {
            rows.AddRange(SelectedRows);
        } else {
            foreach (TCell cell in SelectedCells) {
                if (!rows.Contains(cell.PRow)) {
                    rows.Add(cell.PRow);
                }
            }
        }

        return rows;
    }



    /// <summary>
    /// Return the index of  cell
    /// </summary>
    /// <param name="cell">The cell to look for</param>
    /// <returns>The TRows index of the cell</returns>
    public Size GetCellIndex(TCell cell) {
        // A null cell gives an empty Size (0,0). Otherwise Height is the TRows index and Width is
        // the TColumns index, each -1 when not found.
        Size index;
        index = new Size();
        if (cell != null) {
            index.Height = (this.TRows.IndexOf(cell.PRow));
            index.Width = (this.TColumns.IndexOf(cell.PColumn));
        }

        return index;
    }
    
    
    /// <summary>
    /// Only visible, non-external rows are included, task rows first, so positions count the rows
    /// shown on screen.
    /// </summary>
    private List<TRow> GetVisibleRows(bool includeEmptyRows = true) {
        List<TRow> visibleRows = new List<TRow>();
        visibleRows.AddRange(TRows.Where(r => r.Visible && !r.External));
        if(includeEmptyRows)
        {
            visibleRows.AddRange(TRowsEmpty.Where(r => r.Visible && !r.External));
        }
        return visibleRows;
    }

    /// <summary>
    /// Return the CellPosition for a cell
    /// </summary>
    /// <param name="cell">The cell to locate</param>
    /// <returns>The position of the cell (xPosition and yPosition)</returns>
    public CellPosition GetCellPosition(TCell cell) {
        // X is the TColumns index and Y is the index among visible rows, empty rows included. A
        // null cell or a missing column or row falls back to 0, so neither coordinate is negative.
        int xPosition = 0;
        int yPosition = 0;
        List<TRow> visibleRows = GetVisibleRows();
        if (cell != null) {
            xPosition = TColumns.IndexOf(cell.PColumn);
            if (xPosition == -1) {
                xPosition = 0;
            }
            yPosition = visibleRows.IndexOf(cell.PRow);
            if (yPosition == -1) {
                yPosition = 0;
            }
        }

        return new CellPosition(xPosition, yPosition);
    }

    /// <summary>
    /// Given a cell position return the cell
    /// </summary>
    /// <param name="pos">The cell position</param>
    /// <returns>The TCell at the given position or null</returns>
    public TCell GetCellByPosition(CellPosition pos) {
        // This is the reverse of GetCellPosition and uses the same visible-row list.
        if (pos == null) {
            return null;
        }
        TCell cell = null;
        TRow row = null;
        List<TRow> allRows = GetVisibleRows();
        // A row position beyond the visible rows falls back to the first task row, or to the first
        // empty row when TRows is empty. If both lists are empty, the exception is caught and null
        // is returned.
        if (pos.Row < allRows.Count) {
            row = allRows[pos.Row];
        }
        if (row == null) {
            try {
                row = TRows.Count > 0 ? TRows[0] : TRowsEmpty[0];
            }
            catch (Exception) {
                return null;
            }
        }
        // A column past the end of the row falls back to its first cell, and a row with no cells
        // gives null.
        if (pos.Column >= row.Cells.Count && row.Cells.Count > 0) {
            cell = row.Cells[0] as TCell;
        }
        else if (row.Cells.Count == 0) {
            cell = null;
        }
        else {
            cell = row.Cells[pos.Column] as TCell;
        }

        return cell;
    }

    /// <summary>
    /// Given a cell's position, return the corresponding cell.
    /// </summary>
    /// <param name="index"></param>
    /// <returns>need to specify matching null result</returns>
    public TCell SetCellByIndex(Size index) {
        // An empty Size (0,0) is read as column 1 of row 0.
        if (index.IsEmpty) {
            index.Width = 1;
        }

        // A Height of -1 means the last task row.
        if (index.Height == -1) {
            index.Height = TRows.Count - 1;
        }

        // Any other Height outside TRows selects the first empty row. Width is used unchecked as
        // the cell index.
        return (index.Height >= TRows.Count || index.Height < 0
                ? this.TRowsEmpty[0]
                : this.TRows[index.Height]).Cells[index.Width] as TCell;
    }

    /// <summary>
    /// Insert blank row above current row
    /// </summary>
    // insert blank task/resource
    public void InsertTask(bool blank = false) {
        if (FocusedCell == null) {
            return;
        }

        // With whole rows selected, as many rows are inserted as there are distinct selected view
        // indexes, above the smallest of them. For example, indexes 5, 7 and 6 insert 3 rows at 5.
        if (SelectedRows != null && SelectedRows.Count > 0)
        {
            int curColumnI = TColumns.IndexOf(FocusedCell.PColumn);
            ArrayList rows = new ArrayList();
            List<int> selectedTaskUniqueIDs = new List<int>();

            foreach (TRow row in SelectedRows) {
                int rowI = GetIndex(row);
                if (!rows.Contains(rowI)) {
                    rows.Add(rowI);
                }

               
            }

            if (rows.Count == 0) {
                return;
            }

            // The list holds ints, so it sorts ascending and rows[0] is the topmost selected row.
            rows.Sort();
            selectedTaskUniqueIDs.Sort();

            int taskI = (int)rows[0];

            // Nothing may be inserted above the project summary task at index 0. This applies when
            // row 0 holds ProjectTask or when there is no ProjectTask; a message is shown instead.
            if ((taskI == 0) && (mFile.ProjectHeader.ShowProjectSummaryTask) && (TRows[0].Tag != null)) {
                if ((TRows[0].Tag == mFile.ProjectTask) || (mFile.ProjectTask == null)) {
                    ShowMessageBox?.Invoke(mFile.Lang.ValueForKeyNewLine("kInsert_Above_Error"),Global.ProductName);
                    return;
                }
            }

            // In collaborative mode, the insert goes to CollaborationManager and the method
            // returns without changing mView or the focus.
            if(IsCollaborative)
            {   
                if(selectedTaskUniqueIDs.Count != 0)
                {
                    var uniqueID = selectedTaskUniqueIDs[0];
                    
                    CollaborationManager.Instance.AddTaskAbove(uniqueID, rows.Count, blank);
                    return;
                }
                else
                {
                    CollaborationManager.Instance.InsertTask(this.GetCollaborationViewModel(), taskI, !blank);
                    return;
                }
            }

            mView.InsertTasks(taskI, rows.Count, blank);

            Global.app.changesWereMade = true;
            SetAllItems();
            SelectedCells.Clear();
            ScreenControlParent.RefreshScreen(true);
            TCell result;

            // A negative index falls back to the last task row. Otherwise the view index is mapped
            // back to TRows so focus lands on the row now at that index.
            if (taskI < 0) {
                result = TRows[TRows.Count - 1].Cells[curColumnI] as TCell;
            }
            else {
                result = TRows[GetIndexForVisibleIndex(taskI)].Cells[curColumnI] as TCell;
            }

            FocusedCell = null; // for SelectCell
            SelectCell(result);
        }
        else
        {

            if (FocusedCell == null)
                return;

            // The single-row path keeps the focused cell so it can be deselected after the
            // refresh.
            TCell nFocusedCell = FocusedCell;

            int taskI = 0;
            int curColumnI = TColumns.IndexOf(FocusedCell.PColumn);
            int curRowI = TRows.IndexOf(FocusedCell.PRow);

            taskI = GetIndex(FocusedCell.PRow);

            // Same project-summary rule as above, checked against the focused row.
            if ((taskI == 0) && (mFile.ProjectHeader.ShowProjectSummaryTask) && (FocusedCell.PRow.Tag != null)) {
                if ((FocusedCell.PRow.Tag == mFile.ProjectTask) || (mFile.ProjectTask == null)) {
                    ShowMessageBox?.Invoke(mFile.Lang.ValueForKeyNewLine("kInsert_Above_Error"),Global.ProductName);
                    return;
                }
            }

            if(IsCollaborative)
            {
                CollaborationManager.Instance.InsertTask(this.GetCollaborationViewModel(), taskI, !blank);
                return;
            }

            Task newTask = null;

            // If the nearest visible row above holds a subproject task, or an expanded subproject,
            // the new task is created as its subtask rather than at taskI.
            TRow aboveRow = GetAboveRow(FocusedCell.PRow);

            if (aboveRow != null && aboveRow.Tag != null && aboveRow.Tag is Task)
            {
                Task aboveTask = aboveRow.Tag as Task;
                if (aboveTask.IsSubprojectTask || (aboveTask.IsSubproject && !aboveTask.Collapsed))
                {
                    newTask = mView.InsertSubTask(aboveTask, false);
                }
            }

            if (newTask == null)
            {
                newTask = mView.InsertTask(taskI);
            }
            
            // When the view creates no task, nothing is refreshed or refocused.
            if (newTask == null)
                return;

            SetAllItems();
 
            // A non-blank insert gets a placeholder name, set after AllItems has been rebuilt.
            if (!blank) {
                newTask.SetField((int)MppTask.FieldType.Name, "<New Task>", true);
            }
            
            Global.app.changesWereMade = true;
            SelectedCells.Clear();
            ScreenControlParent.RefreshScreen(true);
            TCell result;

            // Focus goes back to the same TRows position, which now shows the new row. If the
            // focused row was not in TRows, the last task row is used.
            if (curRowI < 0) {
                result = TRows[TRows.Count - 1].Cells[curColumnI] as TCell;
            }
            else {
                result = TRows[curRowI].Cells[curColumnI] as TCell;
            }

            FocusedCell = null; // for SelectCell
            nFocusedCell.Selected = false;
            SelectCell(result);
        }

    }

    /// <summary>
    /// Get current row
    /// </summary>
    /// <param name="row"></param>
    /// <returns>the index of the row</returns>
    public int GetIndex(TRow row) {
        // Empty rows (Tag null) are numbered after the visible task rows: their TRowsEmpty
        // position plus GetVisibleRowsCount. For example, with 8 visible tasks, the second empty
        // row gets 1+8=9. Rows with a Tag are mapped through GetVisibleIndexForIndex.
        int index = -1;

        if (row == null) {
            return index;
        }

        if (row.Tag == null) {
            index = TRowsEmpty.IndexOf(row);
            index += GetVisibleRowsCount();
        } else {
            index = TRows.IndexOf(row);
            index = GetVisibleIndexForIndex(index);
        }

        return index;
    }



    /// <summary>
    /// Get the row above row
    /// </summary>
    /// <param name="row">The row to look for</param>
    public TRow GetAboveRow(TRow row) {
        // Returns the last visible TRows row before the given row. The result is null for a null
        // row or when no visible row comes before it. A row not found in TRows yields the last
        // visible row of all.
        TRow AboveRow = null;
        if (row == null) {
            return AboveRow;
        } else {
            foreach (TRow AllRow in this.TRows) {
                if (AllRow == row) {
                    break;
                }
                else {
                    if (AllRow.Visible) {
                        AboveRow = AllRow;
                    }
                }
            }
        }
        return AboveRow;
    }

    #endregion

    /// <summary>
    /// Reset AllTasks
    /// </summary>
    public void SetAllItems() {
        // A task view has the parent rebuild AllTasks first and then copies it; a resource view
        // copies mView.AllResources. The list is cleared first, so entries are never doubled.
        bool IsTask = mView.ItemsType == ClassType.Task;

        AllItems.Clear();
        if (IsTask) {
            ScreenControlParent.SetAllTasks();
            AllItems.AddRange(ScreenControlParent.AllTasks);
        } else {
            AllItems.AddRange(mView.AllResources);
        }
    }

    /// <summary>
    /// Insert Subproject Task after FocusedCell
    /// </summary>
    /// <returns>Subproject Task, null if could not create Subproject Task</returns>
    public Task InsertSubprojectTask() {
        // When nothing has focus, SetFocusCell is tried once, and null is returned if focus is
        // still missing.
        Task newTask = null;
        if (FocusedCell == null) {
            SetFocusCell();
            if (FocusedCell == null)
                return newTask;
        }

        int taskI = 0;

        taskI = GetIndex(FocusedCell.PRow);

        // At the project summary position the insert is refused silently, with no message.
        if ((taskI == 0) && (mFile.ProjectHeader.ShowProjectSummaryTask) && (FocusedCell.PRow.Tag != null)) {
            if ((FocusedCell.PRow.Tag == mFile.ProjectTask) || (mFile.ProjectTask == null)) {
                return newTask;
            }
        }

        // Unlike InsertTask, no refresh or refocus happens here; the caller receives the new task
        // or null.
        newTask = mView.InsertTask(taskI);
        if (newTask == null)
            return newTask;

        newTask.SetField((int)MppTask.FieldType.Name, "<New Task>", true);
        SetAllItems();

        Global.app.changesWereMade = true;
        return newTask;
    }

    /// <summary>
    /// Insert recurring summary task and sub tasks in specified location.
    /// This will generate the recurring tasks
    /// </summary>
    /// <param name="taskDates">Task dates for each recurring schedule</param>
    /// <param name="recurringInfo">Recurring task information</param>
    /// <param name="duration">Duration value</param>
    /// <param name="shouldDeleteTask">Should delete task blank if selected</param>
    public int InsertRecurringTask(ArrayList taskDates, RecurringTask recurringInfo, string duration, bool shouldDeleteTask) {
        // Returns -1 when no cell has focus.
        if (FocusedCell == null)
            return -1;

        TCell nFocusedCell = FocusedCell;

        int taskI = 0;
        int curColumnI = TColumns.IndexOf(FocusedCell.PColumn);
        int curRowI = TRows.IndexOf(FocusedCell.PRow);

        Task selTask = null;

        // The active task can be deleted first and passed as selTask to
        // InsertRecurringSummaryTask. DeleteTask moves the focus, so taskI is read from the newly
        // focused row.
        if (shouldDeleteTask) {
            selTask = GetActiveTask();
            DeleteTask();
        }

        taskI = GetIndex(FocusedCell.PRow);

        // The post-increment places the summary at taskI and the first subtask just after it. For
        // example, focus at index 4 puts the summary at 4 and the subtasks from 5.
        Task newTask = mView.InsertRecurringSummaryTask(taskI++, recurringInfo, selTask);
        if (taskDates.Count > 0) {
            InsertRecurringSubTasks(newTask, taskI, taskDates, recurringInfo, duration);
        }
        SetAllItems();

        Global.app.changesWereMade = true;
        SelectedCells.Clear();
        ScreenControlParent.RefreshScreen(true);
        TCell result;
        if (curRowI < 0) // out of range
        {
            result = TRows[TRows.Count - 1].Cells[curColumnI] as TCell;
        }
        else {
            result = TRows[curRowI].Cells[curColumnI] as TCell;
        }

        FocusedCell = null; // for SelectCell
        nFocusedCell.Selected = false;
        SelectCell(result);
        // Returns the TRows index of the newly focused row, or -1 when focus landed on an empty
        // row.
        return TRows.IndexOf(FocusedCell.PRow);
    }

    /// <summary>
    /// Insert recurring sub tasks under recurring summary task
    /// </summary>
    /// <param name="summaryTask">The summary task to insert the sub tasks to</param>
    /// <param name="rowIndex">The position (TRows index) to insert the first subtask</param>
    /// <param name="taskDates">The dates for each sub task to create</param>
    /// <param name="recurringInfo">The recurring information for the task</param>
    /// <param name="duration">The duration value for the sub tasks</param>
    /// <param name="nameOffset">The offset for recurring sub numbers</param>
    public void InsertRecurringSubTasks(Task summaryTask, int rowIndex, ArrayList taskDates, RecurringTask recurringInfo, string duration, int nameOffset = 0)
    {
        // Passes straight through to the view with the same arguments.
        mView.InsertRecurringSubTasks(summaryTask, rowIndex, taskDates, recurringInfo, duration, nameOffset);
    }
    #region InsertResource

    /// <summary>
    /// Insert blank resource above current resource
    /// </summary>
    public void InsertResource() {
        if (FocusedCell == null) {
            return;
        }

        // Same multi-row insert as InsertTask, but without the project-summary check or a
        // collaborative path.
        if (SelectedRows != null && SelectedRows.Count > 0) {
            int curColumnIndex = TColumns.IndexOf(FocusedCell.PColumn);
            ArrayList rows = new ArrayList();

            foreach (TRow row in SelectedRows) {
                int rowI = GetIndex(row);
                if (!rows.Contains(rowI)) {
                    rows.Add(rowI);
                }
            }

            if (rows.Count == 0) {
                return;
            }

            rows.Sort();

            int resI = (int)rows[0];

            mView.InsertResources(resI, rows.Count);

            Global.app.changesWereMade = true;
            SetAllItems();
            SelectedCells.Clear();
            ScreenControlParent.RefreshScreen(true);

            TCell result;

            if (resI < 0) {
                result = TRows[TRows.Count - 1].Cells[curColumnIndex] as TCell;
            }
            else {
                result = TRows[GetIndexForVisibleIndex(resI)].Cells[curColumnIndex] as TCell;
            }

            FocusedCell = null; // for SelectCell
            SelectCell(result);
            return;
        }

        TCell nFocusedCell = FocusedCell;

        int resi = 0;
        int curColumnI = TColumns.IndexOf(FocusedCell.PColumn);
        int curRowI = TRows.IndexOf(FocusedCell.PRow);

        resi = GetIndex(FocusedCell.PRow);

        // The single resource is inserted at the focused view index and named "<New Resource>"
        // after AllItems has been rebuilt.
        Resource newRes = mView.InsertResource(resi);
        SetAllItems();

        newRes.SetField((int)MppResource.FieldType.Name, "<New Resource>");

        Global.app.changesWereMade = true;
        SelectedCells.Clear();
        ScreenControlParent.RefreshScreen(true);
        TCell result2;

        // Focus falls back to the last task row when the old row was not in TRows.
        if (curRowI < 0) // out of range
        {
            result2 = TRows[TRows.Count - 1].Cells[curColumnI] as TCell;
        }
        else {
            result2 = TRows[curRowI].Cells[curColumnI] as TCell;
        }

        FocusedCell = null; // for SelectCell
        nFocusedCell.Selected = false;
        SelectCell(result2);
    }

    #endregion

    internal void InsertNewItem() {
    }

    #region Tools

    #region Copy ,Cut, and Paste
    public void CopyUsingCopyPasteManager() {
    }
    #endregion

    #endregion
    public CollaborationViewModel GetCollaborationViewModel(BitMatrix bitMatrix = null)
    {
        // Without a given matrix, the current grid selection is used.
        if (bitMatrix == null)
            bitMatrix = GetSelectedCellsFromGrid();


        
        // Field types are listed in the order of the view table's columns, matching the matrix
        // columns.
        var columnFieldTypes = mView.Table.Columns.Select(c => (c as Column).FieldType).ToArray();

        var collapsedTasks = new HashSet<int>();
        List<int> uniqueIdsOfVisibleTasks = new List<int>();
        // Every task in mView.AllTasks is listed by UniqueID in order. Collapsed tasks are also
        // added to a set.
        foreach(Task task in mView.AllTasks)
        {
            uniqueIdsOfVisibleTasks.Add(task.UniqueID);
            if(task.Collapsed)
            {
                collapsedTasks.Add(task.UniqueID);
            }
        }
        return new CollaborationViewModel { Selection = bitMatrix.GetSharedBitMatrix(), TaskUniqueIdList = uniqueIdsOfVisibleTasks, CollapsedTasksUniqueIds = collapsedTasks, ColumnsFieldType = columnFieldTypes };
    }

    public Dictionary<string, Dictionary<int, object>> GetCollaborativeSharedObjectDictionaryForPaste(BitMatrix bitMatrix, ClipboardData clipboard)
    {
        //new insert logic

        Dictionary<string, Dictionary<int, object>> sharedObjectDictionary = null;
        // Only plain text without the JSON format is handled. Any other clipboard content returns
        // null.
        var pasteFromAnotherMpp = clipboard.UnicodeText != null && clipboard.ClipboardFormatJson == null;

        if(pasteFromAnotherMpp)
        {
            // Lines are split on Environment.NewLine. The empty piece after a final newline is
            // skipped below.
            string[] rows = clipboard.UnicodeText.Split(new[] { Environment.NewLine }, StringSplitOptions.None);

            //create the correct items
            var allCD = mView.Table.Columns;

            //need to get the left column of selection

            var topRow = bitMatrix.GetSelectedCells().Select(cell => cell.row).Min();
            // The anchor is the top selected row and the leftmost selected column in that row.
            // With no selected cell, Min throws.
            var leftColumn = bitMatrix.GetSelectedCells().Where(cell => cell.row == topRow).Select(cell => cell.col).Min();

            sharedObjectDictionary = new Dictionary<string, Dictionary<int, object>>();
            for (int rowIndex = 0; rowIndex < rows.Length; rowIndex++)
            {
                var row = rows[rowIndex];
                if (rowIndex == rows.Length - 1 && row == "")
                    continue;

                // Cell i of a line maps to table column leftColumn+i. Empty values and columns
                // past the table's end are skipped. For example, leftColumn 2 and "a\t\tb" put a
                // in column 2 and b in column 4.
                string[] columns = row.Split('\t');
                var c = leftColumn;
                for (int i = 0; i < columns.Length; i++)
                {
                    var valAsString = columns[i];
                    if (valAsString == "")
                        continue;

                    if (i + c >= allCD.Count)
                    {
                        continue;
                    }
                    //correct the predecessor field when it's a string (text format like json)
                    //otherwise copy and paste from one mpp to another will not work
                    try
                    {
                        // Predecessor text is rewritten into the form the field expects. If that
                        // fails, the raw text is kept.
                        if (((Column)allCD[i + c]).FieldType == FieldTypePredecessors)
                        {
                            valAsString = FieldValuesCorrector.GetCorrectPredecessorValue(valAsString);
                        }
                    }
                    catch (Exception)
                    {
                    }

                    // The value is parsed as a task field of that column's type.
                    MPPField field = MPPField.CreateField(mFile, ClassType.Task, ((Column)allCD[i + c]).FieldType, valAsString, true);
                    int fieldType = ((Column)allCD[i + c]).FieldType;
                    var sharedObject = SharedMPPFieldUtils.GetSharedObject(field);
                    // Entries are keyed by text and then by field type, so the same text in the
                    // same field type keeps its first shared object, regardless of row.
                    if (!sharedObjectDictionary.ContainsKey(valAsString))
                        sharedObjectDictionary[valAsString] = new Dictionary<int, object>();
                    if (!sharedObjectDictionary[valAsString].ContainsKey(fieldType))
                        sharedObjectDictionary[valAsString][fieldType] = sharedObject;
                }
            }
        }
        return sharedObjectDictionary;
    }

    public void PasteUsingCopyPasteManager() {
    }
}
}

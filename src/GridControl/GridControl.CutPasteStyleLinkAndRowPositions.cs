/*
 * Edits and measures rows in the grid: deleting, cutting and pasting tasks or resources, reading
 * and setting text styles, linking and unlinking tasks, and mapping pixel positions to rows. The
 * editing methods share one pattern. They read FocusedCell, SelectedRows or SelectedCells, change
 * the model through mView or mFile, call SetAllItems or RefreshScreen to rebuild the rows, and
 * then restore focus or selection. Focus is restored last because the rebuild replaces the row
 * objects. Collaborative projects send deletes and text styles to CollaborationManager instead of
 * editing locally. The geometry helpers add up row heights, starting below the header
 * (TColumns.Height) and usually at the first scrolled row, vScrollBar_Value.
 */
using Velvario.MPPPCL;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Mpp.UndoRedo;
using Velvario.MPPPCL.support;
using Velvario.MPPPCL.support.CopyPasteCutDelete;
using Velvario.MPPPCL.Support.Array;
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.Support.Text;
using AlveTra.Collaborative_Gantt_Chart;
using AlveTra.Controls;
using AlveTra.Dialogs;
using AlveTra.Dialogs.AdvancedTimeline;
using AlveTra.Dialogs.Resource_Assignments;
using AlveTra.GridControl.Support;
using AlveTra.Screens;
using CollaborationService.Shared.Models;
using CollaborationService.Shared.Operations;
using System;
using System.Collections.Generic;
using System.Linq;
using AlveTra.PseudoDrawing;

namespace AlveTra.GridControl
{
    public partial class GridControl : UserControl
    {
        /// <summary>
        /// Field type code passed to Task.SetField when LinkTasks and UnlinkTasks write a task's
        /// predecessor text.
        /// </summary>
        private const int FieldTypePredecessors = 47;

        /// <summary>
        /// Implementation of the Delete that all other platforms use. 
        /// </summary>
        /// <param name="selectedCells"></param>
        public void DeleteUsingDeleteManager(BitMatrix selectedCells = null)
        {
            // if we have non-fixed columns selected, then see if there are any visible columns. If there are, then the delete will not happen immediately. Instead it will hide the columns.
            if (!SelectedColumns.Any(c => ((TColumn)c).Fixed) && SelectedColumns.Count > 0)
            {
                // Reached only when at least one column is selected and none of them is fixed. If
                // there is more than one non-fixed column and not all of them are selected, the
                // columns are hidden. Example: with 3 non-fixed columns and 1 selected, the column
                // is hidden and no data is removed.
                if (TColumns.Where(col => { return !col.Fixed; }).Count() > 1 && !AllNonFixedColumnsSelected) // if there are more than 1 columns and not all are selected (all would be the case in the 'reset' cell)
                {
                    // Returning right after hiding means no row or cell data is deleted in this
                    // case.
                    HideColumn();
                    return;
                }
            }

            // if we are in a central project's subproject, then go directly to deleting.
            if (FocusedCell != null && FocusedCell.PRow.Tag != null && FocusedCell.PRow.Tag is Task)
            {
                // Only the focused row is checked. A subproject task is deleted on its own, even
                // when other cells are selected.
                Task task = (Task)FocusedCell.PRow.Tag;
                if (task.IsSubprojectTask)
                {
                    mView.DeleteSubTask(task);
                    Global.app.changesWereMade = true;
                    ScreenControlParent.RefreshScreen(true);
                    return;
                }
            }

            // Only SelectionException is caught here. Any other exception from the delete reaches
            // the caller.
            try
            {
                // A caller may pass its own matrix. With null, the grid's current selection is
                // converted to a BitMatrix.
                if (selectedCells == null) // get the BitMatrix version of the selected cells
                {
                    selectedCells = GetSelectedCellsFromGrid();
                }

                // is the project collaborative? If it is, then send the data to the CollaborationManager Delete function
                if (IsCollaborative)
                {
                    // The collaborative path does not set changesWereMade and does not refresh
                    // here.
                    CollaborationManager.Instance.Delete(GetCollaborationViewModel(selectedCells));
                }
                else // otherwise do the usual thing (non-collaborative )
                {
                    // The selection is saved before the delete and restored after RefreshScreen,
                    // because the refresh rebuilds the rows the selection refers to.
                    SaveSelection();
                    DeleteManager.DeteleForSelection(mView, selectedCells);
                    Global.app.changesWereMade = true;
                    ScreenControlParent.RefreshScreen(true);
                    RestoreSelection();
                }
            }
            catch (SelectionException) // some things are disabled in a certain deletion situation. Usually this happens if you are attempting to select disabled cells.
            {
                // The grid is still redrawn after a rejected selection, and the exception is not
                // rethrown.
                ScreenControlParent.RefreshScreen(true);
            }
        }

        /// <summary>
        /// This gets called when the user wants to cut out the tasks in the grid. It is not used on Windows (the .NET UI does not call this function).
        /// This is also not called on the mono platform as this is not used on iOS.
        /// </summary>
        public void CutUsingCutManager()
        {
        }
        /// <summary>
        /// Removes the selected tasks from the list. Uses the selected tasks or the focused cell
        /// </summary>
        public void CutTask()
        {
            // && binds tighter than ||, so this returns when there is no focused cell, or when the
            // focused row has no item and at most one item is selected.
            if (FocusedCell == null || FocusedCell.PRow.Tag == null && SelectedItems.Count <= 1) return;
            int selectedCellCount = SelectedColumns.Count;
            // Cutting goes on only when no columns are selected or every column is selected. A
            // partial column selection aborts.
            if (selectedCellCount != 0 && selectedCellCount != TColumns.Count) return;

            // The focus position is taken before the cut because the cut and SetAllItems change
            // TRows.
            TCell savedCell = FocusedCell;
            int savedCol = TColumns.IndexOf(FocusedCell.PColumn);
            int savedRow = TRows.IndexOf(FocusedCell.PRow);
            TCell cell;

            // A multi-item selection is cut as a group. Otherwise only the focused row's model
            // index is cut.
            if (SelectedItems.Count > 1)
                mView.CutTasks(SelectedItems);
            else
            {
                int row = GetIndex(FocusedCell.PRow);
                // GetIndex returns -1 when the row has no model position, for example an empty
                // filler row, so nothing is cut.
                if (row == -1) return;
                mView.CutTask(row);
            }
            // Resynchronises the grid rows with the model after the cut, before refreshing and
            // reselecting.
            SetAllItems();

            Global.app.changesWereMade = true;
            SelectedCells.Clear();
            ScreenControlParent.RefreshScreen(true);

            // The cut shortens TRows, so the saved index may now be past the end. Example: with 5
            // rows, focus on row 4 and 2 rows cut, 3 rows remain and 4 >= 3, so the first empty
            // row in the same column is focused. savedRow is -1 when focus was on an empty row,
            // which leads to the same choice.
            if (savedRow >= TRows.Count || savedRow == -1)
                cell = (TCell)TRowsEmpty[0].Cells[savedCol];
            else
                cell = (TCell)TRows[savedRow].Cells[savedCol];
            // FocusedCell is cleared and the old cell deselected before SelectCell, so only the
            // new cell is left focused and selected.
            FocusedCell = null;
            savedCell.Selected = false;
            SelectCell(cell);
        } //CutTask
        /// <summary>
        /// Removes the selected resources from the list. Uses the selected resources or the focused cell
        /// </summary>
        public void CutResource()
        {
            // Same guard as CutTask. Nothing is cut with no focus, or with an empty focused row
            // and at most one selected item.
            if (FocusedCell == null || FocusedCell.PRow.Tag == null && SelectedItems.Count <= 1) return;
            int selectedCellCount = SelectedColumns.Count;
            // A partial column selection aborts the cut. No columns, or all of them, are accepted.
            if (selectedCellCount != 0 && selectedCellCount != TColumns.Count) return;

            // The position is saved before the cut changes TRows.
            TCell savedCell = FocusedCell;
            int savedCol = TColumns.IndexOf(FocusedCell.PColumn);
            int savedRow = TRows.IndexOf(FocusedCell.PRow);
            TCell cell;

            // Several selected resources are cut together. Otherwise only the focused row's
            // resource is cut, by model index.
            if (SelectedItems.Count > 1)
                mView.CutResources(SelectedItems);
            else
            {
                int row = GetIndex(FocusedCell.PRow);
                // -1 means the focused row has no model position, so nothing is cut.
                if (row == -1) return;
                mView.CutResource(row);
            }
            // Rebuilds the grid rows from the model before refreshing.
            SetAllItems();

            Global.app.changesWereMade = true;
            SelectedCells.Clear();
            ScreenControlParent.RefreshScreen(true);

            // If the saved row index no longer exists after the cut, or focus was on an empty row,
            // the first empty row in the same column is focused.
            if (savedRow >= TRows.Count || savedRow == -1)
                cell = (TCell)TRowsEmpty[0].Cells[savedCol];
            else
                cell = (TCell)TRows[savedRow].Cells[savedCol];
            // The old focus is cleared before SelectCell so that one cell ends up selected.
            FocusedCell = null;
            savedCell.Selected = false;
            SelectCell(cell);
        } //CutResource
        /// <summary>
        /// clipboard cuts are disabled in the .NET code. This is never called.
        /// </summary>
        /// <returns></returns>
        internal bool CutToClipboard()
        {
            return false;
        }

        /// <summary>
        /// Inserts the cut tasks into the list at the focused row position
        /// </summary>
        public void PasteTask()
        {
            // Pasting needs a focused cell and tasks that mFile holds for pasting.
            if (FocusedCell == null || !mFile.HasPasteTasks()) return;
            // The column and row are recorded before the paste changes TRows.
            TCell savedCell = FocusedCell;
            int index = 0;
            int col = TColumns.IndexOf(FocusedCell.PColumn);
            int savedRow = TRows.IndexOf(FocusedCell.PRow);

            // The paste position is the focused row's model index. -1 aborts.
            index = GetIndex(FocusedCell.PRow);
            if (index == -1) return;

            // Pasting at index 0 is refused with the insert-above message when the project summary
            // task is shown and the focused row holds the project task, or when there is no
            // project task.
            if (index == 0 && mFile.ProjectHeader.ShowProjectSummaryTask == true && FocusedCell.PRow.Tag != null)
                if (FocusedCell.PRow.Tag == mFile.ProjectTask || mFile.ProjectTask == null)
                {
                    ShowMessageBox?.Invoke(mFile.Lang.ValueForKeyNewLine("kInsert_Above_Error"), Global.ProductName);
                    return;
                }

            // Inserts the held tasks at the index, then rebuilds and refreshes the rows before
            // reselecting.
            mView.PasteTask(index);
            SetAllItems();
            Global.app.changesWereMade = true;
            SelectedCells.Clear();
            ScreenControlParent.RefreshScreen(true);

            TCell cell;
            // A negative savedRow means focus was on an empty row, so the last real row is
            // focused. Otherwise the same row index is focused.
            if (savedRow < 0)
                cell = (TCell)TRows[TRows.Count - 1].Cells[col];
            else
                cell = (TCell)TRows[savedRow].Cells[col];
            // The old focus is cleared and deselected before selecting the new cell.
            FocusedCell = null;
            savedCell.Selected = false;
            SelectCell(cell);
        } //PasteTask
        /// <summary>
        /// Inserts the cut resources into the list at the focused row position
        /// </summary>
        public void PasteResource()
        {
            // Pasting needs a focused cell and resources held by mFile for pasting. Unlike
            // PasteTask, there is no project summary check.
            if (FocusedCell == null || !mFile.HasPasteResources()) return;
            TCell savedCell = FocusedCell;
            int index = 0;
            int col = TColumns.IndexOf(FocusedCell.PColumn);
            int savedRow = TRows.IndexOf(FocusedCell.PRow);

            // The model index of the focused row is the insertion point. -1 aborts.
            index = GetIndex(FocusedCell.PRow);
            if (index == -1) return;

            // Inserts, rebuilds rows from the model and refreshes before reselecting.
            mView.PasteResource(index);
            SetAllItems();
            Global.app.changesWereMade = true;
            SelectedCells.Clear();
            ScreenControlParent.RefreshScreen(true);

            TCell cell;
            // Focus on an empty row (savedRow -1) moves to the last real row. Otherwise it stays
            // on the same row index and column.
            if (savedRow < 0)
                cell = (TCell)TRows[TRows.Count - 1].Cells[col];
            else
                cell = (TCell)TRows[savedRow].Cells[col];
            // The previous focus is cleared before SelectCell.
            FocusedCell = null;
            savedCell.Selected = false;
            SelectCell(cell);
        } //PasteResource
        /// <summary>
        /// clipboard pasting is disabled in the .NET code. This is never called.
        /// </summary>
        /// <returns></returns>
        internal bool PasteFromClipboard()
        {
            return true;
        }

        internal bool ClearContent()
        {
            return true;
        }

        private void ClearPercentComplete(Task myTask)
        {
        }

        //**************
        // TEXT STYLE

        /// <summary>
        /// Gets the textstyle of the selected rows / cells
        /// </summary>
        /// <returns></returns>
        public TextStyleEx GetTextStyle()
        {
            // Returns null when nothing is selected or when the selected items have no style.
            TextStyleEx style = null;
            if (SelectedRows.Count > 1)
            {
                // Rows without an item and items without a style are skipped. The first remaining
                // style is returned.
                var styles = SelectedRows.Cast<TRow>().Where(t => t != null && t.Tag != null).Select(r => mView.GetItemTextStyle(r.Tag)).Where(ts => ts != null);
                style = styles.FirstOrDefault();
                if (styles.Count() > 1)
                {
                    // isStyleUnset marks a mixed selection, where any later style differs in Bold
                    // or Italic. Example: a bold row and a non-bold row give true. Other
                    // properties are not compared.
                    style.isStyleUnset = styles.Skip(1).Any(s => s.Bold != style.Bold || s.Italic != style.Italic);
                }
            }
            else if (SelectedRows.Count == 1)
            {
                var row = (TRow)SelectedRows[0];
                // A single selected row gives that row's item style.
                style = mView.GetItemTextStyle(row.Tag);
            }
            else if (SelectedCells.Count > 1)
            {
                // With several selected cells, only the first cell's style for its column field
                // type is read.
                TCell cell = (TCell)SelectedCells[0];
                int fieldType = cell.PColumn.FieldType;
                style = mView.GetItemTextStyle(cell.Tag, fieldType);
            }
            else if (SelectedCells.Count == 1)
            {
                // A single cell's style depends on both the item and the column's field type.
                TCell cell = (TCell)SelectedCells[0];
                int fieldType = cell.PColumn.FieldType;
                style = mView.GetItemTextStyle(cell.Tag, fieldType);
            }
            return style;
        }

        /// <summary>
        /// Updates the text style of the selected rows / cells
        /// </summary>
        /// <param name="_field"></param>
        /// <param name="value"></param>
        public void UpdateTextStyle(TextStyleFields _field, object value)
        {
            // The undo action is registered before any change, so the edits that follow are undone
            // together.
            mFile.undoManager.RegisterAction(ActionType.UpdateTextStyle, null, ClassType.Unknown);
            // Selected rows take priority. Cells are used only when no rows are selected.
            if (SelectedRows.Count > 0)
            {
                foreach (TRow row in SelectedRows)
                {
                    mView.UpdateItemTextStyle(row.Tag, _field, value);
                }
            }
            else if (SelectedCells.Count > 0)
            {
                foreach (TCell cell in SelectedCells)
                {
                    // Cell styles are stored per field, so each cell passes its column's field
                    // type.
                    int fieldType = cell.PColumn.FieldType;
                    mView.UpdateItemTextStyle(cell.Tag, _field, value, fieldType);
                }
            }
            // Redraws without the full refresh (false) that structural edits use.
            ScreenControlParent.RefreshScreen(false);
        }
        /// <summary>
        /// Sets the text style of the selected rows/cells
        /// </summary>
        /// <param name="style"></param>
        public void SetTextStyle(TextStyleEx style)
        {
            // The undo action is registered first, even on the collaborative path.
            mFile.undoManager.RegisterAction(ActionType.UpdateTextStyle, null, ClassType.Unknown);
            if (IsCollaborative)
            {
                List<UniqueIdAndFieldType> idsAndFieldTypes = new List<UniqueIdAndFieldType>();
                Task task;

                // evaluate what type of UniqueIdAndFieldTypes to add to the list. If rows are selected, then we're setting it on FieldType 65535
                if (SelectedRows.Count > 0)
                {
                    foreach (TRow t in SelectedRows)
                    {
                        task = (Task)t.Tag;
                        if (task != null)
                        {
                            // The tag is cast to Task. Rows with a null tag are skipped.
                            idsAndFieldTypes.Add(new UniqueIdAndFieldType(task.UniqueID, 65535));
                        }
                    }
                }
                else if (SelectedCells.Count > 0)
                {
                    foreach (TCell t in SelectedCells)
                    {
                        int fieldType = t.PColumn.FieldType;
                        task = (Task)t.Tag;
                        if (task != null)
                        {
                            // Each cell contributes its task ID and its column's field type, so
                            // only that field is restyled.
                            idsAndFieldTypes.Add(new UniqueIdAndFieldType(task.UniqueID, fieldType));
                        }
                    }
                }
                // generate and send the request
                if (idsAndFieldTypes.Any())
                {
                    // No request is sent when no row or cell yielded a task. This path does not
                    // refresh the grid locally.
                    CollaborationManager.Instance.SetTextStyle(style, idsAndFieldTypes);
                }
            }
            else
            {
                if (SelectedRows.Count > 0)
                {
                    // Works on a copy whose isStyleUnset flag is set from the incoming style, to
                    // tell a mixed selection apart.
                    var textStyle = new TextStyleEx(style);
                    textStyle.SetStyle(style.isStyleUnset);
                    foreach (TRow row in SelectedRows)
                    {
                        // For a mixed selection, each row keeps its own Bold and Italic while
                        // taking the other properties from the incoming style. A new copy is made
                        // per row so rows do not share one style object.
                        if (textStyle.isStyleUnset)
                        {
                            style = new TextStyleEx(textStyle);
                            var textStyle2 = mView.GetItemTextStyle(row.Tag);
                            style.Bold = textStyle2.Bold;
                            style.Italic = textStyle2.Italic;
                        }
                        mView.SetItemTextStyle(row.Tag, style);
                    }
                }
                else if (SelectedCells.Count > 0)
                {
                    foreach (TCell cell in SelectedCells)
                    {
                        int fieldType = cell.PColumn.FieldType;
                        // Each cell's style is set for its own column field type.
                        mView.SetItemTextStyle(cell.Tag, style, fieldType);
                    }
                }
                ScreenControlParent.RefreshScreen(true);
            }
        }

        public Task GetActiveTask()
        {
            // The focused cell's row is preferred over the first selected row. Returns null when
            // there is neither.
            Task task = null;
            if (FocusedCell != null)
                task = (Task)FocusedCell.PRow.Tag;
            else if (SelectedRows.Count > 0)
                task = (Task)((TRow)SelectedRows[0]).Tag;
            return task;
        }

        public List<Task> GetSelectedTasks(bool excludeSummaries = true)
        {
            // Only rows whose tag is a Task are kept, in the order GetSelectedRows returns them.
            List<Task> tasks = new List<Task>();
            foreach (TRow row in GetSelectedRows())
            {
                if (row.Tag is Task)
                {
                    Task task = (Task)row.Tag;
                    // With excludeSummaries true, summary tasks are dropped. With false, every
                    // task row is returned.
                    if (!excludeSummaries || (excludeSummaries && !task.Summary.Bool))
                    {
                        tasks.Add(task);
                    }
                }
            }
            return tasks;
        }

        /// <summary>
        /// Creates a link between the selected tasks in the Grid and the predecessors of the last task using MppPCL
        /// </summary>
        public void LinkTasks()
        {
            // Summary tasks are included, so they can be linked too.
            List<Task> tasks = GetSelectedTasks(false);
            if (tasks.Count == 0) return;
            // Linking needs two tasks. A single task shows an alert and nothing changes.
            if (tasks.Count == 1)
            {
                string str = string.Format(mFile.Lang.ValueForKey("kLink_OneTaskAlert"), mFile.Lang.ValueForKey("kLink"), mFile.Lang.ValueForKey("kLink"), mFile.Lang.ValueForKey("kTask"));
                ShowMessageBox?.Invoke(str, mFile.Lang.ValueForKey("kFRMPlanningWizard"));
                return;
            }
            // Tasks are chained in selection order: each task becomes the predecessor of the next
            // one. Example: A, B, C gives B ← A and C ← B.
            for (int i = 0; i < tasks.Count - 1; i++)
            {
                Task pTask = tasks[i];
                Task sTask = tasks[i + 1];
                // Self-links, null tasks and tasks without a positive unique ID are skipped.
                if (pTask != null && sTask != null && sTask != pTask && !pTask.IsNull && !sTask.IsNull && pTask.UniqueID > 0 && sTask.UniqueID > 0)
                {
                    // The predecessor's visible ID is appended to the existing predecessor text.
                    // Example: "3" with predecessor ID 5 becomes "3,5".
                    string preds = sTask.Predecessors.ToString();
                    if (!string.IsNullOrEmpty(preds)) preds += ",";
                    preds += pTask.VisibleID.ToString();
                    sTask.SetField(FieldTypePredecessors, preds);
                    Global.app.changesWereMade = true;
                    // The selection is saved and restored around each refresh, and this happens
                    // once per linked pair.
                    SaveSelection();
                    ScreenControlParent.RefreshScreen(false);
                    RestoreSelection();
                }
            }
        }

        /// <summary>
        /// Deletes predecessors between selected tasks using MppPCL
        /// </summary>
        public void UnlinkTasks()
        {
            List<Task> tasks = GetSelectedTasks(false);
            if (tasks.Count == 0) return;
            if (tasks.Count == 1)
            {
                // A single selected task loses all its predecessors.
                tasks[0].SetField(FieldTypePredecessors, "");
                Global.app.changesWereMade = true;
            }
            else
            {
                foreach (var t in tasks)
                {
                    string preds = t.Predecessors.ToString();
                    // Parses the task's predecessor text into relations, then removes the ones
                    // pointing at other selected tasks. Links to tasks that are not selected
                    // remain.
                    MPPRelationList mppList = new MPPRelationList(t.ParentFile, preds);
                    if (mppList.RemoveIf(rel => rel.RelTask != null && tasks.Contains(rel.RelTask)) > 0)
                    {
                        // The field is written only when a relation was removed and the rebuilt
                        // text differs from the original.
                        if (mppList.ToString() != preds)
                        {
                            t.SetField(FieldTypePredecessors, mppList.ToString());
                            Global.app.changesWereMade = true;
                        }
                    }
                }
            }
            // The selection is kept across the refresh in both the single-task and multi-task
            // paths.
            SaveSelection();
            ScreenControlParent.RefreshScreen(false);
            RestoreSelection();
        }

        public ArrayList GetSortedRows()
        {
            ArrayList list = new ArrayList();
            var sel = GetSelectedRows();
            return list;
        }

        public ArrayList GetSortedItems()
        {
            ArrayList list = new ArrayList();
            var sel = GetSelectedRows();
            return list;
        }

        public ArrayList GetSortedParents()
        {
            ArrayList list = new ArrayList();
            var sel = GetSelectedRows();
            return list;
        }

        public void IndentTasks()
        {
        }

        public void OutdentTasks()
        {
        }

        private Point GetCellStart(int x, int y)
        {
            // Returns the pixel start of the column and row under the point. A coordinate not over
            // a row stays -1.
            Point pt = new Point(-1, -1);
            pt.X = GetColumnStartAt(x);
            pt.Y = GetRowStartAt(y);
            return pt;
        }

        public Point GetCellLocation(TCell mCell)
        {
            Point pt = new Point(-1, -1);
            int c = TColumns.IndexOf(mCell.PColumn);
            // Rows not found in TRows are empty rows. They are placed after all real rows at index
            // TRows.Count + r, which GetRowStart maps back into TRowsEmpty.
            int r = TRows.IndexOf(mCell.PRow);
            if (r < 0)
            {
                r = TRowsEmpty.IndexOf(mCell.PRow);
                pt.Y = GetRowStart(TRows.Count + r);
            }
            else
                pt.Y = GetRowStart(r);
            pt.X = GetColumnStart(c);
            return pt;
        }

        public Point GetCellLocation(int x, int y)
        {
            // Walks rows from index 0, ignoring scrolling and Visible, adding heights below the
            // header until the total passes y. Then it steps back one row to give that row's top.
            // Example: header 20, rows 18 high, y 50: 38, then 56, back to 38.
            Point pt = new Point(0, TColumns.Height);
            int c = GetColumnAt(x);
            pt.X = GetColumnStart(c);

            TRow row = null;
            int rC = 0;
            do
            {
                if (rC < TRows.Count)
                    row = TRows[rC++];
                else
                    row = TRowEmpty;
                pt.Y += row.Height;
            } while (pt.Y < y);
            pt.Y -= row.Height;

            return pt;
        }

        private int GetRowStartAt(int y)
        {
            // Returns the top pixel of the visible row containing y. Returns -1 for y in the
            // header, below the last real row, or below the control's height.
            int res = -1;
            int pY = TColumns.Height;
            if (y >= pY)
            {
                for (int i = vScrollBar_Value; (i < TRows.Count && pY < Height); i++)
                {
                    TRow r = TRows[i];
                    if (r.Visible)
                    {
                        if (pY + r.Height > y)
                        {
                            res = pY;
                            break;
                        }
                        pY += r.Height;
                    }
                }
            }
            return res;
        }

        public int GetRowStart(int index)
        {
            // Header height plus the heights of visible rows from the first scrolled row up to
            // index - 1. Example: scroll 2, index 5, rows 18 high, header 20 gives 74. An index at
            // or above the scroll position gives the header height.
            int res = TColumns.Height;
            if (index > vScrollBar_Value)
            {
                for (int i = vScrollBar_Value; i < index; i++)
                {
                    if (i >= 0)
                    {
                        TRow row;
                        // Indices past the real rows continue into TRowsEmpty.
                        if (i < TRows.Count)
                            row = TRows[i];
                        else
                            row = TRowsEmpty[i - TRows.Count];
                        if (row.Visible)
                            res += row.Height;
                    }
                }
            }
            return res;
        }

        private int GetEmptyRowStart(int index)
        {
            // Starts from the bottom edge of the last real row, then adds the heights of visible
            // empty rows from vScrollBar_Value up to index - 1.
            int res = GetRowStart(TRows.Count - 1);
            if (TRows.Count > 0)
            {
                TRow row = TRows[TRows.Count - 1];
                if (row.Visible)
                    res += row.Height;
            }

            if (index > vScrollBar_Value)
            {
                for (int i = vScrollBar_Value; i < index; i++)
                {
                    if (i >= 0)
                    {
                        TRow row = TRowsEmpty[i];
                        if (row.Visible)
                            res += row.Height;
                    }
                }
            }
            return res;
        }

        public int GetRowAt(int y)
        {
            // Returns the TRows index of the visible row under y. Returns -1 for the header or for
            // space below the real rows.
            int res = -1;
            int pY = TColumns.Height;

            if (y >= pY)
            {
                for (int i = vScrollBar_Value; (i < TRows.Count && pY < Height); i++)
                {
                    if (i >= 0)
                    {
                        TRow r = TRows[i];
                        if (r.Visible)
                        {
                            if (pY + r.Height > y)
                            {
                                res = i;
                                break;
                            }
                            pY += r.Height;
                        }
                    }
                }
            }

            return res;
        }

        private int GetEmptyRowAt(int y)
        {
            int res = -1;
            int pY = TColumns.Height;
            int offset = vScrollBar_Value;

            // Uses up the scroll offset on real rows. Visible rows below the offset add their
            // height, and hidden rows always reduce the offset, which may go negative. What is
            // left of the offset becomes the starting index into TRowsEmpty.
            foreach (TRow row in TRows)
            {
                if (row.Visible)
                {
                    if (offset > 0)
                        offset--;
                    else
                        pY += row.Height;
                }
                else
                    offset--;
            }

            if (y >= pY)
            {
                // Returns an index into TRowsEmpty, not TRows. Returns -1 if y is above the empty
                // rows.
                for (int i = offset; (i < TRowsEmpty.Count && pY < Height); i++)
                {
                    if (i >= 0)
                    {
                        TRow r = TRowsEmpty[i];
                        if (r.Visible)
                        {
                            if (pY + r.Height > y)
                            {
                                res = i;
                                break;
                            }
                            pY += r.Height;
                        }
                    }
                }
            }

            return res;
        }

        public int GetRowAtForResize(int y)
        {
            int res = -1;
            int pY = TColumns.Height;
            int nextBy = -1;
            // A point within 3 px of a visible row's top returns the previous visible row, because
            // that border belongs to the row above. Example: header 20, rows 18 high, y 39 returns
            // 0. y 21 returns -1.
            int dragBy = 3;

            if (y >= pY)
            {
                // The i >= 0 check stops the scan when vScrollBar_Value is negative, which leaves
                // -1.
                for (int i = vScrollBar_Value; (i < TRows.Count && pY < Height && i >= 0); i++)
                {
                    TRow r = TRows[i];
                    if (r.Visible)
                    {
                        if (pY <= y && y < (pY + r.Height))
                        {
                            if ((y - pY) < dragBy)
                                return nextBy;
                        }
                        if (pY + r.Height > y)
                        {
                            res = i;
                            break;
                        }
                        pY += r.Height;
                        nextBy = i;
                    }
                }
            }
            return res;
        }

        public ColumnAction GetRowAction(int y)
        {
            // Points in the header area are outside any row.
            if (y < TColumns.Height)
                return ColumnAction.Out;

            const int dragBy = 3;
            int pY = TColumns.Height;

            // A negative scroll value is clamped to 0 before scanning.
            for (int i = vScrollBar_Value >= 0 ? vScrollBar_Value : 0; i < TRows.Count && pY < Height; i++)
            {
                TRow r = TRows[i];
                if (r.Visible)
                {
                    if (pY <= y && y < (pY + r.Height))
                    {
                        if (ScreenControlParent != null && ScreenControlParent.CanResizeRowsInGrid)
                        {
                            // When resizing is allowed, Resize is returned within 3 px of a row's
                            // bottom, or of its top except on the first scrolled row.
                            if (((y - pY) < dragBy && i != vScrollBar_Value) || (pY + r.Height - y) < dragBy)
                                return ColumnAction.Resize;
                        }
                        // Move is offered only for the single selected row, in HPPMode, on Project
                        // or Work2 screens. Otherwise a point on a row gives Show.
                        if (r.Selected && SelectedRows.Count == 1 && Global.HPPMode && ScreenControlParent != null && ScreenControlParent.View != null && (ScreenControlParent.View.ScreenType == ScreenTypes.Project || ScreenControlParent.View.ScreenType == ScreenTypes.Work2))
                            return ColumnAction.Move;
                        return ColumnAction.Show;
                    }
                    pY += r.Height;
                }
            }
            // Points below the last real row or below the control also give Show.
            return ColumnAction.Show;
        }
    }
}

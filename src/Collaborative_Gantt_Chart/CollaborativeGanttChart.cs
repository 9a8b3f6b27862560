/*
 * Gantt chart screen that, while collaborating, refills its grid from the shared project file
 * without losing the local user's focus or selection, and marks the cells other users focus or
 * edit. CollaborativeRefresh runs its work through InvokeOnMainThread under
 * CollaborationManager.MppLocker. It saves the selection as indices, refills and refreshes the
 * view, then restores selection and focus onto the rebuilt rows. Finally it reapplies the last
 * remote focus models through UpdateFocusCells. UpdateFocusCells first clears everything it marked
 * before, so _focusedCells and _rowsInEdit hold only what is currently painted.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using CollaborationService.Shared.Models;
using AlveTra.GridControl;
using Velvario.MPPPCL.Mpp;
using AlveTra.Public_Functions;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using Color = AlveTra.PseudoDrawing.Color;

namespace AlveTra.Collaborative_Gantt_Chart {
  public class CollaborativeGanttChart : SGanttChart {
    /// <summary>
    /// Set by CollaborativeRefresh when the filtered task count differs from the file's task count.
    /// </summary>
    public bool IsFilterOrAutoFilterUsed;
    /// <summary>
    /// Must be assigned, or CollaborativeRefresh silently does nothing because of the
    /// null-conditional call.
    /// </summary>
    public Action<Action> InvokeOnMainThread;
    /// <summary>
    /// Cells and rows marked for other users; UpdateFocusCells resets and empties both lists on
    /// every call.
    /// </summary>
    private readonly List<TCell> _focusedCells = new List<TCell>();
    private readonly List<TRow> _rowsInEdit = new List<TRow>();
    private readonly object _locker = new object();
    /// <summary>
    /// Row indices count task rows first, then empty rows offset by TRows.Count, so one list covers
    /// both collections.
    /// </summary>
    private List<int> _selectedRows = new List<int>();
    private List<int> _selectedColumns = new List<int>();
    /// <summary>
    /// Kept so each refresh can repaint remote markers onto the refilled grid without a new server
    /// message.
    /// </summary>
    private IEnumerable<FocusCellModel> _latestFocusCellModel = new List<FocusCellModel>();

    /// <summary>
    /// While connected, the local fill is replaced by a request to the collaboration manager;
    /// CollaborativeRefresh does the real refill.
    /// </summary>
    public override void Fill(MPPFile mFile, string ViewName) {
      if (!CollaborationManager.Instance.Connected) {
        base.Fill(mFile, ViewName);
      } else {
        CollaborationManager.Instance.UpdateTaskOtherFields(true);
      }
    }

    public void CollaborativeRefresh(bool refreshEmptyRows = false, bool fill = false) {
      InvokeOnMainThread?.Invoke(() => {
        var mFile = Global.app.mFile;
        lock (CollaborationManager.MppLocker) {
          if (fill) {
            base.Fill(mFile, View.Name);
          }
          // Focus is captured as indices before the refill; a row missing from TRows is looked up
          // among the empty rows.
          var focusedCell = gridControl.FocusedCell;
          var cellIndex = -1;
          var rowIndex = -1;
          var isEmptyRow = false;
          var rowsCount = gridControl.TRows.Count;
          if (focusedCell != null) {
            cellIndex = focusedCell.PRow.Cells.IndexOf(focusedCell);
            rowIndex = focusedCell.PRow.ParentGrid.TRows.IndexOf(focusedCell.PRow);
            if (rowIndex == -1) {
              rowIndex = focusedCell.PRow.ParentGrid.TRowsEmpty.IndexOf(focusedCell.PRow);
              isEmptyRow = true;
            }
          }
          var highlight = gridControl.Highlight;
          SaveGridSelection();
          ClearGridSelection();
          // A hidden project summary task (UniqueID 0) is not counted. For example, 11 tasks
          // including a hidden summary give 10, and a filtered list of 10 leaves
          // IsFilterOrAutoFilterUsed false.
          var beginFillTasksCount = mFile.AllTasks.Count;
          if (!mFile.ProjectHeader.ShowProjectSummaryTask && mFile.TasksUniqueIDs.Contains(0))
            --beginFillTasksCount;
          View.Fill(mFile, "Collaborative Gantt Chart");
          View.AllTasks = View.AllFiltredTasks;
          IsFilterOrAutoFilterUsed = beginFillTasksCount != View.AllTasks.Count;
          RefreshScreen();
          // Rebuilds the empty rows as EmptyRowsCount null placeholders.
          if (refreshEmptyRows) {
            gridControl.TRowsEmpty = new TRowsCollection(gridControl, gridControl.TColumns);
            for (var i = 0; i < gridControl.EmptyRowsCount; i++) {
              gridControl.TRowsEmpty.Add(null);
            }
          }
          RestoreGridSelection();
          if (focusedCell != null) {
            // Task rows are found again by UniqueID, other visible rows by their old index, and
            // empty rows according to whether an edit just happened.
            if (focusedCell.PRow.Tag != null) {
              SetFocusedCell(focusedCell, cellIndex);
            } else if (!isEmptyRow) {
              gridControl.FocusedCell = (TCell)gridControl.TRows[rowIndex].Cells[cellIndex];
            } else {
              if (WasEditting) {
                gridControl.FocusedCell = (TCell)gridControl.TRowsEmpty[0].Cells[cellIndex];
              } else {
                // Keeps the focus at the same absolute position when rows appear or vanish. With
                // 10 rows before and 8 after, empty row 2 becomes empty row 4. With 13 after, the
                // index is -1, so TRows[12], the last task row, is used.
                var visibleRowsCount = gridControl.TRows.Count;
                var rowCountDiff = rowsCount - visibleRowsCount;
                var newFEmptyRowIndex = rowCountDiff + rowIndex;
                if (newFEmptyRowIndex >= 0) {
                  gridControl.FocusedCell = (TCell)gridControl.TRowsEmpty[newFEmptyRowIndex].Cells[cellIndex];
                } else {
                  gridControl.FocusedCell = (TCell)gridControl.TRows[visibleRowsCount + newFEmptyRowIndex].Cells[cellIndex];
                }
              }
            }
          }

          // KeyControl is true only while the cell is selected, the same pattern
          // RestoreGridSelection uses.
          gridControl.KeyControl = true;
          if (gridControl.FocusedCell != null) {
            gridControl.SelectCell(gridControl.FocusedCell);
          }

          gridControl.KeyControl = false;
          // No invalidation here; both controls are invalidated once after the lock is released.
          UpdateFocusCells(_latestFocusCellModel, false);
          gridControl.Highlight = highlight;
          ScrollRangeUpdate();
        }
        // The cursor stays as it is while an edit response is still awaited.
        WasEditting = false;
        if (!CollaborationManager.Instance.WaitEditResponse)
          Cursor = Cursors.Default;
        gridControl.Invalidate(true);
        ganttControl.Invalidate(true);
      });
    }

    private void ClearGridSelection() {
      gridControl.SelectAll(false);
    }

    /// <summary>
    /// Rows found in neither collection are dropped, as are unknown columns.
    /// </summary>
    private void SaveGridSelection() {
      _selectedRows.Clear();
      _selectedColumns.Clear();
      foreach (TRow row in gridControl.SelectedRows) {
        var index = gridControl.TRows.IndexOf(row);
        if (index < 0) {
          index = gridControl.TRowsEmpty.IndexOf(row);
          if (index >= 0) index += gridControl.TRows.Count;
        }
        if (index >= 0) _selectedRows.Add(index);
      }
      foreach (TColumn column in gridControl.SelectedColumns) {
        int index = gridControl.TColumns.IndexOf(column);
        if (index >= 0) _selectedColumns.Add(index);
      }
    }

    /// <summary>
    /// Indices past the refilled collections are skipped, so rows that disappeared lose their
    /// selection silently.
    /// </summary>
    private void RestoreGridSelection() {
      gridControl.KeyControl = true;
      foreach (var index in _selectedRows) {
        if (index < gridControl.TRows.Count) {
          gridControl.SelectRow(gridControl.TRows[index]);
        } else if (index >= gridControl.TRows.Count && index < gridControl.TRows.Count + gridControl.TRowsEmpty.Count) {
          gridControl.SelectRow(gridControl.TRowsEmpty[index - gridControl.TRows.Count]);
        }
      }
      foreach (var index in _selectedColumns) {
        if (index < gridControl.TColumns.Count) {
          gridControl.SelectColumn(gridControl.TColumns[index]);
        }
      }
      gridControl.KeyControl = false;
    }

    public bool WasEditting { get; set; }

    /// <summary>
    /// Looks for the row by task UniqueID and prefers the cell at the old column index if its field
    /// type still matches. Otherwise it takes the first cell with that field type. It stops at the
    /// first matching row even if no cell matches.
    /// </summary>
    private void SetFocusedCell(TCell focusedCell, int columnIndex = -1) {
      var uniqueId = ((Task)focusedCell.PRow.Tag).UniqueID;
      var fieldType = focusedCell.PColumn.FieldType;
      TCell cell = null;
      foreach (TRow row in gridControl.TRows) {
        if (((Task)row.Tag).UniqueID == uniqueId) {
          if (columnIndex >= 0 && columnIndex < row.Cells.Count && ((TCell)row.Cells[columnIndex]).PColumn.FieldType == fieldType) {
            cell = (TCell)row.Cells[columnIndex];
            break;
          }
          foreach (TCell cell1 in row.Cells) {
            if (cell1.PColumn.FieldType == fieldType) {
              cell = cell1;
              break;
            }
          }
          break;
        }
      }

      if (cell != null) {
        // The timestamp flag is off only while this programmatic focus change happens, then it is
        // turned back on.
        CollaborationManager.Instance.UseTimeStampFromSelectCell = false;
        gridControl.FocusedCell = cell;
        CollaborationManager.Instance.UseTimeStampFromSelectCell = true;
      }
    }

    private void RefreshScreen() {
      gridControl.RefreshItems(true);
      ganttControl.RefreshItems(true);
      gridControl.DefaultExpand();
    }

    /// <summary>
    /// Entries from the local user are ignored. A found cell gets the user's color and, if the user
    /// is online, their name as tooltip. An editing user whose cell is not found still has the
    /// whole row marked.
    /// </summary>
    public void UpdateFocusCells(IEnumerable<FocusCellModel> cells, bool toInvalidate = true) {
      var selfId = CollaborationManager.Instance.UserId;
      foreach (var focusedCell in _focusedCells) {
        focusedCell.CollaborationColor = Color.Transparent;
        focusedCell.PRow.ConcurentEditable = false;
        focusedCell.ConcurentEditable = false;
        focusedCell.TooltipInCollaborative = null;
      }
      foreach (var rowInEdit in _rowsInEdit) {
        rowInEdit.ConcurentEditable = false;
      }
      _rowsInEdit.Clear();
      _focusedCells.Clear();
      // Materialized once, so the enumeration is not repeated and the stored model is a stable
      // list.
      var focusCellModels = cells.ToList();
      foreach (var focusCellModel in focusCellModels) {
        if (focusCellModel.UserId != selfId) {
          var cell = FindCell(focusCellModel);
          if (cell != null) {
            cell.CollaborationColor = Color.FromArgb(focusCellModel.Color);
            if (CollaborationManager.Instance.OnlineUsers.ContainsKey(focusCellModel.UserId)) {
              cell.TooltipInCollaborative = CollaborationManager.Instance.OnlineUsers[focusCellModel.UserId].Name;
            }
            if (focusCellModel.InEdit) {
              cell.PRow.ConcurentEditable = true;
              cell.ConcurentEditable = true;
            }
            _focusedCells.Add(cell);
          } else if (focusCellModel.InEdit) {
            var row = FindRow(focusCellModel);
            if (row != null) {
              row.ConcurentEditable = true;
              _rowsInEdit.Add(row);
            }
          }
        }
      }
      _latestFocusCellModel = focusCellModels;
      if (toInvalidate)
        gridControl.Invalidate(true);
    }

    /// <summary>
    /// A TaskUniqueId of -1 addresses an empty row by EmptyRowIndex. An out-of-range index or no
    /// matching field type returns null.
    /// </summary>
    private TCell FindCell(FocusCellModel focusCellModel) {
      if (focusCellModel.TaskUniqueId != -1) {
        foreach (TRow row in gridControl.TRows) {
          if (((Velvario.MPPPCL.Mpp.Task)row.Tag).UniqueID == focusCellModel.TaskUniqueId) {
            foreach (TCell cell in row.Cells) {
              if (cell.PColumn.FieldType == focusCellModel.FieldType) {
                return cell;
              }
            }
            break;
          }
        }
      } else if (focusCellModel.EmptyRowIndex >= 0 && focusCellModel.EmptyRowIndex < gridControl.TRowsEmpty.Count) {
        foreach (TCell cell in gridControl.TRowsEmpty[focusCellModel.EmptyRowIndex].Cells) {
          if (cell.PColumn.FieldType == focusCellModel.FieldType) {
            return cell;
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Uses the same addressing as FindCell but returns the row, for edits whose cell's column is
    /// not shown.
    /// </summary>
    private TRow FindRow(FocusCellModel focusCellModel) {
      if (focusCellModel.TaskUniqueId != -1) {
        foreach (TRow row in gridControl.TRows) {
          if (((Velvario.MPPPCL.Mpp.Task)row.Tag).UniqueID == focusCellModel.TaskUniqueId) {
            return row;
          }
        }
      } else if (focusCellModel.EmptyRowIndex >= 0 && focusCellModel.EmptyRowIndex < gridControl.TRowsEmpty.Count) {
        return gridControl.TRowsEmpty[focusCellModel.EmptyRowIndex];
      }
      return null;
    }
  }
}

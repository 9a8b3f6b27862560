/*
 * Handles mouse and keyboard input for the grid. On a press, a hit test on the header band, the
 * leftmost column and the body decides what happens: a column, row or cell is selected, a resize
 * or move drag starts, the plus/minus box is toggled, a hyperlink is followed, or the editor opens
 * on a second click of the focused cell. Mouse up ends left-button drags, and for the right button
 * picks which context-menu callback to raise. OnKeyDown and OnKeyUp track KeyControl and KeyShift,
 * ProcessKey handles navigation and shortcuts, and OnKeyPress starts editing when ProcessKey has
 * flagged a character key. SaveSelection and RestoreSelection turn the selection into indices and
 * back, numbering empty rows after TRows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Velvario.MPPPCL;
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.Mpp;
using AlveTra.Main;
using AlveTra.PseudoInteractions;
using AlveTra.Numeric;
using AlveTra.PseudoDrawing;

namespace AlveTra.GridControl
{
    public partial class GridControl : AlveTra.Screens.UserControl, IDisposable
    {
        /// <summary>
        /// Handles a button press. The rest of the click is processed only when HideEditControl()
        /// returns true, and only the left and right buttons do anything. Left clicks hit-test in
        /// three zones: the header band, the leftmost row-header column and the body. Right clicks
        /// only make sure the item under the pointer is selected, leaving any existing selection
        /// that already contains it. The menu itself is raised later in OnMouseUp.
        /// </summary>
        public void OnMouseDown(MouseEventArgs e)
        {
            // KeyControl can still be true although Ctrl is no longer held, according to
            // ModifierKeys. In that case it is cleared, and the screen refreshed, before any
            // selection call below reads it.
            if ((ModifierKeys & Keys.Control) != Keys.Control && KeyControl)
            {
                KeyControl = false;
                ScreenControlParent.RefreshScreen(ShouldRefreshScreen: true);
            }

            Focus();

            // If this returns false, the press has only taken focus and nothing else happens.
            if (HideEditControl())
            {
                if (e.Button == MouseButtons.Left)
                {
                    // The comparison is inclusive, so a press exactly at Y == TColumns.Height
                    // counts as the header. OnMouseUp uses a strict comparison at the same
                    // boundary.
                    if (e.Y <= TColumns.Height)
                    {
                        // Clearing SelectedFirstRow turns off the Shift+Up/Down row extension in
                        // ProcessKey, which needs it to be non-null.
                        SelectedFirstRow = null;
                        // GetColumnAction classifies the X position within the header, and the
                        // switch maps each class to a selection or to the start of a drag. Actions
                        // not listed are ignored.
                        ColumnAction action = GetColumnAction(e.X);
                        int col = GetColumnAt(e.X);

                        switch (action)
                        {
                            case ColumnAction.Down:
                                SelectColumn(TColumns[col]);
                                break;
                            case ColumnAction.Cross:
                                SelectAll(true);
                                break;
                            case ColumnAction.Move:
                                CStartMove(e.X);
                                break;
                            case ColumnAction.Resize:
                                CStartResize(e.X);
                                break;
                            // Show starts a column resize, exactly as Resize does.
                            case ColumnAction.Show:
                                CStartResize(e.X);
                                break;
                            default:
                                break;
                        }
                    }
                    else
                    {
                        // row is an index into TRows, or -1 when the Y position lies below the
                        // filled rows.
                        SelectedFirstRow = null;
                        int row = GetRowAt(e.Y);
                        // The test is strict: X == TColumns[0].Width counts as body for a left
                        // click, but as row header for a right click.
                        if (e.X < TColumns[0].Width)
                        {
                            // GetRowAction classifies the Y position in the row-header column.
                            // Show selects the row, Resize and Move start row drags, and any other
                            // value does nothing.
                            ColumnAction action = GetRowAction(e.Y);
                            switch (action)
                            {
                                case ColumnAction.Show:
                                    {
                                        if (row != -1 && row < TRows.Count)
                                        {
                                            // Setting SelectedFirstRow together with CurrentRow is
                                            // what makes Shift+Up/Down in ProcessKey extend a row
                                            // range. ProcessKey reads CurrentRow.Cells[1] whenever
                                            // SelectedFirstRow is non-null, so both must be set
                                            // together.
                                            SelectRow(SelectedFirstRow = TRows[row]);
                                            CurrentRow = TRows[row];
                                            // On iOS the parent is told the pressed Y position so
                                            // it can move its highlight.
                                            if (Global.Platform == Platform.IOS)
                                            {
                                                ScreenControlParent.RaiseHighlightMousePositionChanged(this, e.Y);
                                            }
                                        }
                                        else
                                        {
                                            // When the Y position lies past the filled rows, the
                                            // click falls back to the placeholder rows in
                                            // TRowsEmpty. These are indexed separately from TRows,
                                            // so index 0 is the first empty row.
                                            row = GetEmptyRowAt(e.Y);		// after shift+ctrl+down 
                                            if (row != -1 &&
                                                row < TRowsEmpty.Count)
                                            {
                                                SelectRow(SelectedFirstRow = TRowsEmpty[row]);
                                                CurrentRow = TRowsEmpty[row];
                                            }
                                        }
                                        break;
                                    }
                                case ColumnAction.Resize:
                                    RStartResize(e.Y);
                                    break;
                                case ColumnAction.Move:
                                    RStartMove(e.Y);
                                    break;
                            }
                        }
                        else
                        {
                            // Body click. row still indexes TRows here, and the empty-row branch
                            // further down handles -1.
                            SelectedFirstRow = null;
                            if (row != -1)
                            {
                                int column = GetColumnAt(e.X);
                                if (column != -1)
                                {
                                    // restoreFocusedCell, once set, skips the hyperlink, selection
                                    // and edit handling below for this click. plusMinusPressed
                                    // stops the same click from also opening the editor.
                                    bool restoreFocusedCell = false;
                                    bool plusMinusPressed = false;
                                    TRow clickedRow = TRows[row];
                                    TCell clickedCell = (TCell)clickedRow.Cells[column];

                                    // The box is hit-tested only when both the row and the cell
                                    // show one.
                                    if (clickedRow.HasPlusMinus && clickedCell.ShowPlusMinus)
                                    {
                                        // The plus/minus box is 14 pixels wide, and its right edge
                                        // sits at the cell start plus the row indent. When names
                                        // are not indented, that offset is one IndentStep. With the
                                        // cell starting at X 100 and an indent of 28, the box spans
                                        // X 114 to 128 and Y start+2 to start+14.
                                        int left = (mFile.ProjectHeader.IndentName) ? TRows[row].Indent : TRow.IndentStep;
                                        Point Location = GetCellStart(e.X, e.Y);

                                        int SelectedRectLocationXMaxAvailablePosition = Location.X + left;
                                        int SelectedRectLocationXMinAvailablePosition = Location.X - 14 + left;
                                        int SelectedRectLocationYMinAvailablePosition = Location.Y + 2;
                                        int SelectedRectLocationYMaxAvailablePosition = Location.Y + 14;

                                        // All four bounds are inclusive. In the example above, X
                                        // 114 and X 128 both hit the box, and so does any Y from
                                        // start+2 to start+14.
                                        if (e.X <= SelectedRectLocationXMaxAvailablePosition &&
                                            e.X >= SelectedRectLocationXMinAvailablePosition &&
                                            e.Y >= SelectedRectLocationYMinAvailablePosition &&     // + 2 because of margins of 2 pixel 
                                            e.Y <= SelectedRectLocationYMaxAvailablePosition)
                                        {
                                            // The toggle runs only when the parent allows
                                            // collapsing or expanding, or when IsGroup() is true.
                                            // Otherwise the click falls through to normal cell
                                            // handling.
                                            if (ScreenControlParent.CanCollapse ||
                                                ScreenControlParent.CanExpand ||
                                                IsGroup())
                                            {
                                                plusMinusPressed = true;
                                                // A row that still has to load its subproject loads
                                                // it instead of expanding, with the wait cursor
                                                // shown while LoadSubproject runs. The code expects
                                                // Tag to hold a Task on such rows. Setting
                                                // restoreFocusedCell skips the rest of the click
                                                // handling.
                                                if (clickedRow.MustLoadSubProject) 
                                                {
                                                    Cursor = Cursors.WaitCursor;
                                                    Task task = (Task)clickedRow.Tag;
                                                    ScreenControlParent.LoadSubproject(task);
                                                    restoreFocusedCell = true;
                                                    Cursor = Cursors.Default;
                                                }
                                                else
                                                {
                                                    // Which event is raised depends on the row's current
                                                    // Expanded state. The grid itself does not change
                                                    // Expanded here.
                                                    if (clickedRow.Expanded)
                                                        RaiseBeforeCollapse(row, clickedRow);
                                                    else
                                                    {
                                                        RaiseBeforeExpand(row, clickedRow);
                                                        var task = clickedRow.Tag;
                                                        // After raising the expand event, an ungrouped view
                                                        // whose row holds a Task marks restoreFocusedCell,
                                                        // if the parent can fill its controls again. The
                                                        // cell selection just below still runs.
                                                        if (ScreenControlParent.CanFillControlsAgain)
                                                            if (task != null && task is Task && mView.Group.IsNoGroup)
                                                            {
                                                                restoreFocusedCell = true;
                                                            }
                                                    }
                                                    // The cell is re-read through TRows at the same
                                                    // index, so if the raised events changed TRows, the
                                                    // selected cell is whatever now sits at that
                                                    // position.
                                                    SelectCell((TCell)TRows[row].Cells[column]);
                                                }
                                            }
                                        }
                                    }

                                    if (!restoreFocusedCell)
                                    {
                                        // clickedRow is re-read from TRows for the same reason,
                                        // and may differ from the row first hit if the expand or
                                        // collapse events changed the list.
                                        clickedRow = TRows[row];

                                        // A cell takes part in hyperlink handling when it has a
                                        // link attached (HasHyperlink) or when its own text is a
                                        // link (isHyperlink).
                                        if (((TCell)clickedRow.Cells[column]).HasHyperlink ||
                                            ((TCell)clickedRow.Cells[column]).isHyperlink)
                                        {
                                            // The click is turned into cell-relative coordinates
                                            // for OverHyperlink. For example, a press at (150, 60)
                                            // in a cell starting at (100, 40) gives (50, 20).
                                            Point cellLocation = GetCellStart(e.X, e.Y);
                                            cellLocation.X = e.X - cellLocation.X;//change to control
                                            cellLocation.Y = e.Y - cellLocation.Y;

                                            clickedCell = (TCell)clickedRow.Cells[column];
                                            bool isOverHyperlink = clickedCell.OverHyperlink(cellLocation);
                                            string hyperlink = "";
                                            // An indicator cell follows its link on a click
                                            // anywhere in the cell, not only over the link area.
                                            if (isOverHyperlink ||
                                                clickedCell.isIndicator)
                                            {
                                                if (clickedRow.Tag is Task)
                                                {
                                                    Task task = clickedRow.Tag as Task;
                                                    // If both flags are set, the cell text wins, because
                                                    // it is assigned second and overwrites
                                                    // HyperlinkHref.
                                                    if (((TCell)clickedRow.Cells[column]).HasHyperlink)
                                                    {
                                                        hyperlink = task.HyperlinkHref;
                                                    }
                                                    if (((TCell)clickedRow.Cells[column]).isHyperlink)
                                                    {
                                                        hyperlink = ((TCell)clickedRow.Cells[column]).Text;
                                                    }
                                                    // Whether to warn depends on the address that is
                                                    // followed, and the warning text shows that
                                                    // address in place of $URL$.
                                                    if (MPPFile.IsDangerousLink(hyperlink))
                                                    {
                                                        // The link is followed only on an explicit yes. If
                                                        // no dialog delegate is attached, the result is null
                                                        // and the link is not followed.
                                                        bool? result = ShowYesNoMessageBox?.Invoke(msgHyperlinkWarning.Replace("$URL$", hyperlink), Global.ProductName);
                                                        if (result.HasValue && result.Value == true)
                                                        {
                                                            FollowLink(hyperlink);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        FollowLink(hyperlink);
                                                    }
                                                }

                                                // Resource rows follow the same rules as task rows,
                                                // reading the href from the Resource.
                                                if (clickedRow.Tag is Resource)
                                                {
                                                    Resource resource = clickedRow.Tag as Resource;
                                                    if (((TCell)clickedRow.Cells[column]).HasHyperlink)
                                                    {
                                                        // As for tasks, isHyperlink is checked second, so
                                                        // the cell text overrides the resource's
                                                        // HyperlinkHref when both flags are set.
                                                        hyperlink = resource.HyperlinkHref;
                                                    }
                                                    if (((TCell)clickedRow.Cells[column]).isHyperlink)
                                                    {
                                                        hyperlink = ((TCell)clickedRow.Cells[column]).Text;
                                                    }
                                                    if (MPPFile.IsDangerousLink(hyperlink))
                                                    {
                                                        bool? result = ShowYesNoMessageBox?.Invoke(msgHyperlinkWarning.Replace("$URL$", hyperlink), Global.ProductName);
                                                        if (result.HasValue && result.Value == true)
                                                        {
                                                            FollowLink(hyperlink);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        FollowLink(hyperlink);
                                                    }
                                                }
                                            }
                                        }

                                        // A click on the cell that is already focused counts as an
                                        // edit click. The checks further down decide whether the
                                        // editor actually opens.
                                        bool isEditClick = false;
                                        TCell cell = (TCell)clickedRow.Cells[column];
                                        if (FocusedCell == cell)
                                        {
                                            isEditClick = true;
                                        }

                                        // With the SizeWE cursor showing in HPPMode, the press
                                        // starts an outline drag on the cell. OnMouseUp finishes
                                        // it through CellEndOutline.
                                        if (Cursor == PseudoInteractions.Cursors.SizeWE &&
                                            Global.HPPMode == true)
                                        {
                                            // start outlining
                                            CellStartOutline(e.Location, cell);
                                            // An existing multi-selection is kept when the clicked
                                            // cell or its row is already part of it. Otherwise it
                                            // is replaced by the clicked cell alone.
                                            if ((SelectedCells.Count > 1 || SelectedRows.Count > 1))
                                            {
                                                if (!SelectedCells.Contains(cell) && !SelectedRows.Contains(TRows[row]))
                                                {
                                                    // This re-reads the same cell that cell already
                                                    // refers to, through TRows[row].
                                                    SelectCell(SelectedFirstCell = (TCell)TRows[row].Cells[column]);
                                                }
                                            }
                                            else
                                            {
                                                SelectCell(SelectedFirstCell = cell);
                                            }
                                        }
                                        else
                                        {
                                            // On iOS the hover highlight is cleared, both locally
                                            // (-1) and in the parent, before the cell is selected.
                                            if (Global.Platform == Platform.IOS)
                                            {
                                                Highlight = -1;
                                                ScreenControlParent.RaiseHighlightMousePositionChanged(this, -1);
                                            }
                                            // SelectedFirstCell is the anchor of the current
                                            // press. OnMouseUp resets it to null, and the Home key
                                            // reads it while it is set.
                                            SelectCell(SelectedFirstCell = cell);
                                        }

                                        // An outline drag never opens the editor on the same
                                        // press.
                                        if (OutliningCell == true)
                                        {
                                            isEditClick = false;
                                        }

                                        // The editor opens only on a single click (e.Clicks == 1)
                                        // of the already focused cell, in an editable view, when
                                        // the press was not on the plus/minus box. (char)0 passes
                                        // no typed character, unlike OnKeyPress. The early return
                                        // is taken only when an editor was actually created.
                                        if (isEditClick == true &&
                                            IsEditable() &&
                                            e.Clicks == 1 && !plusMinusPressed)
                                        {
                                            ShowEditControl(FocusedCell, (char)0);
                                            if (EditControl != null)
                                            {
                                                EditControl.Focus();
                                                // _wasEnteredByMouse records that editing began from
                                                // the mouse. OnKeyPress sets it to false when the
                                                // editor is reached by typing.
                                                _wasEnteredByMouse = true;
                                                return;
                                            }
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The press is below the filled rows, so it hits an empty row.
                                // column > 0 leaves out the row-header column, index 0.
                                row = GetEmptyRowAt(e.Y);
                                int column = GetColumnAt(e.X);

                                if (row >= 0 && column > 0 && row < TRowsEmpty.Count)
                                {
                                    bool isEditClick = false;
                                    if (FocusedCell == (TCell)TRowsEmpty[row].Cells[column])
                                    {
                                        isEditClick = true;
                                    }
                                    SelectCell(SelectedFirstCell = (TCell)TRowsEmpty[row].Cells[column]);
                                    if (isEditClick == true &&
                                        IsEditable() &&
                                        e.Clicks == 1)
                                    {
                                        ShowEditControl(FocusedCell, (char)0);
                                        if (EditControl != null)
                                        {
                                            EditControl.Focus();
                                            _wasEnteredByMouse = true;
                                            return;
                                        }
                                    }
                                }
                                else if (row < 0 && column > 0) // empty task(R4.5)
                                {
                                    bool isEditClick = false;
                                    if (FocusedCell == (TCell)TRowsEmpty[0].Cells[column])
                                    {
                                        isEditClick = true;
                                    }
                                    SelectCell(SelectedFirstCell = (TCell)TRowsEmpty[0].Cells[column]);
                                    if (isEditClick == true &&
                                        IsEditable() &&
                                        e.Clicks == 1)
                                    {
                                        ShowEditControl(FocusedCell, (char)0);
                                        if (EditControl != null)
                                        {
                                            EditControl.Focus();
                                            _wasEnteredByMouse = true;
                                            return;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else if (e.Button == MouseButtons.Right)
                {
                    // A right click in the header is ignored on risk screens. Column 0 selects
                    // everything, and any other column is selected only if it is not already, so a
                    // right click inside a column selection keeps it.
                    if (e.Y <= TColumns.Height)
                    {
                        if (mView != null && mView.ScreenType == ScreenTypes.Risk)
                        {
                            return;
                        }

                        int column = GetColumnAt(e.X);
                        if (column != -1)
                        {
                            if (column == 0)
                            {
                                SelectAll(true);
                            }
                            else
                            {
                                if (!TColumns[column].Selected)
                                {
                                    SelectColumn(TColumns[column]);
                                }
                            }
                        }
                    }
                    else
                    {
                        int row = GetRowAt(e.Y);
                        // The comparison is inclusive here, unlike the left-click test at the same
                        // boundary.
                        if (e.X <= TColumns[0].Width)
                        {
                            if (row != -1)
                            {
                                if (!TRows[row].Selected)
                                {
                                    SelectRow(TRows[row]);
                                }
                            }
                            else
                            {
                                // No count check is made here, so this relies on GetEmptyRowAt
                                // returning either -1 or an index inside TRowsEmpty.
                                row = GetEmptyRowAt(e.Y);
                                if (row != -1 && !TRowsEmpty[row].Selected)
                                {
                                    SelectRow(TRowsEmpty[row]);
                                }
                            }
                        }
                        else
                        {
                            if (row != -1)
                            {
                                int column = GetColumnAt(e.X);
                                if (column != -1)
                                {
                                    // The highlight is cleared only when the press lands on a real
                                    // column. A cell that is already selected keeps the current
                                    // selection, so the context menu can act on all of it.
                                    Highlight = -1;
                                    TCell clickedCell = (TCell)TRows[row].Cells[column];
                                    if (!clickedCell.Selected)
                                    {
                                        SelectCell(SelectedFirstCell = clickedCell);
                                    }
                                }
                            }
                            else
                            {
                                row = GetEmptyRowAt(e.Y);
                                int column = GetColumnAt(e.X);
                                // This also relies on GetEmptyRowAt returning -1 or a valid
                                // TRowsEmpty index, since only -1 is checked.
                                if (column != -1 && row != -1)
                                {
                                    Highlight = -1;
                                    if (!((TCell)TRowsEmpty[row].Cells[column]).Selected)
                                    {
                                        SelectCell(SelectedFirstCell = (TCell)TRowsEmpty[row].Cells[column]);
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The row that Shift+Up/Down extends from. It is set by left clicks in the row-header
        /// column and moved by SetCurrentRowAndSelect.
        /// </summary>
        public TRow CurrentRow { get; set; }

        /// <summary>
        /// True when any selected column is fixed. OnMouseUp treats this as a whole-table selection
        /// and shows the tables menu.
        /// </summary>
        bool IsAllSelected()
        {
            return SelectedColumns.Any(delegate (object c)
            {
                return ((TColumn)c).Fixed == true;
            });
        }

        /// <summary>
        /// True when every non-fixed column is in SelectedColumns. With no non-fixed columns, All
        /// over an empty sequence makes it true.
        /// </summary>
        public bool AllNonFixedColumnsSelected
        {
            get
            {
                return TColumns.Where(delegate (TColumn c)
                {
                    return c.Fixed == false;		// for non-fixed columns only
                })
                .All(delegate (TColumn column)
                {
                    return SelectedColumns.Contains(column);
                });
            }
        }

        internal bool IsInEdit()
        {
            return this.EditControl != null;
        }

        /// <summary>
        /// Ends a press. SelectedFirstCell is cleared on every button, so the anchor lasts only for
        /// one press. The right button chooses a context menu from where the pointer is and what is
        /// selected. The left button ends whichever drags are active.
        /// </summary>
        public void OnMouseUp(MouseEventArgs e)
        {
            SelectedFirstCell = null;

            if (e.Button == MouseButtons.Right)
            {
                if (mFile != null)
                {
                    // Once the selection counts as the whole table, the tables menu is shown
                    // wherever the pointer is.
                    if (IsAllSelected() || AllNonFixedColumnsSelected)
                    {
                        ShowContextMenuTables?.Invoke();
                        return;
                    }
                    // The comparison is strict here, while OnMouseDown uses <=. A release exactly
                    // at Y == TColumns.Height therefore goes to the body branch.
                    if (e.Y < TColumns.Height)
                    {
                        // Columns right click
                        if (e.X > TColumns[0].Width)
                        {
                            // A release outside every column (ColumnAction.Out) shows no menu, and
                            // risk screens show no column menu.
                            if (GetColumnAction(e.X) != ColumnAction.Out)
                            {
                                if (mView != null && mView.ScreenType == ScreenTypes.Risk)
                                {
                                    return;
                                }

                                if (ShowContextMenuColumns != null) 
                                    ShowContextMenuColumns();
                            }
                        }
                        else
                        {
                            // A right click over the row-header part of the header band shows the
                            // tables menu.
                            if (ShowContextMenuTables != null)
                                ShowContextMenuTables();
                        }
                        return;
                    }
                    else
                    {
                        // In the body, a release outside the columns shows nothing. On risk
                        // screens, the grid whose parent is named "panelGridUnassigned" and column
                        // 2 of any grid show no menu.
                        if (GetColumnAction(e.X) != ColumnAction.Out)
                        {
                            if (mView != null && mView.ScreenType == ScreenTypes.Risk)
                            {
                                if (Parent.Name == "panelGridUnassigned"
                                || GetColumnAt(e.X) == 2)
                                {
                                    return;
                                }
                            }

                            // row can be -1 here, and it is passed to the menu callbacks
                            // unchanged.
                            int row = GetRowAt(e.Y);
                            if (e.X > TColumns[0].Width)
                            {
                                // Timephased work and cost screens show the assignment-cell menu
                                // and skip the bit matrix.
                                if (mView.ScreenType == ScreenTypes.TimephasedWork ||
                                    mView.ScreenType == ScreenTypes.TimephasedCost)
                                {
                                    if (ShowContextMenuAssignmentCell != null)
                                        ShowContextMenuAssignmentCell(row);
                                }
                                else
                                {
                                    // The clicked row is stored in m_SelectedCellsBitMatrix for
                                    // DeleteItem_Click to use later.
                                    SetRowsInBitMatrix(e, row);

                                    if (mView.ItemsType == ClassType.Task)
                                    {
                                        if (ShowContextMenuTaskCell != null)
                                            ShowContextMenuTaskCell(row);
                                    }
                                    else if (mView.ItemsType == ClassType.Resource)
                                    {
                                        if (ShowContextMenuResourceCell != null)
                                            ShowContextMenuResourceCell(row);
                                    }
                                }
                            }

                            // After the cell menu, or after a click in the row-header column, the
                            // row menu is also raised when any rows are selected. A body click can
                            // therefore raise both menus.
                            if (SelectedRows.Count == 0) return;
                            if (mView.ItemsType == ClassType.Task)
                            {
                                if (ShowContextMenuTaskRow != null)
                                    ShowContextMenuTaskRow(row);
                            }
                            else if (mView.ItemsType == ClassType.Resource)
                            {
                                if (ShowContextMenuResourceRow != null)
                                    ShowContextMenuResourceRow(row);
                            }
                        }
                        return;
                    }
                }
            }
            else if (e.Button == MouseButtons.Left)
            {
                // Each drag flag is checked on its own, so every active drag is ended on the same
                // release.
                if (Resizing)
                    CEndResize();
                if (ResizingRows)
                    REndResize();
                if (MovingColumn)
                    CEndMove();
                if (MovingRow)
                    REndMove();
                if (OutliningCell)
                {
                    CellEndOutline(e.Location);
                }
            }
        }

        /// <summary>
        /// Rebuilds the matrix on every right click, with one matrix row per filled and empty row
        /// and one column per grid column, and marks only the clicked row. Empty rows come after
        /// TRows: with 10 filled rows, a click on empty row 2 marks matrix row 12. If no row is
        /// found at all, the matrix stays all clear.
        /// </summary>
        void SetRowsInBitMatrix(MouseEventArgs e, int row)
        {
            m_SelectedCellsBitMatrix = new BitMatrix(TRows.Count + TRowsEmpty.Count, TColumns.Count);
            if (row < 0) // empty task clicked
            {
                row = GetEmptyRowAt(e.Y);
                if (row >= 0)
                {
                    row += TRows.Count;
                }
            }
            if (row >= 0)
            {
                m_SelectedCellsBitMatrix.SetRow(row, true);
            }
        }

        /// <summary>
        /// Deletes using the matrix from the last right click, not the current selection.
        /// </summary>
        private void DeleteItem_Click(object sender, EventArgs e)
        {
            DeleteUsingDeleteManager(m_SelectedCellsBitMatrix);
        }

        /// <summary>
        /// Leaving the control ends a column resize by snapping to whichever of start and end is
        /// nearer to pos, with ties going to end. For example, pos 130, start 100 and end 150 gives
        /// distances 30 and 20, so end is used. A parent highlight is cleared and the cursor reset.
        /// </summary>
        protected override void OnMouseLeave(EventArgs e)
        {
            if (Resizing)
            {
                int normalized_column = Math.Abs(pos - start) < Math.Abs(pos - end) ? start : end;
                CResize(normalized_column);
            }

            if (ResizingRows)
            {
                RResize(-1);
            }
            if (this.Highlight >= 0)
            {
                ScreenControlParent.RaiseHighlightMousePositionChanged(this, -1);
            }

            Cursor = PseudoInteractions.Cursors.Default;
        }

        /// <summary>
        /// KeyControl and KeyShift mirror the modifiers of the last key pressed. OnKeyUp clears
        /// both on any key release, not only on a modifier.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            KeyControl = e.Control;
            KeyShift = e.Shift;
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            KeyControl = false;
            KeyShift = false;
        }

        /// <summary>
        /// Acts only when the preceding ProcessKey marked the key as a character key, and only for
        /// printable characters (code 32 or above), so Tab, Enter and Backspace never start
        /// editing. In an editable view with no editor, one is opened and seeded with the typed
        /// character. An editor that exists but lacks focus is focused, and the focused cell is
        /// selected again.
        /// </summary>
        public void OnKeyPress(KeyPressEventArgs e)
        {
            if (characterKey == true && e.KeyChar >= 32)
            {
                if (IsEditable() && EditControl == null)
                {
                    ShowEditControl(FocusedCell, e.KeyChar);
                }
                if (EditControl != null &&
                    !EditControl.Focused)
                {
                    EditControl.Focus();
                    _wasEnteredByMouse = false;
                    SelectCell(FocusedCell);
                }
            }
        }

        /// <summary>
        /// Interprets one key, with modifiers, and returns whether it was handled. The steps run in
        /// order: selection shortcuts, then navigation when KeyControl is false, then
        /// Ctrl+Home/End, then other shortcuts. Earlier steps strip Shift or Control from keyData,
        /// which changes what later steps see.
        /// </summary>
        public bool ProcessKey(Keys keyData)
        {
            bool Handled = false;

            // characterKey is reset on every key, and only the default navigation branch sets it
            // again.
            characterKey = false;

            /** Select special */
            switch (keyData)
            {
                // Shift+Space returns at once. Ctrl+Space and Ctrl+Shift+Space go on to the later
                // checks, and Ctrl+Shift+Space leaves Handled false.
                case (Keys.Space | Keys.Shift):
                    SelectRows(true);
                    Handled = true;
                    return true;
                case (Keys.Space | Keys.Control):
                    SelectColumns(true);
                    Handled = true;
                    break;
                case (Keys.Space | Keys.Control | Keys.Shift):
                    SelectAll(true);
                    break;
            }

            /** Navigation */
            if (!KeyControl)
            {
                // Shift is moved out of keyData into KeyShift, so that Shift+Right matches case
                // Keys.Right below. KeyShift is only set here, never cleared.
                if ((keyData & Keys.Shift) == Keys.Shift)
                {
                    KeyShift = true;
                    keyData &= ~Keys.Shift;
                }

                // With columns selected, Shift+Left/Right extends the column selection from
                // lastSelectedColumn instead of moving the cell.
                bool Selected = (SelectedColumns.Count > 0);

                if (FocusedCell != null)
                {
                    TCell FocusableCell = null;

                    switch (keyData)
                    {
                        // Tab sets the focus flags directly and reports the key as not handled.
                        // FocusableCell stays set, so the shared block below still selects the
                        // cell and scrolls it into view.
                        case Keys.Tab:
                            Focus();
                            if (FocusedCell != null)
                            {
                                FocusableCell = NextCell(FocusedCell, true);
                                if (FocusableCell != null)
                                {
                                    FocusedCell.Focused = false;
                                    FocusedCell = FocusableCell;
                                    FocusedCell.Focused = true;
                                }
                            }
                            Handled = false;
                            break;
                        case Keys.Right:
                            Focus();
                            SelectedFirstRow = null;
                            // FocusedCell is saved and restored around SelectColumn, and
                            // FocusableCell is nulled so the shared block below does nothing for
                            // this key.
                            if (KeyShift && Selected && lastSelectedColumn != null)
                            {
                                TCell tmpFocusedCell = FocusedCell;

                                TColumn FocusableColumn = NextColumn(lastSelectedColumn);
                                if (FocusableColumn != null)
                                {
                                    SelectColumn(FocusableColumn);
                                    EnsureVisible(FocusableColumn);
                                }
                                FocusedCell = tmpFocusedCell;
                                FocusableCell = null;
                            }
                            else
                            {
                                // The next cell is selected here and, through FocusableCell,
                                // selected again by the shared block, which first hides the
                                // editor.
                                FocusableCell = NextCell(FocusedCell, false);
                                if (FocusableCell != null)
                                {
                                    SelectCell(FocusableCell);
                                }
                            }
                            Handled = true;
                            break;
                        case Keys.Left:
                            Focus();
                            if (KeyShift && Selected && lastSelectedColumn != null)
                            {
                                TCell tmpFocusedCell = FocusedCell;

                                TColumn FocusableColumn = PreviousColumn(lastSelectedColumn);
                                if (FocusableColumn != null)
                                {
                                    SelectColumn(FocusableColumn);
                                    EnsureVisible(FocusableColumn);
                                }
                                FocusedCell = tmpFocusedCell;
                                FocusableCell = null;
                            }
                            else
                            {
                                FocusableCell = PreviousCell(FocusedCell, false);
                                if (FocusableCell != null)
                                {
                                    SelectCell(FocusableCell);
                                }
                            }
                            Handled = true;
                            break;
                        case Keys.Up:
                            Focus();
                            // After a row-header click, Shift+Up moves CurrentRow and extends the
                            // row selection, reading cell 1 of CurrentRow. Handled stays false on
                            // this path, and FocusableCell stays null.
                            if (SelectedFirstRow != null && KeyShift)
                            {
                                TCell cell2 = PreviousRow((TCell)CurrentRow.Cells[1]);

                                if (cell2 != null)
                                {
                                    SetCurrentRowAndSelect(cell2);
                                    EnsureVisible(cell2);
                                }
                            }
                            else
                            {
                                FocusableCell = PreviousRow(FocusedCell);
                                if (FocusableCell != null)
                                {
                                    SelectCell(FocusableCell);
                                }
                                Handled = true;
                            }
                            break;
                        case Keys.Down:
                            Focus();
                            if (SelectedFirstRow != null && KeyShift)
                            {
                                // This is the downward counterpart of the Shift+Up row extension,
                                // with the same reliance on CurrentRow.
                                TCell cell2 = NextRow((TCell)CurrentRow.Cells[1]);

                                if (cell2 != null)
                                {
                                    SetCurrentRowAndSelect(cell2);
                                    EnsureVisible(cell2);
                                }
                            }
                            else
                            {

                                FocusableCell = NextRow(FocusedCell);
                                if (FocusableCell != null)
                                {
                                    SelectCell(FocusableCell);
                                }
                                Handled = true;
                            }
                            break;
                        // Page Down measures from the top of the focused row, whether filled or
                        // empty, to the bottom of the control less any horizontal scrollbar. It
                        // then moves down while the summed row heights stay below that page
                        // height.
                        case Keys.Next:
                            {
                                TCell oldFocusedCell = FocusedCell;
                                FocusableCell = FocusedCell;
                                int focusableRow = TRows.IndexOf(FocusableCell.PRow);
                                int Start;
                                if (focusableRow >= 0)
                                {
                                    Start = GetRowStart(focusableRow);
                                }
                                else
                                {
                                    focusableRow = TRowsEmpty.IndexOf(FocusableCell.PRow);
                                    Start = GetEmptyRowStart(focusableRow);
                                }
                                int pageHeight = Height - (hScrollBar.Visible ? hScrollBar.Height : 0) - Start;

                                int TotalHeight = 0;
                                // With 20-pixel rows and a page height of 100, the sum reaches 80
                                // after four rows. 80 + 20 is not below 100, so the walk stops
                                // four rows down.
                                while (FocusableCell != null && (TotalHeight + FocusableCell.PRow.Height) < pageHeight)
                                {
                                    TotalHeight += FocusableCell.PRow.Height;
                                    oldFocusedCell = FocusableCell;
                                    FocusableCell = NextRow(FocusableCell);
                                }
                                // If the walk runs past the last row, the last row reached is used
                                // and no page scroll is done.
                                if (FocusableCell == null)
                                    FocusableCell = oldFocusedCell;
                                else
                                    EnsureVisibleForPage(FocusableCell.PRow);
                                Handled = true;
                                break;
                            }
                        case Keys.Prior:
                            {
                                TCell oldFocusedCell = FocusedCell;
                                FocusableCell = FocusedCell;
                                // Page Up measures from the header bottom, not from the focused
                                // row, so the page is the full body height. Scrolling is left to
                                // EnsureVisible in the shared block.
                                int Start = TColumns[0].Height;
                                int pageHeight = Height - (hScrollBar.Visible ? hScrollBar.Height : 0) - Start;

                                int TotalHeight = 0;
                                while (FocusableCell != null && (TotalHeight + FocusableCell.PRow.Height) < pageHeight)
                                {
                                    TotalHeight += FocusableCell.PRow.Height;
                                    oldFocusedCell = FocusableCell;
                                    FocusableCell = PreviousRow(FocusableCell);
                                }
                                if (FocusableCell == null)
                                    FocusableCell = oldFocusedCell;
                                Handled = true;
                                break;
                            }
                        case Keys.Home:
                            {
                                // lastCell remembers the last non-fixed cell passed. If the
                                // starting cell is itself in a fixed column, the loop never runs
                                // and the focused cell is kept.
                                TCell lastCell = FocusedCell;
                                // Home walks left from the anchor cell of the current press,
                                // SelectedFirstCell, or else from the focused cell, and stops
                                // before the first fixed column.
                                FocusableCell = SelectedFirstCell ?? FocusedCell;
                                while (FocusableCell != null && !FocusableCell.PColumn.Fixed)
                                {
                                    lastCell = FocusableCell;
                                    FocusableCell = PreviousCell(FocusableCell, false);
                                }
                                FocusableCell = lastCell;
                                Handled = true;
                                break;
                            }
                        case Keys.End:
                            {
                                // End walks right until it meets a fixed column or reaches the end
                                // of the row, and stops on the last cell before that.
                                TCell lastCell = FocusedCell;
                                FocusableCell = FocusedCell;

                                while (FocusableCell != null && !FocusableCell.PColumn.Fixed)
                                {
                                    lastCell = FocusableCell;
                                    FocusableCell = NextCell(FocusableCell, false);
                                }
                                FocusableCell = lastCell;
                                Handled = true;
                                break;
                            }
                        // Delete removes items only when no cell is being edited and the active
                        // view is editable. Handled stays false.
                        case Keys.Delete:
                            if (EditedCell == null && Global.app.ViewIsEditable())
                            {
                                Global.app.activeView.DeleteItem();
                            }
                            break;
                        default:
                            // A key with neither the Alt bit nor the Control bit is treated as a
                            // character. Shift was stripped above, so Keys.A and Shift+A both
                            // count, while Control+A does not.
                            const Keys notACharKey = (Keys.Alt | Keys.Control);
                            if (((int)keyData & (int)notACharKey) == 0)
                            {
                                characterKey = true;
                            }
                            Handled = false;
                            break;
                    }


                    // The shared block finds the target's row index in TRows or TRowsEmpty and its
                    // column index. Only when HideEditControl() returns true is the cell re-read
                    // from those lists at those indices, scrolled into view, selected and focused.
                    if (FocusableCell != null)
                    {
                        bool fEmptyRow = false;
                        int nRow = TRows.IndexOf(FocusableCell.PRow);
                        if (nRow < 0)
                        {
                            nRow = TRowsEmpty.IndexOf(FocusableCell.PRow);
                            fEmptyRow = true;
                        }
                        int nColumn = TColumns.IndexOf(FocusableCell.PColumn);

                        if (HideEditControl())
                        {
                            if (nRow >= 0)
                            {
                                FocusableCell = (fEmptyRow) ?
                                    (TCell)TRowsEmpty[nRow].Cells[nColumn] :
                                    (TCell)TRows[nRow].Cells[nColumn];
                            }
                            EnsureVisible(FocusableCell);
                            SelectCell(FocusableCell);
                            FocusedCell = FocusableCell;
                        }
                    }
                }
            }
            // Ctrl without Shift: Control is stripped from keyData and Ctrl+Home/End jump within
            // the filled rows. Ctrl+End goes to the last cell of the last visible row, falling
            // back to TRows[0] when none is visible.
            if (KeyControl && !KeyShift && FocusedCell != null && TRows.Count > 0)
            {
                keyData &= ~Keys.Control;

                TCell FocusableCell = null;

                switch (keyData)
                {
                    case Keys.End:
                        {
                            TRow lastVisibleRow = TRows[0];
                            foreach (TRow visibleRow in TRows)
                            {
                                if (visibleRow.Visible)
                                {
                                    lastVisibleRow = visibleRow;
                                }
                            }
                            // If that row has no cells, the index -1 throws, the exception is
                            // caught, and FocusableCell stays null, so nothing moves.
                            try
                            {
                                FocusableCell = (TCell)lastVisibleRow.Cells[lastVisibleRow.Cells.Count - 1];
                            }
                            catch
                            {
                            }
                            Handled = true;
                            break;
                        }
                    case Keys.Home:
                        {
                            // Ctrl+Home picks the first non-fixed cell of TRows[0] without
                            // checking whether that row is visible.
                            foreach (TCell rowCell in TRows[0].Cells)
                            {
                                if (!rowCell.PColumn.Fixed)
                                {
                                    FocusableCell = rowCell;
                                    break;
                                }
                            }
                            Handled = true;
                            break;
                        }
                }
                if (FocusableCell != null)
                {
                    // The old cell's flags are cleared here by hand, because this path skips the
                    // HideEditControl step used by the navigation block.
                    FocusedCell.Selected = false;
                    FocusedCell.Focused = false;

                    EnsureVisible(FocusableCell);
                    SelectCell(FocusableCell);
                    FocusedCell = FocusableCell;
                }
            }

            // This matches only when keyData is still whole. Navigation strips Shift when
            // KeyControl is false, and the Ctrl block strips Control when KeyShift is false. A row
            // loading its subproject is expected to hold a Task in Tag.
            if (keyData == (Keys.Control | Keys.Shift | Keys.E) && FocusedCell != null && FocusedCell.PRow.MustLoadSubProject)
            {
                Cursor = Cursors.WaitCursor;
                Task task = (Task)FocusedCell.PRow.Tag;
                ScreenControlParent.LoadSubproject(task);
                Cursor = Cursors.Default;
            }

            // Alt+Left and Alt+Right scroll the timescale without changing Handled.
            switch (keyData)
            {
                case (Keys.Alt | Keys.Left):
                    ScreenControlParent.ScrollTimescaleLeft();
                    break;
                case (Keys.Alt | Keys.Right):
                    ScreenControlParent.ScrollTimescaleRight();
                    break;
            }
            if (keyData == (Keys.Alt | Keys.F3))
            {
                this.FormatColumn();
                Handled = true;
            }

            // Navigation strips Shift from keyData and keeps it in KeyShift, so it is put back here.
            switch (KeyShift ? keyData | Keys.Shift : keyData)
            {
                case (Keys.Alt | Keys.Shift | Keys.Oemplus):
                    ScreenControlParent.ExpandSelected();
                    Handled = true;
                    break;
                case (Keys.Alt | Keys.Shift | Keys.OemMinus):
                    ScreenControlParent.CollapseSelected();
                    Handled = true;
                    break;
            }

            // F8 toggles ExtendSelection and leaves Handled as it is.
            if (keyData == Keys.F8)
            {
               ExtendSelection=!ExtendSelection;
            }

            // Insert adds a column when any column is selected, and a blank item otherwise.
            if (keyData == Keys.Insert)
            {
                if (SelectedColumns.Count > 0)
                {
                    ScreenControlParent.InsertColumn();
                }
                else
                {
                    ScreenControlParent.InsertBlankItem();
                }
                Handled = true;
            }

            return Handled;
        }

        /// <summary>
        /// Moves CurrentRow to the cell's row during Shift+Up/Down. An unselected target row is
        /// simply selected. An already selected one means the move is going back over the
        /// selection, so the old CurrentRow is deselected first. For example, with rows 3 to 5
        /// selected and CurrentRow 5, Shift+Up deselects row 5 and leaves rows 3 and 4.
        /// </summary>
        void SetCurrentRowAndSelect(TCell cell)
        {
            if (!SelectedRows.Contains(cell.PRow))
            {
                SelectRow(cell.PRow);
            }
            else
            {
                SelectedRows.Remove(CurrentRow);
                CurrentRow.Selected = false;
                SelectRow(cell.PRow);
            }
            int index = TRows.IndexOf(cell.PRow);
            if (index >= 0)
            {
                CurrentRow = TRows[index];
            }
            else
            {
                // A row not found in TRows is expected to be in TRowsEmpty.
                index = TRowsEmpty.IndexOf(cell.PRow);
                CurrentRow = TRowsEmpty[index];
            }
        }

        /// <summary>
        /// Passes dialog keys straight to ProcessKey, so both entry points behave the same.
        /// </summary>
        protected bool ProcessDialogKey(Keys keyData)
        {
            return ProcessKey(keyData);
        }

        /// <summary>
        /// Rebuilds the selection from the indices kept by SaveSelection. Everything is cleared
        /// first. KeyControl is held true while rows, columns and cells are reselected, as if Ctrl
        /// were pressed, and set back to false afterwards. Indices beyond the current row or column
        /// counts are skipped, so items that no longer exist are dropped.
        /// </summary>
        public void RestoreSelection()
        {
            KeyShift = false;
            SelectAll(false);

            KeyControl = true;
            foreach (int RowNo in saved_SelectedRows)
            {
                // Saved row indices count empty rows after TRows. With 10 filled rows, saved index
                // 12 selects TRowsEmpty[2].
                if (RowNo < TRows.Count)
                {
                    SelectRow(TRows[RowNo]);
                }
                else if (RowNo >= TRows.Count && RowNo < TRows.Count + TRowsEmpty.Count)
                {
                    SelectRow(TRowsEmpty[RowNo - TRows.Count]);
                }
            }

            foreach (int ColNo in saved_SelectedColumns)
            {
                if (ColNo < TColumns.Count)
                {
                    SelectColumn(TColumns[ColNo]);
                }
            }

            foreach (CellPosition cellPos in saved_SelectedCells)
            {
                if (cellPos.Column < TColumns.Count)
                {
                    var cell = GetCellByPosition(cellPos);
                    if (cell != null)
                    SelectCell(cell);
                }
            }
            KeyControl = false;

            // The focus and the cellstart anchor come back by position. lastSelectedColumn comes
            // back as the saved reference rather than an index.
            FocusedCell = GetCellByPosition(saved_FocusedCell);
            cellstart = GetCellByPosition(saved_CellStart);
            lastSelectedColumn = saved_LastSelectedColumn;
        }

        /// <summary>
        /// Records the selection as positions that can be applied again after the grid is rebuilt.
        /// Rows are stored as indices, with empty rows offset by TRows.Count. Rows or columns found
        /// in neither list are dropped. Cells, the focused cell and cellstart are stored through
        /// GetCellPosition.
        /// </summary>
        public void SaveSelection()
        {
            saved_SelectedColumns.Clear();
            saved_SelectedRows.Clear();
            saved_SelectedCells.Clear();

            saved_LastSelectedColumn = lastSelectedColumn;

            foreach (TRow row in SelectedRows)
            {
                // With 10 filled rows, empty row 2 is stored as 12, which matches the decoding in
                // RestoreSelection.
                int index = TRows.IndexOf(row);
                if (index < 0)
                {
                    index = TRowsEmpty.IndexOf(row);
                    if (index >= 0)
                    {
                        index += TRows.Count;
                    }
                }
                if (index >= 0)
                {
                    saved_SelectedRows.Add(index);
                }
            }

            foreach (TColumn col in SelectedColumns)
            {
                int index = TColumns.IndexOf(col);
                if (index >= 0)
                {
                    saved_SelectedColumns.Add(index);
                }
            }

            foreach (var cell in SelectedCells)
            {
                saved_SelectedCells.Add(GetCellPosition(cell as TCell));
            }

            saved_FocusedCell = GetCellPosition(FocusedCell);

            saved_CellStart = GetCellPosition(cellstart);
        }
    }
}

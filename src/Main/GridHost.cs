/*
 * Adapts a platform-neutral grid to a WinForms control. It forwards mouse, wheel and key events,
 * converting WinForms values to the grid's own types by numeric casts. It gives the grid callbacks
 * for its cell editor, tooltips, message boxes, link opening and clipboard. The editor is a
 * TextBox placed over a cell when the grid asks for one. It is removed when the grid hides it or
 * reports no edit control. While the editor exists, keys reaching the host go to it, and some
 * navigation keys typed in it are passed back to the grid. After most input, the host's cursor is
 * taken from the grid.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using AlveTra.GridControl;
using P = AlveTra.PseudoInteractions;
using D = AlveTra.PseudoDrawing;
using Grid = AlveTra.GridControl.GridControl;

namespace AlveTra.Main
{
    /// <summary>
    /// The native host of a grid: passes it mouse and keys, and gives it its editor (a TextBox at
    /// the cell), tooltips, message boxes and link opening.
    /// </summary>
    public class GridHost : PseudoHost
    {
        readonly ToolTip toolTip = new ToolTip();
        /// <summary>
        /// This is null whenever no edit is open; every editing path tests it for null to mean "not
        /// editing".
        /// </summary>
        TextBox editor;

        public GridHost(Grid grid) : base(grid)
        {
            Grid = grid;
            grid.OnShowEditControl = ShowEditor;
            grid.ExistEditControl = () => editor != null;
            // Returns null when no editor is open.
            grid.GetTextEditControl = () => editor?.Text;
            grid.OnHideEditControl = HideEditor;
            grid.AddToolTip = (cell, text) =>
            {
                var p = grid.GetCellLocation(cell);
                // The tooltip appears 10 pixels right of the cell's left edge and 2 pixels below
                // its bottom, and hides after 5000 ms.
                toolTip.Show(text, this, p.X + 10, p.Y + cell.PRow.Height + 2, 5000);
            };
            grid.RemoveToolTip = () => toolTip.Hide(this);
            grid.ShowMessageBox = (text, caption) => MessageBox.Show(FindForm(), text, caption);
            grid.ShowYesNoMessageBox = (text, caption) => MessageBox.Show(FindForm(), text, caption, MessageBoxButtons.YesNo) == DialogResult.Yes;
            grid.OnFollowLink = link => Process.Start(link);
            grid.SetClipboardText = Clipboard.SetText;
            // When the grid reports no edit control, the TextBox is removed so the host stays in
            // step with the grid.
            grid.EditControlChanged += control =>
            {
                if (control == null)
                    HideEditor();
            };
        }

        public Grid Grid { get; }

        protected override void Paint(P.PaintEventArgs e) { Grid.OnPaint(e); }

        /// <summary>
        /// The grid reads pointer, button and modifier state from its own properties, so these are
        /// refreshed before each mouse event. Buttons and modifiers come from the live Control
        /// state, not from the event. The line drawer converts client points to screen points,
        /// because DrawReversibleLine works in screen coordinates.
        /// </summary>
        void SetPointer(MouseEventArgs e)
        {
            Grid.MousePosition = new D.Point(e.X, e.Y);
            Grid.MouseButtons = (P.MouseButtons)(int)Control.MouseButtons;
            Grid.ModifierKeys = (P.Keys)(int)Control.ModifierKeys;
            Grid.KeyControl = (Control.ModifierKeys & Keys.Control) != 0;
            Grid.KeyShift = (Control.ModifierKeys & Keys.Shift) != 0;
            D.ControlPaint.ReversibleLineDrawer = (a, b, color) =>
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(a.X, a.Y)), PointToScreen(new Point(b.X, b.Y)), color);
        }

        void AfterInput()
        {
            // Runs after input, so a cursor the grid chose while handling the event shows on the
            // host.
            Cursor = NativeCursor(Grid.Cursor);
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            SetPointer(e);
            Grid.OnMouseDown(Convert(e));
            AfterInput();
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            SetPointer(e);
            Grid.OnMouseMove(Convert(e));
            AfterInput();
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            SetPointer(e);
            Grid.OnMouseUp(Convert(e));
            AfterInput();
        }

        protected override void OnMouseDoubleClick(MouseEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            SetPointer(e);
            // A double-click passes no position; the grid relies on the pointer state SetPointer
            // has just stored.
            Grid.OnDoubleClick(EventArgs.Empty);
            AfterInput();
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            // SetPointer is skipped here, since the pointer has left the control.
            Grid.PerformMouseLeave(e);
            AfterInput();
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            Grid.PerformMouseWheel(Convert(e));
            var screen = Grid.ScreenControlParent;
            // Any wheel notch moves the parent screen by three scroll units against the wheel's
            // sign. For example, Delta +120 lowers VScrollBarValue by 3. The wheel path skips
            // AfterInput.
            screen?.ScrollVTo(screen.VScrollBarValue - Math.Sign(e.Delta) * 3);
        }

        protected override bool IsInputKey(Keys keyData)
        {
            // Treats every key as input, so arrows and Tab reach OnKeyDown instead of moving focus
            // between controls.
            return true;
        }

        /// <summary>
        /// Every character is the grid's, so letters start the editor instead of menu mnemonics.
        /// </summary>
        protected override bool IsInputChar(char charCode)
        {
            return true;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            if (editor != null)
            {
                // Keys typed while the editor was still opening belong to it.
                EditorKeyDown(editor, e);
                return;
            }
            Grid.PerformKeyDown(new P.KeyEventArgs((P.Keys)(int)e.KeyData));
            // A lone Shift, Ctrl or Alt press is reported to the grid but is not processed as a
            // command and does not update the cursor.
            if (e.KeyCode == Keys.ShiftKey || e.KeyCode == Keys.ControlKey || e.KeyCode == Keys.Menu)
                return;
            // Handled is set only when the grid says it used the key.
            if (Grid.ProcessKey((P.Keys)(int)e.KeyData))
                e.Handled = true;
            AfterInput();
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            // Key-up events always go to the grid, even while editing.
            Grid.PerformKeyUp(new P.KeyEventArgs((P.Keys)(int)e.KeyData));
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
            if (editor != null)
            {
                // Characters that arrive before the editor has focus are put at its caret,
                // replacing any selection; control characters such as Backspace are dropped.
                if (!char.IsControl(e.KeyChar))
                    editor.SelectedText = e.KeyChar.ToString();
                editor.Focus();
                return;
            }
            Grid.OnKeyPress(new P.KeyPressEventArgs(e.KeyChar));
        }

        #region Editor

        /// <summary>
        /// Only one editor exists at a time, so any old one is removed first. A cell without an
        /// edit control stays closed.
        /// </summary>
        void ShowEditor(TCell cell, int keyCode)
        {
            HideEditor();
            if (cell.EditControl == null)
                return;
            var p = Grid.GetCellLocation(cell);
            // The editor sits 1 pixel inside the cell and is at least 20 by 16 pixels, so a
            // 10-pixel column still gets a 20-pixel editor. A non-zero keyCode means typing
            // started the edit: the editor then starts with that character. Otherwise it starts
            // with the cell's text, or empty when the cell's Tag is null.
            editor = new TextBox
            {
                BorderStyle = BorderStyle.FixedSingle,
                Font = new Font("Arial", 8f),
                Location = new Point(p.X + 1, p.Y + 1),
                Size = new Size(Math.Max(20, cell.PColumn.Width - 2), Math.Max(16, cell.PRow.Height - 2)),
                Text = keyCode != 0 ? ((char)keyCode).ToString() : (cell.Tag == null ? "" : cell.Text)
            };
            // Tab would normally move focus. Marking it as an input key lets it reach KeyDown,
            // where TabOut handles it.
            editor.PreviewKeyDown += (s, e) => e.IsInputKey |= e.KeyCode == Keys.Tab;
            editor.KeyDown += EditorKeyDown;
            Controls.Add(editor);
            editor.Focus();
            // Putting the caret at the end means further typing follows the starting character.
            editor.SelectionStart = editor.Text.Length;
        }

        void HideEditor()
        {
            // The field is cleared before Remove and Dispose, so any call that comes back in while
            // those run finds no editor and returns.
            var e = editor;
            editor = null;
            if (e == null)
                return;
            Controls.Remove(e);
            e.Dispose();
            // Focus goes back to the host, so the keys that follow go to the grid.
            if (CanFocus)
                Focus();
        }

        /// <summary>
        /// Both the TextBox and OnKeyDown call this, with the editor as sender. Keys not listed are
        /// left to the TextBox.
        /// </summary>
        void EditorKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                case Keys.Escape:
                case Keys.Up:
                case Keys.Down:
                case Keys.Left:
                case Keys.Right:
                    var args = new P.KeyEventArgs((P.Keys)(int)e.KeyData);
                    Grid.EditControl_KeyDown(sender, args);
                    // The key is swallowed when the grid asks for that, or when the grid has
                    // closed or replaced the editor, so it does not also act in the old TextBox.
                    if (args.SuppressKeyPress || editor != sender)
                    {
                        e.Handled = true;
                        e.SuppressKeyPress = true;
                    }
                    break;
                case Keys.Tab:
                    TabOut((P.Keys)(int)e.KeyData);
                    e.Handled = true;
                    e.SuppressKeyPress = true;
                    break;
            }
        }

        /// <summary>
        /// Tab in the editor commits and moves along the row; a task just made from an empty row
        /// is the row moved along.
        /// </summary>
        void TabOut(P.Keys keys)
        {
            // The cell, column and row count are captured before HideEditControl, because
            // committing the edit can add a row and move focus.
            var cell = Grid.FocusedCell;
            int column = Grid.TColumns.IndexOf(cell.PColumn);
            bool emptyRow = Grid.TRowsEmpty.IndexOf(cell.PRow) >= 0;
            int rows = Grid.TRows.Count;
            // If the commit fails, the editor stays open and the Tab is used up.
            if (!Grid.HideEditControl())
                return;
            // For example, commit a name typed in an empty row while there are 10 rows: a task is
            // made, there are now 11 rows, and focus moves to the same column of the last row
            // before the grid handles Tab.
            if (emptyRow && Grid.TRows.Count > rows)
            {
                Grid.FocusedCell = null;
                Grid.SelectCell((TCell)Grid.TRows[Grid.TRows.Count - 1].Cells[column]);
            }
            Grid.ProcessKey(keys);
        }

        #endregion
    }
}

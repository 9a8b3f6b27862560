/*
 * Gives the grid its context menus and its column definition dialog by setting callbacks that the
 * grid calls. Each request builds a fresh menu whose items call the grid's own commands. Paste is
 * enabled only when the file holds something to paste, and the text-style items are checked from
 * the grid's current style. One shared opener shows a menu at the mouse and disposes it after it
 * closes. The column dialog changes an existing column of the view's table, or builds a new one
 * and inserts it, and only when closed with OK.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Velvario.MPPPCL.Mpp;
using Grid = AlveTra.GridControl.GridControl;

namespace AlveTra.Main
{
    /// <summary>
    /// The grid's context menus, holding the grid's own commands, and its Column Definition
    /// dialog.
    /// </summary>
    public static class GridMenus
    {
        public static void Wire(Grid grid, Control host)
        {
            // This is the last menu shown, shared by all five menu callbacks of this grid through
            // the show lambda.
            ContextMenuStrip open = null;
            // A right-click on a selected row asks for the cell's menu and the row's menu: one shows.
            Action<ContextMenuStrip> show = menu =>
            {
                // While a menu is still open, a new request is dropped and its menu disposed, so
                // of a cell and row pair only the first menu shows.
                if (open != null && open.Visible)
                {
                    menu.Dispose();
                    return;
                }
                open = menu;
                // Disposal is posted, so it happens after the menu's own Closed handling has
                // finished.
                menu.Closed += (s, e) => host.BeginInvoke(menu.Dispose);
                // Opens at the mouse, converted from screen to host coordinates.
                menu.Show(host, host.PointToClient(Cursor.Position));
            };
            // The row argument goes unused; the menu's commands take no row.
            grid.ShowContextMenuTaskCell = row => show(TaskMenu(grid));
            grid.ShowContextMenuTaskRow = row => show(TaskMenu(grid));
            grid.ShowContextMenuResourceCell = row => show(ResourceMenu(grid));
            grid.ShowContextMenuResourceRow = row => show(ResourceMenu(grid));
            grid.ShowContextMenuColumns = () => show(ColumnMenu(grid));
            grid.ShowColumnDefinition = (position, insert) =>
            {
                // The using block disposes the dialog. The result is true only for OK, so Cancel
                // or Escape return false.
                using (var dialog = new ColumnDefinitionDialog(grid.mView.Table, position, insert))
                    return dialog.ShowDialog(host.FindForm()) == DialogResult.OK;
            };
        }

        static ContextMenuStrip TaskMenu(Grid grid)
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add("Insert Task", null, (s, e) => grid.InsertTask(false));
            menu.Items.Add("Delete Task", null, (s, e) => grid.DeleteTask());
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Cut Task", null, (s, e) => grid.CutTask());
            menu.Items.Add("Copy Task", null, (s, e) => grid.CopyTask());
            // Whether Paste is enabled is decided when the menu is built, not when it is clicked.
            menu.Items.Add("Paste", null, (s, e) => grid.PasteTask()).Enabled = grid.mFile.HasPasteTasks();
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Indent", null, (s, e) => grid.IndentSelected());
            menu.Items.Add("Outdent", null, (s, e) => grid.OutdentSelected());
            menu.Items.Add("Link Tasks", null, (s, e) => grid.LinkTasks());
            menu.Items.Add("Unlink Tasks", null, (s, e) => grid.UnlinkTasks());
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Expand All", null, (s, e) => grid.ExpandAll());
            menu.Items.Add("Collapse All", null, (s, e) => grid.CollapseAll());
            var level = new ToolStripMenuItem("Show Level");
            for (int i = 1; i <= 5; i++)
            {
                // A for loop's variable is shared by all iterations, so each item needs its own
                // copy: without it, every item would call ShowLevel(6). With it, "Level 1" to
                // "Level 5" call ShowLevel(1) to ShowLevel(5).
                int l = i;
                level.DropDownItems.Add("Level " + l, null, (s, e) => grid.ShowLevel(l));
            }
            menu.Items.Add(level);
            AddTextStyles(menu, grid);
            return menu;
        }

        static ContextMenuStrip ResourceMenu(Grid grid)
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add("Insert Resource", null, (s, e) => grid.InsertResource());
            menu.Items.Add("Delete Resource", null, (s, e) => grid.DeleteResource());
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add("Cut Resource", null, (s, e) => grid.CutResource());
            menu.Items.Add("Copy Resource", null, (s, e) => grid.CopyResource());
            menu.Items.Add("Paste Resource", null, (s, e) => grid.PasteResource()).Enabled = grid.mFile.HasPasteResources();
            AddTextStyles(menu, grid);
            return menu;
        }

        static void AddTextStyles(ContextMenuStrip menu, Grid grid)
        {
            // The style is read once when the menu is built. Each item flips that state, so a
            // checked Bold sends false. With no style, a new TextStyleEx supplies the values.
            var style = grid.GetTextStyle() ?? new TextStyleEx();
            menu.Items.Add(new ToolStripSeparator());
            menu.Items.Add(new ToolStripMenuItem("Bold", null, (s, e) => grid.UpdateTextStyle(TextStyleFields.Bold, !style.Bold)) { Checked = style.Bold });
            menu.Items.Add(new ToolStripMenuItem("Italic", null, (s, e) => grid.UpdateTextStyle(TextStyleFields.Italic, !style.Italic)) { Checked = style.Italic });
            menu.Items.Add(new ToolStripMenuItem("Underline", null, (s, e) => grid.UpdateTextStyle(TextStyleFields.Underline, !style.Underline)) { Checked = style.Underline });
        }

        static ContextMenuStrip ColumnMenu(Grid grid)
        {
            var menu = new ContextMenuStrip();
            menu.Items.Add("Insert Column", null, (s, e) => grid.InsertColumn());
            // Rather than opening the dialog here, this sends the grid Alt+F3 through ProcessKey.
            menu.Items.Add("Column Definition", null, (s, e) => grid.ProcessKey(AlveTra.PseudoInteractions.Keys.Alt | AlveTra.PseudoInteractions.Keys.F3));
            menu.Items.Add("Hide Column", null, (s, e) => grid.HideColumn());
            return menu;
        }
    }

    /// <summary>
    /// Defines a column: its field, title, alignments and width. For an insert the new column goes
    /// into the table at the position; else the column there changes.
    /// </summary>
    public class ColumnDefinitionDialog : Form
    {
        /// <summary>
        /// The order is the stored value minus one: Left 1, Center 2, Right 3.
        /// </summary>
        static readonly string[] Alignments = { "Left", "Center", "Right" };

        public ColumnDefinitionDialog(Table table, int position, bool insert)
        {
            Text = "Column Definition";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            var titles = table.ResourceFlag ? Global.Column_Titles.RESOURCE_COLUMNS : Global.Column_Titles.TASK_COLUMNS;
            // Inserting has no column yet, so column stays null and the defaults below apply.
            var column = insert ? null : (Column)table.Columns[position];
            var field = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
            // Titles are sorted for display; the same list turns the chosen index back into a
            // field key.
            var fields = titles.OrderBy(t => t.Value).ToList();
            field.Items.AddRange(fields.Select(t => (object)t.Value).ToArray());
            // Preselects the column's field, or Notes for a new column. If FindIndex returns -1,
            // Math.Max selects the first entry.
            field.SelectedIndex = Math.Max(0, fields.FindIndex(t => column != null ? t.Key == column.FieldType : t.Key == (int)MppTask.FieldType.Notes));
            var title = new TextBox { Text = column?.Title ?? "", Width = 220 };
            var alignTitle = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
            var alignData = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 220 };
            alignTitle.Items.AddRange(Alignments);
            alignData.Items.AddRange(Alignments);
            // A new column defaults to a Center title (2) and Left data (1). An existing AlignData
            // of 3 selects index 2, Right.
            alignTitle.SelectedIndex = (column?.AlignTitle ?? 2) - 1;
            alignData.SelectedIndex = (column?.AlignData ?? 1) - 1;
            // A new column starts 10 wide; the allowed range is 1 to 128.
            var width = new NumericUpDown { Minimum = 1, Maximum = 128, Value = column?.Width ?? 10, Width = 80 };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
            var table1 = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Padding = new Padding(8), Dock = DockStyle.Fill };
            // Each label and control pair forms one row. OK and Cancel get empty labels, so they
            // sit in the control column.
            foreach (var pair in new (string, Control)[] { ("Field name", field), ("Title", title), ("Align title", alignTitle), ("Align data", alignData), ("Width", width), ("", ok), ("", cancel) })
            {
                table1.Controls.Add(new Label { Text = pair.Item1, AutoSize = true, Margin = new Padding(3, 6, 3, 3) });
                table1.Controls.Add(pair.Item2);
            }
            Controls.Add(table1);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            AcceptButton = ok;
            CancelButton = cancel;
            // Changes are applied only when the dialog closes with OK; any other close leaves the
            // table as it was. An existing column is changed in place.
            FormClosing += (s, e) =>
            {
                if (DialogResult != DialogResult.OK)
                    return;
                var target = column ?? new Column(table, 0, 0);
                target.FieldType = fields[field.SelectedIndex].Key;
                target.Title = title.Text;
                target.AlignTitle = alignTitle.SelectedIndex + 1;
                target.AlignData = alignData.SelectedIndex + 1;
                target.Width = (int)width.Value;
                // Only a new column is inserted, at the requested position.
                if (column == null)
                    table.Columns.Insert(position, target);
            };
        }
    }
}

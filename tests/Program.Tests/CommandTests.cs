/*
 * Drives a ScreenFixture grid through key presses, synthesized mouse gestures and grid commands.
 * It then checks task order, links, outline levels, collapse state in grid and chart, column
 * layout, row height and painted pixels. The helpers build a fixture from typed names, read row
 * names back and wrap the mouse calls in the grid's MouseButtons state.
 */
using System;
using System.Linq;
using AlveTra.GridControl;
using AlveTra.PseudoInteractions;
using Velvario.MPPPCL.Mpp;
using Xunit;

namespace Program.Tests
{
    public class CommandTests
    {
        /// <summary>
        /// These are grid column positions in the default table layout, not field types.
        /// </summary>
        const int Name = 2, Duration = 3;

        /// <summary>
        /// Focuses the Name cell of row 0 and types each name in turn. The later assertions show
        /// the names landing on consecutive rows.
        /// </summary>
        static ScreenFixture WithTasks(params string[] names)
        {
            var f = new ScreenFixture(new DateTime(2026, 12, 11));
            f.Focus(0, Name);
            foreach (var name in names)
                f.Type(name);
            return f;
        }

        /// <summary>
        /// Returns null for a row with no task and "" for a blank task. This lets assertions tell
        /// an inserted blank task apart from an empty grid row.
        /// </summary>
        static string[] Names(ScreenFixture f) { return f.Grid.TRows.Select(r => r.Tag == null ? null : ((Task)r.Tag).IsNull ? "" : ((Task)r.Tag).Name).ToArray(); }

        /// <summary>
        /// MouseButtons is set only for the length of the gesture, so grid code that reads the
        /// property sees the button held just between down and up.
        /// </summary>
        static void Click(ScreenFixture f, int x, int y, MouseButtons button = MouseButtons.Left)
        {
            f.Grid.MouseButtons = button;
            f.Grid.OnMouseDown(new MouseEventArgs(button, 1, x, y, 0));
            f.Grid.OnMouseUp(new MouseEventArgs(button, 1, x, y, 0));
            f.Grid.MouseButtons = MouseButtons.None;
        }

        static void Drag(ScreenFixture f, int x1, int y1, int x2, int y2)
        {
            f.Grid.MouseButtons = MouseButtons.Left;
            f.Grid.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, x1, y1, 0));
            f.Grid.OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, x2, y2, 0));
            // MousePosition is moved to the drop point before mouse-up, in case a release handler
            // reads the position instead of the event args.
            f.Grid.MousePosition = new AlveTra.PseudoDrawing.Point(x2, y2);
            f.Grid.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, x2, y2, 0));
            f.Grid.MouseButtons = MouseButtons.None;
        }

        [Fact]
        public void InsertAndDeleteKeysAddABlankTaskAndRemoveTasksWithTheirLinks()
        {
            var f = WithTasks("A", "B", "C");
            ((Task)f.File.TasksIDs[3]).SetField((int)MppTask.FieldType.Predecessors, "2");
            f.Focus(1, Name);
            f.Press(Keys.Insert);
            Assert.Equal(new[] { "A", "", "B", "C" }, Names(f));
            f.Focus(2, Name);
            // Deleting B must also drop C's link. C becomes ID 3 again, which is why index 3 is
            // checked for an empty predecessor list.
            f.Press(Keys.Delete);
            Assert.Equal(new[] { "A", "", "C" }, Names(f));
            Assert.Equal("", ((Task)f.File.TasksIDs[3]).Predecessors);
        }

        [Fact]
        public void InsertingAboveAShownProjectSummaryIsRefused()
        {
            var f = WithTasks("A");
            // With the project summary shown, row 0 is the summary task, so pressing Insert there
            // should be refused.
            f.File.ProjectHeader.ShowProjectSummaryTask = true;
            f.Screen.RefreshScreen(true);
            f.Focus(0, Name);
            f.Press(Keys.Insert);
            Assert.Equal(new[] { "You cannot insert a task above the project summary task." }, f.Messages);
            // The count checks that the refused insert left the file unchanged.
            Assert.Equal(2, f.File.AllTasks.Count);
        }

        [Fact]
        public void CutTaskPastedElsewhereMovesThere()
        {
            var f = WithTasks("A", "B", "C");
            f.Focus(0, Name);
            f.Grid.CutTask();
            Assert.Equal(new[] { "B", "C" }, Names(f));
            f.Focus(2, Name);
            // Row 2 is the empty row after C, so pasting there appends A at the end.
            f.Grid.PasteTask();
            Assert.Equal(new[] { "B", "C", "A" }, Names(f));
            f.Focus(0, Name);
            f.Grid.CopyTask();
            // Copy keeps B in place, and pasting at the same focus inserts the copy above it.
            f.Grid.PasteTask();
            Assert.Equal(new[] { "B", "B", "C", "A" }, Names(f));
        }

        [Fact]
        public void IndentOutdentLinkAndCollapseFollowInGridAndChart()
        {
            var f = WithTasks("A", "B", "C");
            f.Grid.SelectRow(f.Grid.TRows[1]);
            // Shift extends the row selection from B to C, so the link makes C follow B.
            f.Grid.KeyShift = true;
            f.Grid.SelectRow(f.Grid.TRows[2]);
            f.Grid.KeyShift = false;
            f.Grid.LinkTasks();
            Assert.Equal("2", ((Task)f.File.TasksIDs[3]).Predecessors);
            // Indenting B and C under A makes A a summary, and its finish follows the last child.
            f.Grid.IndentSelected();
            var a = (Task)f.File.TasksIDs[1];
            Assert.True(a.Summary.Bool);
            Assert.Equal(((Task)f.File.TasksIDs[3]).Finish, a.Finish);
            f.Grid.CollapseAll();
            Assert.False(f.Grid.TRows[1].Visible);
            // The first chart entry is skipped. Only the first remaining entry stays at level 0,
            // which matches A's children being hidden.
            Assert.Equal(new[] { 0, -1, -1 }, f.Screen.ganttControl.gantt.mCollapsed.Skip(1).Select(c => c.Level == 0 ? 0 : -1));
            f.Grid.ExpandAll();
            Assert.True(f.Grid.TRows[2].Visible);
            Assert.All(f.Screen.ganttControl.gantt.mCollapsed.Skip(1), c => Assert.Equal(0, c.Level));
            f.Grid.SelectRow(f.Grid.TRows[0]);
            // These Alt+Shift minus and plus shortcuts collapse and expand the selected summary.
            f.Press(Keys.Alt | Keys.Shift | Keys.OemMinus);
            Assert.False(f.Grid.TRows[1].Visible);
            f.Press(Keys.Alt | Keys.Shift | Keys.Oemplus);
            Assert.True(f.Grid.TRows[2].Visible);
            f.Grid.SelectRow(f.Grid.TRows[1]);
            // Control adds C to the selection without a range, so unlink clears the same B–C link.
            f.Grid.KeyControl = true;
            f.Grid.SelectRow(f.Grid.TRows[2]);
            f.Grid.KeyControl = false;
            f.Grid.UnlinkTasks();
            Assert.Equal("", ((Task)f.File.TasksIDs[3]).Predecessors);
            f.Grid.OutdentSelected();
            Assert.False(a.Summary.Bool);
        }

        [Fact]
        public void DraggingARowHeaderMovesTheTask()
        {
            var f = WithTasks("A", "B", "C");
            // The x value of 10 lies in the row-header area. The y values fall inside rows 0 and
            // 2.
            int y0 = f.Grid.GetRowStart(0) + 8, y2 = f.Grid.GetRowStart(2) + 12;
            // The first click selects the row, so the drag that follows moves the row rather than
            // extending a selection.
            Click(f, 10, y0);
            Drag(f, 10, y0, 10, y2);
            Assert.Equal(new[] { "B", "C", "A" }, Names(f));
            // The moved task keeps unique ID 1, but its ID becomes its new position, 3.
            Assert.Equal(3, ((Task)f.File.TasksUniqueIDs[1]).ID);
        }

        [Fact]
        public void ColumnsResizeMoveHideAndInsert()
        {
            var f = WithTasks("A");
            var grid = f.Grid;
            // The left edge of the Duration cell is the border on the right of the Name column.
            int border = grid.GetCellLocation((TCell)grid.TRows[0].Cells[Duration]).X;
            int width = grid.TColumns[Name].Width;
            Drag(f, border, 20, border + 60, 20);
            Assert.True(grid.TColumns[Name].Width >= width + 50);
            // The view column stores the grid width divided by WidthMultiplier, truncated to an
            // int.
            Assert.Equal((int)(grid.TColumns[Name].Width / AlveTra.GridControl.TColumn.WidthMultiplier), ((Column)f.Screen.View.Table.Columns[Name]).Width);

            int x = grid.GetCellLocation((TCell)grid.TRows[0].Cells[Duration]).X + 20;
            // y=20 is inside the header, so the click selects the Duration column and the drag
            // then moves it to position 6.
            Click(f, x, 20);
            Drag(f, x, 20, grid.GetCellLocation((TCell)grid.TRows[0].Cells[6]).X + 20, 20);
            Assert.Equal((int)MppTask.FieldType.Duration, grid.TColumns[6].FieldType);
            Assert.Equal((int)MppTask.FieldType.Duration, ((Column)f.Screen.View.Table.Columns[6]).FieldType);

            Click(f, grid.GetCellLocation((TCell)grid.TRows[0].Cells[Name]).X + 20, 20);
            grid.HideColumn();
            f.Screen.RefreshScreen(true);
            Assert.DoesNotContain(grid.TColumns.Cast<TColumn>(), c => c.FieldType == (int)MppTask.FieldType.Name);

            // Replaces the column dialog with a fake that inserts a width-20 Name column at the
            // requested position and returns true to accept it.
            grid.ShowColumnDefinition = (position, insert) =>
            {
                f.Screen.View.Table.Columns.Insert(position, new Column(f.Screen.View.Table, (int)MppTask.FieldType.Name, 20));
                return true;
            };
            f.Focus(0, 2);
            grid.InsertColumn();
            Assert.Equal("A", ((TCell)grid.TRows[0].Cells[2]).Text);

            // This second fake changes the column already at the position instead of inserting
            // one. The test expects Alt+F3 to reach this path for the focused column.
            grid.ShowColumnDefinition = (position, insert) =>
            {
                var column = (Column)f.Screen.View.Table.Columns[position];
                column.FieldType = (int)MppTask.FieldType.PercentComplete;
                column.Title = "Days";
                return true;
            };
            f.Focus(0, Duration);
            f.Press(Keys.Alt | Keys.F3);
            Assert.Equal("Days", grid.TColumns[Duration].Title);
            Assert.Equal("0%", ((TCell)grid.TRows[0].Cells[Duration]).Text);
        }

        [Fact]
        public void ATallerRowStaysTallInGridAndChart()
        {
            var f = WithTasks("A", "B");
            // Row 1's start is row 0's bottom edge. Dragging from just above it down by 46 px
            // makes row 0 three line units tall.
            int bottom = f.Grid.GetRowStart(1);
            Drag(f, 10, bottom - 1, 10, bottom + 45);
            Assert.Equal(3, f.Grid.TRows[0].Rows);
            Assert.Equal(3, ((Format)((Task)f.File.TasksIDs[1]).Styles["Gantt Chart"]).Rows);
            // Refreshing rebuilds the rows, so the final height must come from the task's stored
            // "Gantt Chart" format.
            f.Screen.RefreshScreen(true);
            Assert.Equal(3, f.Grid.TRows[0].Rows);
        }

        [Fact]
        public void BoldCellsDrawBold()
        {
            var f = WithTasks("Ab");
            f.Focus(0, Name);
            var plain = f.PaintGrid();
            f.Grid.UpdateTextStyle(TextStyleFields.Bold, true);
            Assert.True(f.Grid.GetTextStyle().Bold);
            var bold = f.PaintGrid();
            var at = f.Grid.GetCellLocation((TCell)f.Grid.TRows[0].Cells[Name]);
            // Counts pixels with red below 90 in a 60×18 area at the top-left of the Name cell.
            int Dark(AlveTra.PseudoDrawing.Bitmap b)
            {
                int n = 0;
                for (int x = at.X; x < at.X + 60; x++)
                    for (int y = at.Y; y < at.Y + 18; y++)
                        if (b.GetPixel(x, y).R < 90) n++;
                return n;
            }
            // Bold text must add more than five dark pixels over the plain rendering of the same
            // text.
            Assert.True(Dark(bold) > Dark(plain) + 5);
        }
    }
}

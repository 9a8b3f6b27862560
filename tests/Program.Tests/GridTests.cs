/*
 * Covers editing and navigation in a ScreenFixture grid. Typing creates and schedules tasks, bad
 * input is refused, keys and clicks move the selection, control-click toggles rows or cells out of
 * a delete, scrolling stays in sync, and links and double-clicks call back out. Several grid
 * delegates (AddToolTip, OnFollowLink, ShowYesNoMessageBox, ShowTaskInfo) are replaced with
 * lambdas that capture what would have been shown.
 */
using System;
using System.Linq;
using AlveTra.GridControl;
using AlveTra.PseudoInteractions;
using Velvario.MPPPCL.Mpp;
using Xunit;

namespace Program.Tests
{
    public class GridTests
    {
        /// <summary>
        /// These are grid column positions in the default table, not field types.
        /// </summary>
        const int Name = 2, Duration = 3, Start = 4, Predecessors = 6;

        static ScreenFixture WithTasks(params string[] names)
        {
            var f = new ScreenFixture(new DateTime(2026, 12, 11));
            f.Focus(0, Name);
            foreach (var name in names)
                f.Type(name);
            return f;
        }

        /// <summary>
        /// Looks a task up by ID, which is its current row order, not its unique ID.
        /// </summary>
        static Task T(ScreenFixture f, int id) { return (Task)f.File.TasksIDs[id]; }

        [Fact]
        public void TypingInEmptyRowsCreatesAndSchedulesTasks()
        {
            var f = WithTasks("Design", "Build");
            Assert.Equal(new[] { "Design", "Build" }, f.Grid.TRows.Select(r => ((Task)r.Tag).Name));
            // A task created by typing starts at the project start and gets the default one-day
            // duration shown in the cell.
            Assert.Equal(f.File.ProjectHeader.StartDate, T(f, 2).Start);
            Assert.Equal("1 day", ((TCell)f.Grid.TRows[1].Cells[Duration]).Text);
            f.Focus(1, Duration);
            f.Type("3d");
            f.Focus(1, Predecessors);
            // Linking Build to the one-day Design moves Build to the next working day at 8:00.
            // Here that day falls after a weekend.
            f.Type("1");
            Assert.Equal(new DateTime(2026, 12, 14, 8, 0, 0), T(f, 2).Start);
            Assert.Equal("Mon 12/14/26", ((TCell)f.Grid.TRows[1].Cells[Start]).Text);
            f.Focus(0, Start);
            f.Type("12/16/26");
            // Moving Design's start reschedules Build to one day after Design's new start.
            Assert.Equal(new DateTime(2026, 12, 16, 8, 0, 0), T(f, 1).Start);
            Assert.Equal(new DateTime(2026, 12, 17, 8, 0, 0), T(f, 2).Start);
        }

        [Fact]
        public void BadValuesAreRefusedAndEscapeCancels()
        {
            var f = WithTasks("Design");
            f.Focus(0, Duration);
            f.Type("abc");
            // The refusal is reported through the fixture's message list, and the cell keeps its
            // old value.
            Assert.Equal(new[] { "The duration is not valid." }, f.Messages);
            Assert.Equal("1 day", ((TCell)f.Grid.TRows[0].Cells[Duration]).Text);
            f.Focus(0, Name);
            // Escape closes the editor and discards the typed name.
            f.Type("Other", Keys.Escape);
            Assert.Null(f.Editor);
            Assert.Equal("Design", T(f, 1).Name);
            f.Focus(1, Duration);
            // An invalid duration typed into the empty row below must not create a task.
            f.Type("abc");
            Assert.Single(f.Grid.TRows);
        }

        [Fact]
        public void KeysAndClicksMoveAndExtendTheSelection()
        {
            var f = WithTasks("A", "B", "C");
            f.Focus(0, Name);
            f.Press(Keys.Down);
            Assert.Same(f.Grid.TRows[1].Cells[Name], f.Grid.FocusedCell);
            f.Press(Keys.Tab);
            Assert.Same(f.Grid.TRows[1].Cells[Duration], f.Grid.FocusedCell);
            f.Press(Keys.Shift | Keys.Down);
            Assert.Equal(2, f.Grid.SelectedCells.Count);
            // Ctrl+Home goes to column 1 of row 0, not column 0.
            f.Press(Keys.Control | Keys.Home);
            Assert.Same(f.Grid.TRows[0].Cells[1], f.Grid.FocusedCell);

            int rowY = f.Grid.GetRowStart(2) + 5;
            // x=10 is in the row header, so the click selects the whole row.
            f.Grid.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, 10, rowY, 0));
            f.Grid.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, 10, rowY, 0));
            Assert.Equal(new object[] { f.Grid.TRows[2] }, f.Grid.SelectedRows.ToArray());
            var header = f.Grid.GetCellLocation((TCell)f.Grid.TRows[0].Cells[Duration]);
            // y=10 is in the column header, so the click selects the Duration column.
            f.Grid.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, header.X + 10, 10, 0));
            f.Grid.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, header.X + 10, 10, 0));
            Assert.Equal(new object[] { f.Grid.TColumns[Duration] }, f.Grid.SelectedColumns.ToArray());

            var cellAt = f.Grid.GetCellLocation((TCell)f.Grid.TRows[1].Cells[Start]);
            f.Grid.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, cellAt.X + 5, cellAt.Y + 5, 0));
            f.Grid.OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, cellAt.X + 5, cellAt.Y + 5, 0));
            // Home keeps the row and moves to column 1.
            f.Press(Keys.Home);
            Assert.Same(f.Grid.TRows[1].Cells[1], f.Grid.FocusedCell);

            // The tall grid puts y=1990 below the last row. The right-clicks there in the header
            // and in a cell column have no assertions, so the test passes only if they do not
            // throw.
            f.Grid.Size = new AlveTra.PseudoDrawing.Size(600, 2000);
            foreach (int x in new[] { 10, cellAt.X + 5 })
            {
                f.Grid.OnMouseDown(new MouseEventArgs(MouseButtons.Right, 1, x, 1990, 0));
                f.Grid.OnMouseUp(new MouseEventArgs(MouseButtons.Right, 1, x, 1990, 0));
            }
        }

        [Fact]
        public void ControlClickingASelectedRowOrCellLeavesItOutOfTheDelete()
        {
            var f = WithTasks("A", "B", "C", "D", "E", "F");
            // Selects the first row, then control-selects the rest and deletes. Listing an index
            // twice toggles it back out, so the input 0, 1, 2, 2 deletes only rows 0 and 1.
            void Toggle(Action<int> select, params int[] rows)
            {
                select(rows[0]);
                f.Grid.KeyControl = true;
                foreach (int row in rows.Skip(1))
                    select(row);
                f.Grid.KeyControl = false;
                f.Grid.DeleteTask();
            }
            Toggle(r => f.Grid.SelectRow(f.Grid.TRows[r]), 0, 1, 2, 2);
            Assert.Equal(new[] { "C", "D", "E", "F" }, f.Grid.TRows.Select(r => ((Task)r.Tag).Name));
            Toggle(r => f.Grid.SelectCell((TCell)f.Grid.TRows[r].Cells[Name]), 0, 1, 2, 2);
            Assert.Equal(new[] { "E", "F" }, f.Grid.TRows.Select(r => ((Task)r.Tag).Name));
        }

        [Fact]
        public void ScrollBarsAndAltArrowsScrollGridAndChartTogether()
        {
            var f = WithTasks("A", "B", "C");
            // Scrolling the screen's bar by 2 must move both the grid and the chart by the same
            // amount.
            f.Screen.vScrollBar.PerformScroll(2);
            Assert.Equal(2, f.Grid.vScrollBar_Value);
            Assert.Equal(2, f.Screen.ganttControl.gantt.vScroll);
            var start = f.Screen.ganttControl.gantt.mDate;
            // Alt+Right moves the chart's visible date forward one day, and Alt+Left moves it
            // back.
            f.Press(Keys.Alt | Keys.Right);
            Assert.Equal(start.AddDays(1), f.Screen.ganttControl.gantt.mDate);
            f.Press(Keys.Alt | Keys.Left);
            Assert.Equal(start, f.Screen.ganttControl.gantt.mDate);
        }

        [Fact]
        public void HoveringACutOffNameShowsItAsTooltip()
        {
            var f = WithTasks("A task whose name is far longer than its column");
            string shown = null;
            f.Grid.AddToolTip = (cell, text) => shown = text;
            var cellAt = f.Grid.GetCellLocation((TCell)f.Grid.TRows[0].Cells[Name]);
            // Hovering inside the cut-off Name cell must pass the full name to AddToolTip.
            f.Grid.OnMouseMove(new MouseEventArgs(MouseButtons.None, 0, cellAt.X + 20, cellAt.Y + 5, 0));
            Assert.Equal("A task whose name is far longer than its column", shown);
        }

        [Fact]
        public void ClickingAHyperlinkMarkFollowsItAfterAWarningWhenUnsafe()
        {
            var f = WithTasks("A", "B");
            string followed = null, warned = null;
            f.Grid.OnFollowLink = link => followed = link;
            f.Grid.ShowYesNoMessageBox = (text, caption) => { warned = text; return false; };
            T(f, 1).SetField((int)MppTask.FieldType.Hyperlink, "https://example.org/plan");
            T(f, 2).SetField((int)MppTask.FieldType.Hyperlink, "file:///tmp/run.sh");
            f.Screen.RefreshScreen(false);
            // The offset of (+5, +8) into column 1 is expected to land on the hyperlink mark.
            var mark = f.Grid.GetCellLocation((TCell)f.Grid.TRows[0].Cells[1]);
            f.Grid.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, mark.X + 5, mark.Y + 8, 0));
            // The https link is followed directly, without any yes/no warning.
            Assert.Equal("https://example.org/plan", followed);
            Assert.Null(warned);
            followed = null;
            mark = f.Grid.GetCellLocation((TCell)f.Grid.TRows[1].Cells[1]);
            // The file link triggers a warning instead. Answering no leaves it unfollowed.
            f.Grid.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, mark.X + 5, mark.Y + 8, 0));
            Assert.StartsWith("Hyperlinks can be harmful", warned);
            Assert.Null(followed);
        }

        [Fact]
        public void DoubleClickingATaskShowsItsInformation()
        {
            var f = WithTasks("A", "B");
            Task shown = null;
            f.Grid.ShowTaskInfo = (task, field) => shown = task;
            var cellAt = f.Grid.GetCellLocation((TCell)f.Grid.TRows[1].Cells[Duration]);
            // The double-click event carries no position, so MousePosition is set first. That
            // points it at row 1, whose task has ID 2.
            f.Grid.MousePosition = new AlveTra.PseudoDrawing.Point(cellAt.X + 5, cellAt.Y + 5);
            f.Grid.OnDoubleClick(EventArgs.Empty);
            Assert.Same(T(f, 2), shown);
        }
    }
}

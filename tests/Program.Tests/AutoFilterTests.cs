/*
 * Checks the Name column's auto-filter from start to finish. Once the filter is switched on and
 * the grid painted, the column has a visible filter button whose values are "(All)" plus each
 * distinct name once. Choosing a value leaves only matching rows and puts grid and chart scrolling
 * back to 0. Choosing "(All)" or switching the filter off shows every row again, and switching it
 * back on builds a new button.
 */
using System;
using System.Linq;
using AlveTra.Autofilter;
using AlveTra.GridControl;
using AlveTra.Main;
using Velvario.MPPPCL.Mpp;
using Xunit;

namespace Program.Tests
{
    public class AutoFilterTests
    {
        const int Name = 2;

        [Fact]
        public void ChoosingAValueShowsOnlyItsTasksInGridAndChart()
        {
            var f = new ScreenFixture(new DateTime(2026, 12, 11));
            TAutoFilterButton.BuildAutofilterButton = (grid, column) => new AutoFilterButton(grid, column);
            f.Grid.NativeGrid = new System.Windows.Forms.Control();
            f.Focus(0, Name);
            // Rows get A, B, A in that order, so the value list holds A once and choosing A should
            // leave two rows.
            foreach (var n in new[] { "A", "B", "A" })
                f.Type(n);
            string[] Shown() => f.Grid.TRows.Select(r => ((Task)r.Tag).Name).ToArray();

            AutoFilterButton.SetActive(f.Screen, true);
            f.PaintGrid();
            var button = f.Grid.TColumns[Name].RightButton;
            Assert.IsType<AutoFilterButton>(button);
            Assert.True(button.ButtonVisible);
            // Filters are keyed by task field type, not by the grid column index 2 used for
            // TColumns.
            var filter = (ColumnAutoFilter)f.Screen.View.AutoFilter.Columns[(int)MppTask.FieldType.Name];
            Assert.Equal(new[] { "(All)", "A", "B" }, AutoFilterButton.Values(f.File, filter));

            // The grid is scrolled first so that the asserts below show choosing a value resets
            // the scroll.
            f.Screen.vScrollBar.PerformScroll(2);
            AutoFilterButton.Choose(filter, "A");

            Assert.Equal(new[] { "A", "A" }, Shown());
            Assert.Equal(0, f.Grid.vScrollBar_Value);
            Assert.Equal(0, f.Screen.ganttControl.gantt.vScroll);
            Assert.Equal(3, f.Screen.ganttControl.gantt.AllTasks.Count);
            AutoFilterButton.Choose((ColumnAutoFilter)f.Screen.View.AutoFilter.Columns[(int)MppTask.FieldType.Name], "(All)");
            Assert.Equal(new[] { "A", "B", "A" }, Shown());

            AutoFilterButton.Choose((ColumnAutoFilter)f.Screen.View.AutoFilter.Columns[(int)MppTask.FieldType.Name], "B");
            AutoFilterButton.SetActive(f.Screen, false);
            Assert.Equal(new[] { "A", "B", "A" }, Shown());
            f.PaintGrid();
            Assert.False(button.ButtonVisible);
            Assert.Null(f.Grid.TColumns[Name].RightButton);
            AutoFilterButton.SetActive(f.Screen, true);
            f.PaintGrid();
            Assert.NotSame(button, f.Grid.TColumns[Name].RightButton);
            Assert.True(f.Grid.TColumns[Name].RightButton.ButtonVisible);
        }
    }
}

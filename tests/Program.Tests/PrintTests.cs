/*
 * Tests grid printing, checking how PrintData advances through rows page by page when the preview
 * is rendered or driven directly with PrintStart and Print. One fixture holds 60 chained tasks,
 * more than fit on one page. Another fixture has no tasks and checks that the print is cancelled.
 */
using System;
using System.Linq;
using AlveTra.Main;
using AlveTra.PseudoInteractions;
using Velvario.MPPPCL.Mpp;
using Xunit;

namespace Program.Tests
{
    public class PrintTests
    {
        [Fact]
        public void PreviewPrintsWholeRowsPageByPageThenTheChart()
        {
            var f = new ScreenFixture(new DateTime(2026, 12, 11));
            var view = f.File.Views[0];
            for (int i = 1; i <= 60; i++)
                view.InsertTask(999).SetField((int)MppTask.FieldType.Name, "Task " + i);
            // Links each task to the one before it, making a 60-task chain.
            for (int i = 2; i <= 60; i++)
                ((Task)f.File.TasksIDs[i]).SetField((int)MppTask.FieldType.Predecessors, (i - 1).ToString());
            f.Screen.RefreshScreen(true);

            var pages = PrintPreview.Render(f.Screen);
            var grid = f.Grid;
            // The 60 rows take two grid pages and end at row index 59, the last index counting
            // from zero. The chart pages come after them, so at least four pages in total are
            // expected.
            Assert.Equal(2, grid.PrintData.TotalPages);
            Assert.Equal(59, grid.PrintData.InformationRowFinish);
            Assert.True(pages.Count >= 4);

            // The 10×10 bitmap is only a drawing target. The page bounds come from the rectangle
            // passed below.
            var first = new AlveTra.PseudoDrawing.Graphics(System.Drawing.Graphics.FromImage(new System.Drawing.Bitmap(10, 10)));
            // PrintStart sets up the paging. Each Print call then prints one page and reports
            // whether more follow.
            grid.PrintStart(null, new PrintEventArgs(), f.Screen);
            var e = new PrintPageEventArgs(first, new AlveTra.PseudoDrawing.Rectangle(40, 40, 1020, 770), new PageSettings());
            grid.Print(null, e);
            Assert.True(e.HasMorePages);
            Assert.Equal(0, grid.PrintData.InformationRowVisibleStart);
            int last = grid.PrintData.InformationRowFinish;
            grid.Print(null, e);
            Assert.False(e.HasMorePages);
            // The second page starts at the row after the first page's last row.
            Assert.Equal(last + 1, grid.PrintData.InformationRowVisibleStart);
        }

        [Fact]
        public void GridPrintOfNoTasksIsCancelled()
        {
            var f = new ScreenFixture(new DateTime(2026, 12, 11));
            var start = new PrintEventArgs();
            f.Grid.PrintStart(null, start, f.Screen);
            Assert.True(start.Cancel);
        }
    }
}

/*
 * Tests the Resource Usage view. Its fixture assigns Design to Ann, and assigns Build, two days
 * long and after Design, to Ann and Bob. The view lists an Unassigned group and then each resource
 * followed by its assignments, and WorkOf gives the minutes a row works in a date range. The tests
 * cover work totals and chart painting, collapsing, and inserting, deleting, cutting and pasting
 * resources, reading both the visible rows and the file's resource list.
 */
using System;
using System.Linq;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Velvario.HPV_Solo.Screens.Resource_Usage;
using Velvario.MPPPCL.Mpp;
using Xunit;

namespace Program.Tests
{
    public class ResourceUsageTests
    {
        const int Name = 2;

        /// <summary>
        /// The tasks are set up through the Gantt view first. Switching to Resource Usage
        /// afterwards builds its rows from them.
        /// </summary>
        static ScreenFixture Usage()
        {
            var f = new ScreenFixture(new DateTime(2026, 12, 14));
            var view = f.File.Views[0];
            view.InsertTask(99).SetField((int)MppTask.FieldType.Name, "Design");
            view.InsertTask(99).SetField((int)MppTask.FieldType.Name, "Build");
            var design = (Task)f.File.TasksIDs[1];
            var build = (Task)f.File.TasksIDs[2];
            design.SetField((int)MppTask.FieldType.ResourceNames, "Ann");
            build.SetField((int)MppTask.FieldType.Duration, "2d");
            build.SetField((int)MppTask.FieldType.Predecessors, "1");
            build.SetField((int)MppTask.FieldType.ResourceNames, "Ann,Bob");
            f.App.SwitchToView("Resource Usage");
            f.Grid.Size = new Size(400, 300);
            return f;
        }

        /// <summary>
        /// Skips collapsed rows and returns the Name cell text of each visible row.
        /// </summary>
        static string[] Rows(ScreenFixture f) { return f.Grid.TRows.Where(r => r.Visible).Select(r => ((TCell)r.Cells[Name]).Text).ToArray(); }

        [Fact]
        public void ResourcesListTheirAssignmentsWithTheirWorkPerDay()
        {
            var f = Usage();
            Assert.Equal(new[] { "Unassigned", "Ann", "Design", "Build", "Bob", "Build" }, Rows(f));
            var ann = f.Grid.TRows[1];
            var monday = new DateTime(2026, 12, 14);
            // Design is one day for Ann on Monday, which is 480 minutes.
            Assert.Equal(8 * 60, ResourceUsageGen.WorkOf(ann, monday, monday.AddDays(1)));
            // Build starts Tuesday, so row 3 (Ann's Build) has 480 minutes that day and row 4
            // (Bob) has none on Monday.
            Assert.Equal(8 * 60, ResourceUsageGen.WorkOf(f.Grid.TRows[3], monday.AddDays(1), monday.AddDays(2)));
            Assert.Equal(0, ResourceUsageGen.WorkOf(f.Grid.TRows[4], monday, monday.AddDays(1)));
            // Ann's total is 8 hours for Design plus 16 for Build, giving 24.
            Assert.Equal("24 hrs", ((TCell)ann.Cells[3]).Text);

            var panel = ((SResourceUsage)f.App.upperView).panelResUsage;
            panel.Size = new Size(300, 200);
            var bmp = new Bitmap(300, 200);
            using (var g = Graphics.FromImage(bmp))
                panel.PerformPaint(new PaintEventArgs(g, new Rectangle(0, 0, 300, 200)));
            int dark = 0;
            // Skips the header and the Unassigned row to sample Ann's row. The first 36 px are
            // where the test expects the Monday hours to be painted.
            int y = f.Grid.TColumns.Height + f.Grid.TRows[0].Height + 5;
            for (int x = 0; x < 36; x++)
                for (int dy = 0; dy < 10; dy++)
                    if (bmp.GetPixel(x, y + dy).R < 100) dark++;
            Assert.True(dark > 5, "Ann's Monday hours are drawn");
        }

        [Fact]
        public void CollapsingAResourceHidesItsAssignments()
        {
            var f = Usage();
            var view = f.File.Views[0];
            // A task with no resource appears under Unassigned, so re-switching the view lists
            // Plan there.
            view.InsertTask(99).SetField((int)MppTask.FieldType.Name, "Plan");
            f.App.SwitchToView("Resource Usage");
            Assert.Equal(new[] { "Unassigned", "Plan", "Ann", "Design", "Build", "Bob", "Build" }, Rows(f));
            var box = f.Grid.GetCellLocation((TCell)f.Grid.TRows[2].Cells[Name]);
            // The offset of (+7, +8) into Ann's Name cell is expected to hit the expand box,
            // hiding her assignment rows.
            f.Grid.OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, box.X + 7, box.Y + 8, 0));
            Assert.Equal(new[] { "Unassigned", "Plan", "Ann", "Bob", "Build" }, Rows(f));
            f.Focus(2, Name);
            f.Grid.InsertResource();
            Assert.Equal(new[] { "Unassigned", "Plan", "<New Resource>", "Ann", "Bob", "Build" }, Rows(f));
            // Row indexes still count the hidden rows: Unassigned 0, Plan 1, new resource 2, Ann
            // 3, hidden Design 4, hidden Build 5, so Bob is 6.
            f.Focus(6, Name);
            f.Grid.CutResource();
            Assert.Equal(new[] { "<New Resource>", "Ann" }, f.File.AllResources.Cast<Resource>().Select(r => r.Name));
            // CollapseAll also hides Plan under Unassigned.
            f.Grid.CollapseAll();
            Assert.Equal(new[] { "Unassigned", "<New Resource>", "Ann" }, Rows(f));
        }

        [Fact]
        public void ResourceCommandsInsertDeleteCutAndPaste()
        {
            var f = Usage();
            f.Focus(1, Name);
            f.Grid.InsertResource();
            Assert.Equal(new[] { "<New Resource>", "Ann", "Bob" }, f.File.AllResources.Cast<Resource>().Select(r => r.Name));
            f.Focus(1, Name);
            f.Grid.DeleteResource();
            // After the delete the rows are Unassigned, Ann, Design, Build and Bob, so row 4 is
            // Bob. Cutting him removes him from Build's resource names too.
            f.Focus(4, Name);
            f.Grid.CutResource();
            Assert.Equal(new[] { "Ann" }, f.File.AllResources.Cast<Resource>().Select(r => r.Name));
            Assert.Equal("Ann", ((Task)f.File.TasksIDs[2]).ResourceNames);
            f.Focus(1, Name);
            // Pasting at Ann's row puts Bob back in front of her.
            f.Grid.PasteResource();
            Assert.Equal(new[] { "Bob", "Ann" }, f.File.AllResources.Cast<Resource>().Select(r => r.Name));
        }
    }
}

/*
 * Checks Gantt chart drawing on three linked tasks. Bars are painted at their dates with a blue
 * link between them, and the chart keeps its scroll in step with the grid after an insert and
 * after switching views. The timescale header draws a label on each of its three tiers and answers
 * date tips.
 */
using System;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Velvario.MPPPCL.Mpp;
using Xunit;

namespace Program.Tests
{
    public class ChartTests
    {
        /// <summary>
        /// Gives A 3 days, B 2 days after A, and C 0 days after B, then sizes the chart to the
        /// 400-by-200 bitmap the tests paint into.
        /// </summary>
        static ScreenFixture FridayScreen()
        {
            var f = new ScreenFixture(new DateTime(2026, 12, 11));
            var view = f.File.Views[0];
            foreach (var name in new[] { "A", "B", "C" })
                view.InsertTask(99).SetField((int)MppTask.FieldType.Name, name);
            ((Task)f.File.TasksIDs[1]).SetField((int)MppTask.FieldType.Duration, "3d");
            ((Task)f.File.TasksIDs[2]).SetField((int)MppTask.FieldType.Duration, "2d");
            ((Task)f.File.TasksIDs[2]).SetField((int)MppTask.FieldType.Predecessors, "1");
            ((Task)f.File.TasksIDs[3]).SetField((int)MppTask.FieldType.Duration, "0d");
            ((Task)f.File.TasksIDs[3]).SetField((int)MppTask.FieldType.Predecessors, "2");
            f.Screen.RefreshScreen(true);
            f.Screen.ganttControl.Size = new Size(400, 200);
            return f;
        }

        /// <summary>
        /// Blue must be over 200 and red strictly between 100 and 160, so the white background and
        /// the pure blue link line (red 0) both fail.
        /// </summary>
        static bool IsBar(Color c) { return c.B > 200 && c.R > 100 && c.R < 160; }

        [Fact]
        public void BarsStandAtTheirDatesWithTheLinkBetweenThem()
        {
            var f = FridayScreen();
            var chart = f.Screen.ganttControl;
            var bmp = new Bitmap(400, 200);
            using (var g = Graphics.FromImage(bmp))
                chart.PerformPaint(new PaintEventArgs(g, new Rectangle(0, 0, 400, 200)));
            int top = chart.HeaderHeight;
            // These sample points lie 20 pixels apart below the header and are taken as the first
            // and second task rows.
            int rowA = top + 10, rowB = top + 30;
            Assert.True(IsBar(bmp.GetPixel(50, rowA)));
            Assert.False(IsBar(bmp.GetPixel(50, rowB)));
            Assert.True(IsBar(bmp.GetPixel(120, rowB)));
            Assert.False(IsBar(bmp.GetPixel(120, rowA)));
            bool link = false;
            // Looks for exact Color.Blue between the two rows around x 90 to 109, where A's bar
            // ends and B's begins.
            for (int x = 90; x < 110; x++)
                for (int y = rowA; y < rowB; y++)
                    link |= bmp.GetPixel(x, y) == Color.Blue;
            Assert.True(link);
            var b = (Task)f.File.TasksIDs[2];
            // One relation runs from A to B and one from B to C.
            Assert.Equal(2, chart.gantt.allRelations.Count);
            Assert.True(b.DrawStart > ((Task)f.File.TasksIDs[1]).DrawStart);

            // Adds T4 to T45, making 45 tasks, so the view can scroll to row 35.
            for (int i = 4; i <= 45; i++)
                f.File.Views[0].InsertTask(99).SetField((int)MppTask.FieldType.Name, "T" + i);
            f.Screen.RefreshScreen(true);
            f.Screen.vScrollBar.PerformScroll(35);
            f.Focus(39, 2);
            // Inserting at row 39 while scrolled to 35 must leave both grid and chart at 35.
            f.Press(Keys.Insert);
            Assert.Equal(35, f.Grid.vScrollBar_Value);
            Assert.Equal(35, chart.gantt.vScroll);
            f.App.SwitchToView("Resource Usage");
            f.App.SwitchToView("Gantt Chart");
            Assert.Equal(f.Grid.vScrollBar_Value_Real, chart.gantt.vScroll);
        }

        [Fact]
        public void HeaderLabelsItsTiersAndAnswersTips()
        {
            var f = FridayScreen();
            var header = f.Screen.ganttControl.header;
            // The header is 51 pixels high and is read as three tiers of 17 pixels, with labels
            // sought between pixels 3 and 13 of each tier.
            var bmp = new Bitmap(400, 51);
            using (var g = Graphics.FromImage(bmp))
            {
                g.SetClip(new Rectangle(0, 0, 400, 51), CombineMode.Replace);
                header.Draw(g, true);
            }
            for (int tier = 0; tier < 3; tier++)
            {
                int dark = 0;
                for (int x = 0; x < 400; x++)
                    for (int y = tier * 17 + 3; y < tier * 17 + 14; y++)
                        if (bmp.GetPixel(x, y).R < 100) dark++;
                Assert.True(dark > 10, "tier " + tier + " has a label");
            }
            int line = 0;
            for (int x = 0; x < 400; x++)
                if (bmp.GetPixel(x, 33).R < 200) line++;
            Assert.True(line > 300, "a separator between the middle and bottom tiers");
            // x 25 in the bottom tier should read as 12 December in the short date pattern. A
            // point far past the drawn width gives empty text.
            var tip = header.GetTipPoint(25, 40);
            Assert.Equal(new DateTime(2026, 12, 12).ToString("d"), header.GetTipText(tip));
            Assert.Equal("", header.GetTipText(header.GetTipPoint(5000, 40)));
        }
    }
}

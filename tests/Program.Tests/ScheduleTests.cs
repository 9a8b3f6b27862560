/*
 * Tests check how a project schedules tasks once its fields are set the way a user sets them.
 * FridayProject builds three linked tasks from the shared Friday start. Each test takes a fresh
 * copy, changes durations, links, outline levels or resource names through SetField, and then
 * checks the dates, texts, roll-ups and resources that follow. When an input is refused, the tests
 * check that a FormatException is thrown and that the earlier value is kept.
 */
using System;
using System.Linq;
using Velvario.MPPPCL.Mpp;
using Xunit;

namespace Program.Tests
{
    public class ScheduleTests
    {
        /// <summary>
        /// The project start. The first task begins at 8:00 on this day, and the weekend after it
        /// is skipped.
        /// </summary>
        static readonly DateTime Friday = new DateTime(2026, 12, 11);

        /// <summary>
        /// A project started on a Friday with A (3d), B (2d, after A), C (0d, after B).
        /// </summary>
        public static MPPFile FridayProject()
        {
            // A, B and C are named first, so they exist before the durations and links below refer
            // to them by ID 1, 2 and 3.
            var file = new MPPFile(Friday);
            var view = file.Views[0];
            foreach (var name in new[] { "A", "B", "C" })
                view.InsertTask(99).SetField((int)MppTask.FieldType.Name, name);
            Task(file, 1).SetField((int)MppTask.FieldType.Duration, "3d");
            Task(file, 2).SetField((int)MppTask.FieldType.Duration, "2d");
            Task(file, 2).SetField((int)MppTask.FieldType.Predecessors, "1");
            Task(file, 3).SetField((int)MppTask.FieldType.Duration, "0d");
            Task(file, 3).SetField((int)MppTask.FieldType.Predecessors, "2");
            return file;
        }

        /// <summary>
        /// Looks a task up by its ID in the file's table and casts it to Task.
        /// </summary>
        static Task Task(MPPFile file, int id) { return (Task)file.TasksIDs[id]; }

        [Fact]
        public void SuccessorsFollowTheirPredecessorsInWorkingTime()
        {
            var file = FridayProject();
            var a = Task(file, 1); var b = Task(file, 2); var c = Task(file, 3);
            // A takes three working days: Friday, Monday and Tuesday, ending Tuesday at 17:00. B
            // starts on the next working morning, Wednesday at 8:00.
            Assert.Equal(Friday.AddHours(8), a.Start);
            Assert.Equal(new DateTime(2026, 12, 15, 17, 0, 0), a.Finish);
            Assert.Equal(new DateTime(2026, 12, 16, 8, 0, 0), b.Start);
            Assert.Equal(new DateTime(2026, 12, 17, 17, 0, 0), b.Finish);
            // C has a zero-day duration, so it becomes a milestone sitting on B's finish.
            Assert.True(c.Milestone.Bool);
            Assert.Equal(b.Finish, c.Start);
            Assert.Equal("Wed 12/16/26", b.GetTaskFieldText((int)MppTask.FieldType.Start, 0, null));
        }

        [Fact]
        public void LinkTypesAndLagsPlaceTheSuccessor()
        {
            var file = FridayProject();
            var b = Task(file, 2); var c = Task(file, 3);
            // With a start-to-start link and two days of lag, B starts two working days after A's
            // Friday start, which is Tuesday at 8:00.
            b.SetField((int)MppTask.FieldType.Predecessors, "1SS+2d");
            Assert.Equal(new DateTime(2026, 12, 15, 8, 0, 0), b.Start);
            Assert.Equal("1SS+2 days", b.Predecessors);
            c.SetField((int)MppTask.FieldType.Duration, "1d");
            c.SetField((int)MppTask.FieldType.Predecessors, "2FF");
            Assert.Equal(b.Finish, c.Finish);
            // The link 3 is refused because C already depends on A through B. The link 9 is
            // refused because there is no task 9. Neither failure changes the stored links.
            Assert.Throws<FormatException>(() => Task(file, 1).SetField((int)MppTask.FieldType.Predecessors, "3"));
            Assert.Throws<FormatException>(() => b.SetField((int)MppTask.FieldType.Predecessors, "9"));
            Assert.Equal("1SS+2 days", b.Predecessors);
        }

        [Fact]
        public void DurationsAreReadInWorkingTimeAndBadTextIsRefused()
        {
            var file = FridayProject();
            var a = Task(file, 1);
            a.SetField((int)MppTask.FieldType.Duration, "2w");
            // Two weeks are read as ten working days of 480 minutes each.
            Assert.Equal(10 * 480, a.Duration);
            Assert.Equal("2 wks", a.GetTaskFieldText((int)MppTask.FieldType.Duration, 0, null));
            var e = Assert.Throws<FormatException>(() => a.SetField((int)MppTask.FieldType.Duration, "abc"));
            Assert.Equal("The duration is not valid.", e.Message);
            Assert.Equal(10 * 480, a.Duration);
            a.SetField((int)MppTask.FieldType.Duration, "4h");
            Assert.Equal("4 hrs", a.GetTaskFieldText((int)MppTask.FieldType.Duration, 0, null));
            // Four hours from the 8:00 start ends at 12:00 on the same day.
            Assert.Equal(new DateTime(2026, 12, 11, 12, 0, 0), a.Finish);
        }

        [Fact]
        public void SummaryTasksSpanAndRollUpTheirSubtasks()
        {
            var file = FridayProject();
            var view = file.Views[0];
            var b = Task(file, 2); var c = Task(file, 3);
            c.SetField((int)MppTask.FieldType.Predecessors, "");
            c.SetField((int)MppTask.FieldType.Duration, "2d");
            Assert.True(view.IndentTasks(new[] { b, c }.ToList(), 1));
            var a = Task(file, 1);
            Assert.True(a.Summary.Bool);
            Assert.Equal(b.Start, a.Start);
            Assert.Equal(new[] { b.Finish, c.Finish }.Max(), a.Finish);
            b.SetField((int)MppTask.FieldType.PercentComplete, "50");
            // The summary weights each subtask by its duration. B is 50% done and C is 0% done
            // over two days each, which gives (960×50 + 960×0) / 1920 = 25.
            Assert.Equal(25, a.PercentComplete);
            // The indent is capped at one level below B, so C reaches level 3 and not 6.
            Assert.True(view.IndentTasks(new[] { c }.ToList(), 5));
            Assert.Equal(3, c.OutlineLevel);
            Assert.True(b.Summary.Bool);
            // A summary task's duration comes from its subtasks, so setting it directly is
            // refused.
            Assert.Throws<FormatException>(() => a.SetField((int)MppTask.FieldType.Duration, "5d"));
            Assert.True(view.OutdentTasks(new[] { b, c }.ToList(), 1));
            Assert.Equal(new[] { 1, 2 }, new[] { b.OutlineLevel, c.OutlineLevel });
            Assert.False(a.Summary.Bool);
        }

        [Fact]
        public void ResourceNamesCreateResourcesAndAssignments()
        {
            var file = FridayProject();
            var a = Task(file, 1);
            a.SetField((int)MppTask.FieldType.ResourceNames, "Ann,Bob");
            Task(file, 2).SetField((int)MppTask.FieldType.ResourceNames, "Ann");
            Assert.Equal(new[] { "Ann", "Bob" }, file.AllResources.Cast<Resource>().Select(r => r.Name));
            var ann = (Resource)file.AllResources[0];
            Assert.Equal(2, ann.ResourceAssignments.Count);
            // Ann works on A (24 hours) and B (16 hours), which gives 40 hours of work.
            Assert.Equal("40 hrs", ann.GetResourceFieldText((int)MppResource.FieldType.Work, 0, null));
            a.SetField((int)MppTask.FieldType.ResourceNames, "Bob");
            // Replacing A's resource names removes Ann's assignment on A and keeps her assignment
            // on B.
            Assert.Single(ann.ResourceAssignments);
        }
    }
}

/*
 * Runs one end-to-end test: an in-process SignalR host serves a temporary copy of a sample
 * project, and the test drives the singleton CollaborationManager against it through a
 * collaborative Gantt chart screen. Two Dialog objects record text, visibility and close counts,
 * and Until polls those records and the file until each networked step is visible. The steps run
 * in a fixed order: connect, receive the shared project and user list, edit a duration, indent and
 * undo, paint another user's focused cell, then reconnect twice. Each later Start is preceded by
 * Disconnect, because the manager instance is shared.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using AlveTra.Collaborative_Gantt_Chart;
using AlveTra.Main;
using AlveTra.Screens;
using CollaborationServer;
using Velvario.HPV_Solo.Screens.Resource_Usage;
using Velvario.MPPPCL.Mpp;
using Xunit;

namespace Program.Tests
{
    public class CollaborationTests
    {
        /// <summary>
        /// Serves as both the connection dialog and the auto-close dialog. It keeps the last main
        /// text and whether it is showing. Every SetAction call drops its callback, so no button
        /// action ever runs.
        /// </summary>
        class Dialog : ICollaborationInfoDialog, ITaskUpdateAutoCloseSessionDialog
        {
            public string Text;
            public bool Shown;
            public bool ConnectIsShown { get; set; }
            public void SetMainText(string text) { Text = text; }
            public void ShowDialogNonBlocking() { Shown = true; }
            /// <summary>
            /// Counts only closes of a dialog that was showing. A positive count proves a prompt
            /// really appeared and was then dismissed.
            /// </summary>
            public int Closed;
            public void CloseDialog()
            {
                if (Shown)
                    Closed++;
                Shown = false;
            }
            public void SetActionOnConnect(Action action) { }
            public void SetActionOnCancel(Action action) { }
            public void Initalize(int seconds) { }
            public void ShowDialog() { Shown = true; }
            public void SetActionOnYes(Action action) { }
            public void SetActionOnNo(Action action) { }
        }

        /// <summary>
        /// Checks the condition before the deadline, so a condition that is already true passes at
        /// once. Otherwise it sleeps 100 ms between checks and fails with the given description
        /// once the timeout passes, which defaults to 20 seconds.
        /// </summary>
        static void Until(Func<bool> condition, string what, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out waiting for " + what);
                Thread.Sleep(100);
            }
        }

        [Fact]
        public void SharedEditsGoThroughTheServerAndComeBack()
        {
            // The server's stand-in shares this process's thread pool, and each open stream holds a thread.
            ThreadPool.SetMinThreads(32, 32);
            // Uses a GUID-named folder, so each run gets a project copy of its own for the hub to
            // read and write.
            string folder = Path.Combine(Path.GetTempPath(), "collab-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            // The relative path climbs five levels from the test output directory, so it depends
            // on the build output layout.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/CollaborationServer/projects/sample.json"), Path.Combine(folder, "sample.json"));
            var host = new SignalRHost("http://127.0.0.1:18085/", new MppHub(folder, 5));
            // A background thread does not keep the test process alive after the test ends.
            new Thread(host.Run) { IsBackground = true }.Start();

            // Maps the "Resource Usage" view name to its own screen and every other name to the
            // collaborative Gantt chart.
            var app = new MainApp(name => name == "Resource Usage" ? new SResourceUsage() : new CollaborativeGanttChart());
            AlveTra.GridControl.TColumn.ColumnImages = new AlveTra.PseudoDrawing.ImageList();
            var file = new MPPFile();
            app.OpenFile(file, "Gantt Chart");
            var screen = (CollaborativeGanttChart)app.upperView;
            // Runs callbacks synchronously on whichever thread delivers them, since no UI message
            // loop exists here.
            screen.InvokeOnMainThread = a => a();
            var status = new CollaborationStatus(new System.Windows.Forms.StatusStrip());
            var dialog = new Dialog();
            var manager = CollaborationManager.Instance;
            manager.InvokeOnMainThread = a => a();
            bool undo = false;
            // Keeps only the undo half of the enable event.
            app.UndoRedoEnableChanged += (u, r) => undo = u;
            var autoClose = new Dialog();
            manager.Init(screen, status, dialog, autoClose);
            manager.Start(file, "Ann", "sample", 300);

            // Passes only once the connection dialog has been shown, closed at least once and is
            // not showing again.
            Until(() => dialog.Closed > 0 && !dialog.Shown, "the connection");
            Until(() => file.AllTasks.Count == 5 && screen.gridControl.TRows.Count == 4, "the shared project");
            Until(() => status.NameAndColors.Count == 1, "the users");
            Assert.Equal("Ann", status.NameAndColors[0].Name);
            var design = file.getTaskByUniqueID(1);
            // The edit goes through the file's action path, so it reaches the server. The test
            // then waits for 5 × 480 = 2400 minutes to come back as the duration.
            design.ParentFile.TaskSetFieldAction(design, (int)MppTask.FieldType.Duration, "5d");
            Until(() => file.getTaskByUniqueID(1).Duration == 5 * 480, "the edit");
            Assert.Equal(new DateTime(2026, 12, 21, 8, 0, 0), file.getTaskByUniqueID(2).Start);
            // Only an edit that went through the action path should enable undo.
            Until(() => undo, "undo to be enabled");

            screen.gridControl.SelectRow(screen.gridControl.TRows[1]);
            screen.gridControl.IndentSelected();
            // The indent is applied to the row under task 1, so task 1 becomes a summary.
            Until(() => file.getTaskByUniqueID(1).Summary.Bool, "the indent");

            manager.Undo();
            Until(() => !file.getTaskByUniqueID(1).Summary.Bool, "the undo");

            // Registers user 99 so that UpdateFocusCells can resolve the name used for the
            // tooltip.
            manager.OnlineUsers[99] = new CollaborationService.Shared.Models.UserModel { Id = 99, Name = "Bob" };
            screen.UpdateFocusCells(new[] { new CollaborationService.Shared.Models.FocusCellModel { UserId = 99, Color = unchecked((int)0xFF1E88E5), TaskUniqueId = 3, FieldType = (int)MppTask.FieldType.Name } });
            var cell = screen.gridControl.TRows[2].Cells.Cast<AlveTra.GridControl.TCell>().First(c => c.PColumn.FieldType == (int)MppTask.FieldType.Name);
            Assert.Equal(AlveTra.PseudoDrawing.Color.FromArgb(unchecked((int)0xFF1E88E5)), cell.CollaborationColor);
            Assert.Equal("Bob", cell.TooltipInCollaborative);

            manager.Disconnect();
            // The only change from the first Start is the much smaller last argument. With it, the
            // auto-close dialog is expected to appear within six seconds.
            manager.Start(file, "Ann", "sample", 2);
            Until(() => autoClose.Shown, "the inactivity warning", 6);
            manager.Disconnect();
            // With an unknown project name, the failure text is expected in the main dialog, and
            // the connect option stays hidden.
            manager.Start(file, "Ann", "nosuchfile", 300);
            Until(() => dialog.Shown && dialog.Text == "Can't open the file.", "the failure");
            Assert.False(dialog.ConnectIsShown);
            manager.Disconnect();
        }
    }
}

using System;
using AlveTra;
using AlveTra.Main;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;
using Velvario.HPV_Solo.Screens.Resource_Usage;
using Velvario.MPPPCL.Mpp;

// The program has one Global.app, so tests run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Program.Tests
{
    /// <summary>
    /// A program as the start joins it, without a window: MainApp, a project and its screens.
    /// </summary>
    public class ScreenFixture
    {
        public ScreenFixture(DateTime start)
        {
            App = new MainApp(name => name == "Resource Usage" ? new SResourceUsage() : new SGanttChart());
            AlveTra.GridControl.TColumn.ColumnImages = new ImageList();
            AlveTra.GridControl.TColumn.ColumnImages.Images.Add(new Bitmap(12, 12));
            File = new MPPFile(start);
            App.OpenFile(File, "Gantt Chart");
            Screen.Size = new Size(1000, 500);
            Grid.Size = new Size(600, 500);
            Grid.ShowMessageBox = (text, caption) => Messages.Add(text);
            Grid.NativeFocused = () => true;
            Grid.OnShowEditControl = (cell, key) => Editor = key != 0 ? ((char)key).ToString() : cell.Text;
            Grid.ExistEditControl = () => Editor != null;
            Grid.GetTextEditControl = () => Editor;
            Grid.OnHideEditControl = () => Editor = null;
            Grid.EditControlChanged += c => { if (c == null) Editor = null; };
        }

        /// <summary>
        /// The text of the cell editor while one is open, as the window's TextBox holds it.
        /// </summary>
        public string Editor { get; set; }

        /// <summary>
        /// Types text into the focused cell as a user does, then presses key (Return, Escape...).
        /// </summary>
        public void Type(string text, Keys key = Keys.Return)
        {
            Grid.ProcessKey((Keys)char.ToUpperInvariant(text[0]));
            Grid.OnKeyPress(new KeyPressEventArgs(text[0]));
            Editor = text;
            Grid.EditControl_KeyDown(null, new KeyEventArgs(key));
        }

        /// <summary>
        /// Presses keys on the grid as the window passes them.
        /// </summary>
        public bool Press(Keys keys)
        {
            Grid.PerformKeyDown(new KeyEventArgs(keys));
            bool handled = Grid.ProcessKey(keys);
            Grid.PerformKeyUp(new KeyEventArgs(keys));
            return handled;
        }

        /// <summary>
        /// Focuses the cell of a row (of the tasks, then the empty rows) and a column.
        /// </summary>
        public void Focus(int row, int column)
        {
            var cell = row < Grid.TRows.Count ? Grid.TRows[row].Cells[column] : Grid.TRowsEmpty[row - Grid.TRows.Count].Cells[column];
            Grid.FocusedCell = null;
            Grid.SelectCell((AlveTra.GridControl.TCell)cell);
        }

        public MainApp App { get; }
        public MPPFile File { get; }
        public SGanttChart Screen { get { return (SGanttChart)App.upperView; } }
        public AlveTra.GridControl.GridControl Grid { get { return App.upperView.gridControl; } }
        public System.Collections.Generic.List<string> Messages { get; } = new System.Collections.Generic.List<string>();

        public Bitmap PaintGrid()
        {
            var bmp = new Bitmap(Grid.Width, Grid.Height);
            using (var g = Graphics.FromImage(bmp))
                Grid.OnPaint(new PaintEventArgs(g, new Rectangle(0, 0, Grid.Width, Grid.Height)));
            return bmp;
        }
    }
}

using System;
using System.Collections.Generic;
using AlveTra.Screens;
using Velvario.MPPPCL.Mpp;

namespace AlveTra.Main
{
    public class AppSettings
    {
        /// <summary>
        /// The row under the mouse is highlighted in the chart.
        /// </summary>
        public bool ShowHighlight { get; set; } = true;
        public bool is3D { get; set; }
    }

    /// <summary>
    /// The running program: the open project, its screens (one per view, created on first use)
    /// and the one shown.
    /// </summary>
    public class MainApp
    {
        readonly Dictionary<string, ScreenControl> screens = new Dictionary<string, ScreenControl>();
        readonly Func<string, ScreenControl> createScreen;

        /// <summary>
        /// createScreen makes the screen of a view, by the view's name.
        /// </summary>
        public MainApp(Func<string, ScreenControl> createScreen)
        {
            this.createScreen = createScreen;
            Global.app = this;
        }

        public MPPFile mFile { get; private set; }
        public Lang Lang { get; } = Global.lang;
        public AppSettings AppSettings { get; } = new AppSettings();
        public OptionsViewDate OptionsViewDate { get { return mFile != null ? mFile.OptionsViewDate : new OptionsViewDate(); } }
        public bool InCollaboration { get; set; }
        public bool changesWereMade { get; set; }
        /// <summary>
        /// The resource that stands for "no resource" in assignment views.
        /// </summary>
        public Resource UnassignedRes { get { return mFile?.UnassignedResource; } }

        public ScreenControl upperView { get; private set; }
        public ScreenControl lowerView { get; private set; }
        public ScreenControl activeView { get { return upperView; } }
        public bool IsWindowSplit { get { return lowerView != null; } }

        /// <summary>
        /// Raised with the screen that is now shown.
        /// </summary>
        public event Action<ScreenControl> ViewSwitched;
        /// <summary>
        /// Raised with whether Undo and Redo can be used.
        /// </summary>
        public event Action<bool, bool> UndoRedoEnableChanged;

        public void OpenFile(MPPFile file, string viewName)
        {
            mFile = file;
            screens.Clear();
            upperView = null;
            SwitchToView(viewName);
        }

        /// <summary>
        /// Shows the view of that name.
        /// </summary>
        public void SwitchToView(string viewName)
        {
            ScreenControl screen;
            if (!screens.TryGetValue(viewName, out screen))
            {
                screen = createScreen(viewName);
                screen.View = mFile.GetView(viewName);
                screens[viewName] = screen;
                upperView = screen;
                screen.Fill(mFile, viewName);
            }
            else
            {
                upperView = screen;
                screen.Fill(mFile, viewName);
            }
            ViewSwitched?.Invoke(screen);
        }

        public bool ViewIsEditable() { return upperView != null && upperView.View != null && !upperView.View.Table.IsCompare(); }

        public void SetUndoRedoEnable(bool undo, bool redo) { UndoRedoEnableChanged?.Invoke(undo, redo); }
    }
}

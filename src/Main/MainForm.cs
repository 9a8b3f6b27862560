using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AlveTra.Collaborative_Gantt_Chart;
using AlveTra.GridControl;
using AlveTra.Screens;
using Velvario.HPV_Solo.Screens.Resource_Usage;
using Velvario.MPPPCL.Mpp;
using D = AlveTra.PseudoDrawing;
using Task = Velvario.MPPPCL.Mpp.Task;

namespace AlveTra.Main
{
    /// <summary>
    /// The main window: the menus, the screen of the view shown and the status bar.
    /// </summary>
    public class MainForm : Form
    {
        readonly Dictionary<ScreenControl, ScreenView> views = new Dictionary<ScreenControl, ScreenView>();
        readonly Panel content = new Panel { Dock = DockStyle.Fill };
        readonly ToolStripMenuItem undo = new ToolStripMenuItem("&Undo") { Enabled = false };
        readonly ToolStripMenuItem redo = new ToolStripMenuItem("&Redo") { Enabled = false };
        bool collaborative;

        public MainForm()
        {
            Text = Global.ProductName;
            Size = new Size(1200, 720);
            StartPosition = FormStartPosition.CenterScreen;
            App = new MainApp(CreateScreen);
            TColumn.ColumnImages = IndicatorImages();
            AlveTra.Autofilter.TAutoFilterButton.BuildAutofilterButton = (grid, column) => new AutoFilterButton(grid, column);
            App.ViewSwitched += ShowScreen;
            App.UndoRedoEnableChanged += (canUndo, canRedo) => OnUi(() =>
            {
                undo.Enabled = canUndo;
                redo.Enabled = canRedo;
            });
            Menu = new MenuStrip { Dock = DockStyle.Top };
            Status = new StatusStrip();
            Controls.Add(content);
            Controls.Add(Status);
            Controls.Add(Menu);
            MainMenuStrip = Menu;
            BuildMenus();
        }

        public MainApp App { get; }
        public new MenuStrip Menu { get; }
        public StatusStrip Status { get; }
        public ScreenView CurrentView { get; private set; }

        /// <summary>
        /// Opens a project on the Gantt Chart view.
        /// </summary>
        public void Open(MPPFile file)
        {
            foreach (var v in views.Values)
                v.Dispose();
            views.Clear();
            App.OpenFile(file, "Gantt Chart");
        }

        /// <summary>
        /// Makes the screen of a view.
        /// </summary>
        protected virtual ScreenControl CreateScreen(string viewName)
        {
            if (viewName == "Resource Usage")
                return new SResourceUsage();
            return collaborative ? new CollaborativeGanttChart() : new SGanttChart();
        }

        void OnUi(Action action)
        {
            if (IsHandleCreated)
                BeginInvoke(action);
            else
                action();
        }

        /// <summary>
        /// Opens the shared project fileId as userName from the collaboration server.
        /// </summary>
        public void Collaborate(string fileId, string userName)
        {
            collaborative = true;
            Open(new MPPFile());
            var screen = (CollaborativeGanttChart)App.upperView;
            var manager = CollaborationManager.Instance;
            screen.InvokeOnMainThread = OnUi;
            manager.InvokeOnMainThread = OnUi;
            manager.Init(screen, new CollaborationStatus(Status), new CollaborationInfoDialog(this), new AutoCloseSessionDialog(this));
            manager.OpenNewFile = () =>
            {
                collaborative = false;
                undo.Enabled = redo.Enabled = false;
                Status.Items.Clear();
                Open(new MPPFile());
            };
            manager.CloseFile = Close;
            int seconds;
            if (!int.TryParse(System.Configuration.ConfigurationManager.AppSettings["CollaborationInactivitySeconds"], out seconds))
                seconds = manager.SecondsForInactivity;
            manager.Start(App.mFile, userName, fileId, seconds);
        }

        void ShowScreen(ScreenControl screen)
        {
            ScreenView view;
            if (!views.TryGetValue(screen, out view))
            {
                view = screen is SResourceUsage
                    ? new ScreenView(screen, ((SResourceUsage)screen).panelResUsage, ((SResourceUsage)screen).panelResUsage.hScrollBar)
                    : new ScreenView(screen, ((SGanttChart)screen).ganttControl, ((SGanttChart)screen).ganttControl.hScrollBar);
                views[screen] = view;
                WireGrid(screen.gridControl);
                GridMenus.Wire(screen.gridControl, view.GridHost);
                screen.gridControl.NativeGrid = view.GridHost;
            }
            content.Controls.Clear();
            content.Controls.Add(view);
            CurrentView = view;
            view.GridHost.Focus();
        }

        /// <summary>
        /// The grid's dialogs.
        /// </summary>
        protected virtual void WireGrid(GridControl.GridControl grid)
        {
            grid.ShowTaskInfo = (task, field) => { using (var d = InfoDialog.ForTask(task)) d.ShowDialog(this); };
            grid.ShowResourceInfo = resource => { using (var d = InfoDialog.ForResource(resource)) d.ShowDialog(this); };
            grid.ShowAssignmentInfo = a => { using (var d = InfoDialog.ForAssignment((ResourceAssignment)a)) d.ShowDialog(this); };
        }

        void BuildMenus()
        {
            var file = new ToolStripMenuItem("&File");
            file.DropDownItems.Add("Print Pre&view", null, (s, e) =>
            {
                var gantt = App.upperView as SGanttChart;
                if (gantt == null)
                    return;
                using (var preview = new PrintPreview(PrintPreview.Render(gantt)))
                    preview.ShowDialog(this);
            });
            file.DropDownItems.Add("E&xit", null, (s, e) => Close());
            var edit = new ToolStripMenuItem("&Edit");
            undo.Click += (s, e) => CollaborationManager.Instance.Undo();
            redo.Click += (s, e) => CollaborationManager.Instance.Redo();
            edit.DropDownItems.Add(undo);
            edit.DropDownItems.Add(redo);
            var view = new ToolStripMenuItem("&View");
            view.DropDownItems.Add("&Gantt Chart", null, (s, e) => App.SwitchToView("Gantt Chart"));
            view.DropDownItems.Add("Resource &Usage", null, (s, e) => App.SwitchToView("Resource Usage"));
            var project = new ToolStripMenuItem("&Project");
            var autoFilter = new ToolStripMenuItem("&AutoFilter");
            autoFilter.Click += (s, e) =>
            {
                AutoFilterButton.SetActive(App.upperView, !App.mFile.AutoFilterActive);
                autoFilter.Checked = App.mFile.AutoFilterActive;
            };
            project.DropDownItems.Add(autoFilter);
            Menu.Items.Add(file);
            Menu.Items.Add(edit);
            Menu.Items.Add(view);
            Menu.Items.Add(project);
        }

        /// <summary>
        /// The image of the Indicators column's title.
        /// </summary>
        static D.ImageList IndicatorImages()
        {
            var bitmap = new Bitmap(12, 12);
            using (var g = Graphics.FromImage(bitmap))
            {
                g.Clear(Color.Transparent);
                g.FillEllipse(Brushes.SteelBlue, 0, 0, 11, 11);
                g.FillRectangle(Brushes.White, 5, 5, 2, 5);
                g.FillRectangle(Brushes.White, 5, 2, 2, 2);
            }
            var list = new D.ImageList();
            list.Images.Add(new D.Image(bitmap));
            return list;
        }
    }
}

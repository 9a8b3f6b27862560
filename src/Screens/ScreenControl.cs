using System;
using System.Linq;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Velvario.MPPPCL.Mpp;
using ArrayList = Velvario.MPPPCL.Support.Collections.ArrayList;

namespace AlveTra.Screens
{
    public class PrintUtility
    {
        public enum PrintDirection { Horizontal, Vertical }
    }

    public class ScreenPageSettings
    {
        public ScreenControl.ScalingType Scaling { get; set; } = ScreenControl.ScalingType.Default;
        public int AdjustTo { get; set; } = 100;
        /// <summary>
        /// Pages wide and tall to fit the print in.
        /// </summary>
        public Size FitTo { get; set; } = new Size(1, 1);
    }

    /// <summary>
    /// A screen of one view: the grid on the left (in panelGrid) and what a subclass shows beside
    /// it, one vertical scroll bar for both, rows, row heights, expanded items and the highlighted
    /// row kept in step.
    /// </summary>
    public class ScreenControl : UserControl
    {
        public enum ScalingType { Default, Adjust, Fit }

        public GridControl.GridControl gridControl;
        public Panel panelGrid = new Panel { Name = "panelGrid" };
        public VScrollBarAdv vScrollBar = new VScrollBarAdv { Name = "vScrollBar" };

        public event EventHandler<HighlightEventArgs> HighlightMousePositionChanged;
        public event Action<ScreenControl, ArrayList> SelectionChanged;

        public ScreenControl()
        {
            panelGrid.Parent = this;
            vScrollBar.Parent = this;
            gridControl = new GridControl.GridControl { Parent = panelGrid, ScreenControlParent = this };
            HighlightMousePositionChanged += gridControl.HighlightEventHandler;
            vScrollBar.ValueChanged += (s, e) => OnVerticalScroll(vScrollBar.Value);
            gridControl.AfterExpand += (index, count) => OnRowsExpanded(index, count, true);
            gridControl.AfterCollapse += (index, count) => OnRowsExpanded(index, count, false);
        }

        public ViewData View { get; set; }
        public MPPFile File { get; protected set; }
        public bool IsLower { get; set; }
        public ArrayList AllTasks { get; set; } = new ArrayList();
        public int HightlightRow { get; set; } = -1;
        public bool HasGroupAssignmentsApplied { get { return false; } }
        public ScreenPageSettings PageSettings { get; } = new ScreenPageSettings();
        public bool CanCollapse { get { return true; } }
        public bool CanExpand { get { return true; } }
        /// <summary>
        /// Whether expanding an item rebuilds the screen's controls; these screens only redraw.
        /// </summary>
        public bool CanFillControlsAgain { get { return false; } }
        public bool CanResizeRowsInGrid { get { return true; } }
        public int VScrollBarValue { get { return vScrollBar.Value; } }

        /// <summary>
        /// Shows the view of that name of the file.
        /// </summary>
        public virtual void Fill(MPPFile mFile, string ViewName)
        {
            File = mFile;
            View = mFile.GetView(ViewName) ?? View;
            mFile.ActiveViewData = View;
            View.Fill(mFile, View.Name);
            SetAllTasks();
            gridControl.Init(mFile, View);
            FillBeside();
            gridControl.CollapseAndExpandBecauseOfTags();
            ScrollRangeUpdate();
            Invalidate(true);
        }

        /// <summary>
        /// Builds what stands beside the grid for the items in AllTasks.
        /// </summary>
        protected virtual void FillBeside() { }

        /// <summary>
        /// Redraws what stands beside the grid.
        /// </summary>
        protected virtual void InvalidateBeside() { }

        public void SetAllTasks()
        {
            AllTasks = View.ItemsType == ClassType.Task ? View.AllTasks.Clone() : View.AllResources.Clone();
        }

        /// <summary>
        /// Shows the model's changes: with ShouldRefreshScreen the rows are built again from the
        /// view's items, else the texts are read again.
        /// </summary>
        public void RefreshScreen(bool ShouldRefreshScreen = true)
        {
            if (View == null)
                return;
            if (ShouldRefreshScreen)
            {
                SyncTable();
                gridControl.RefreshItems(true);
                FillBeside();
                gridControl.CollapseAndExpandBecauseOfTags();
                ScrollRangeUpdate();
            }
            else
                gridControl.RefreshItems(false);
            InvalidateBeside();
            Invalidate(true);
        }

        /// <summary>
        /// The view's table takes the grid's columns, in their order: moved, hidden or inserted.
        /// </summary>
        void SyncTable()
        {
            if (gridControl.TColumns == null || View.Table == null)
                return;
            var columns = gridControl.TColumns.Select(c => (object)c.GetColumnBase()).ToList();
            View.Table.Columns.Clear();
            View.Table.Columns.AddRange(columns);
        }

        public void RefreshTable()
        {
            SyncTable();
            gridControl.ResetScroll = false;
            gridControl.Init(File, View, AllTasks.Clone());
            gridControl.ResetScroll = true;
            RefreshScreen(true);
        }

        /// <summary>
        /// Sorts the items by the view's first sort field, or back to their ID order.
        /// </summary>
        public void Sort()
        {
            View.Fill(File, View.Name);
            if (View.ItemsType == ClassType.Resource && View.Sort_Criteria_1 >= 0)
            {
                var sorted = View.AllResources.OfType<Resource>()
                    .OrderBy(r => r.GetResourceFieldText(View.Sort_Criteria_1, 0, File.Lang), StringComparer.CurrentCultureIgnoreCase).ToList();
                File.AllResources.Clear();
                File.AllResources.AddRange(sorted);
                View.Fill(File, View.Name);
            }
            RefreshScreen(true);
        }

        #region Rows and scrolling

        /// <summary>
        /// Rows the grid shows, with its empty rows.
        /// </summary>
        public void ScrollRangeUpdate()
        {
            int visible = gridControl.TRows == null ? 0 : gridControl.TRows.Count(r => r.Visible);
            vScrollBar.Maximum = Math.Max(0, visible + gridControl.EmptyRowsCount - 1);
            vScrollBar.LargeChange = Math.Max(1, (gridControl.Height - gridControl.TColumns.Height) / Math.Max(1, View.MinRowHeight));
            if (vScrollBar.Value > vScrollBar.Maximum)
                vScrollBar.Value = vScrollBar.Maximum;
        }

        public void ScrollVTo(int visibleRow)
        {
            vScrollBar.Value = Math.Max(0, Math.Min(vScrollBar.Maximum, visibleRow));
        }

        protected virtual void OnVerticalScroll(int visibleRow)
        {
            gridControl.vScrollBar_Value_Real = visibleRow;
            gridControl.Invalidate(true);
            InvalidateBeside();
        }

        protected virtual void OnRowsExpanded(int index, int count, bool expanded)
        {
            ScrollRangeUpdate();
            InvalidateBeside();
        }

        /// <summary>
        /// The items' index offset of the grid's rows: 1 when a hidden project summary task heads
        /// the items.
        /// </summary>
        public int SummaryOffset
        {
            get
            {
                return AllTasks.Count > 0 && AllTasks[0] is Task && ((Task)AllTasks[0]).UniqueID == 0 && !File.ProjectHeader.ShowProjectSummaryTask ? 1 : 0;
            }
        }

        public void RaiseHighlightMousePositionChanged(GridControl.GridControl grid, int y)
        {
            HighlightMousePositionChanged?.Invoke(grid, new HighlightEventArgs { HighlightedRow = y });
            OnHighlightChanged(gridControl.Highlight);
        }

        protected virtual void OnHighlightChanged(int gridRow) { }

        public void RaiseSelectionChanged(ScreenControl screen, ArrayList items)
        {
            SelectionChanged?.Invoke(screen, items);
        }

        public virtual void ScrollTimescaleLeft() { }

        public virtual void ScrollTimescaleRight() { }

        #endregion

        #region Commands

        public void ExpandSelected() { gridControl.ExpandSelected(); }

        public void CollapseSelected() { gridControl.CollapseSelected(); }

        public void InsertColumn() { gridControl.InsertColumn(); }

        /// <summary>
        /// A blank task or resource above the focused row.
        /// </summary>
        public void InsertBlankItem()
        {
            if (View.ItemsType == ClassType.Task)
                gridControl.InsertTask(true);
            else
                gridControl.InsertResource();
        }

        /// <summary>
        /// Deletes the selected items.
        /// </summary>
        public void DeleteItem()
        {
            gridControl.DeleteUsingDeleteManager();
        }

        /// <summary>
        /// Marks a subproject's tasks as loaded and shows them.
        /// </summary>
        public void LoadSubproject(Task task)
        {
            task.IsSubprojectLoaded = true;
            task.Collapsed = false;
            RefreshScreen(true);
        }

        #endregion

        /// <summary>
        /// Page layout of a print: the header with the project's title above, the footer with
        /// the page number below, and the page's place in the grid of pages.
        /// </summary>
        public class AditionalPrintData
        {
            public static int Copies { get; set; } = 1;

            public AditionalPrintData(ScreenControl view)
            {
                View = view;
            }

            public ScreenControl View { get; set; }
            public int HeaderHeight { get; set; } = 30;
            public int FooterHeight { get; set; } = 30;
            public int LegendHeight { get; set; }
            public int InformationRowStart { get; set; }
            public int InformationRowFinish { get; set; }
            public int InformationColumnFinish { get; set; }
            public int InformationRowVisibleStart { get; set; }
            public int InformationRowVisibleFinish { get; set; }
            public PrintUtility.PrintDirection PrintDirection { get; set; }
            public int TotalPages { get; set; }
            /// <summary>
            /// The page's column among the pages across, from 1.
            /// </summary>
            public int PageColumn { get; set; }

            /// <summary>
            /// Starts a page: counts it, moves to the next page across or back to the first, draws
            /// its header and footer, and gives the area left for the content.
            /// </summary>
            public void StartNewPage(PrintPageEventArgs e, out RectangleF bounds)
            {
                TotalPages++;
                PageColumn = PrintDirection == PrintUtility.PrintDirection.Vertical ? 1 : PageColumn + 1;
                var m = e.MarginBounds;
                var font = new Font("Arial", 9);
                var brush = new SolidBrush(Color.Black);
                string title = View.File != null ? View.File.ProjectHeader.Title : "";
                e.Graphics.DrawString(title, font, brush, new RectangleF(m.X, m.Y, m.Width, HeaderHeight), new StringFormat { Alignment = StringAlignment.Center });
                e.Graphics.DrawString("Page " + TotalPages, font, brush, new RectangleF(m.X, m.Y + m.Height - FooterHeight + 8, m.Width, FooterHeight), new StringFormat { Alignment = StringAlignment.Center });
                bounds = new RectangleF(m.X, m.Y + HeaderHeight + LegendHeight, m.Width, m.Height - HeaderHeight - LegendHeight - FooterHeight);
            }
        }
    }
}

/*
 * Builds and holds the rows of a grid showing tasks, resources or resource assignments.
 * TRowsCollection.ShareConstructor turns a flat list of items into TRow objects, adds assignment
 * child rows on usage and split screens, then links parent and child rows through each item's
 * ParentItem for the current view name, and drops a leading project summary task when it is
 * hidden. Each TRow makes one TCell per column and registers it both in its own Cells and in the
 * column's Cells. A row reads field text, field ids and field types from its Tag (task or
 * resource) or Tag2 (assignment).
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Globalization;
using AlveTra.GridControl;
using Velvario.MPPPCL.Mpp;
using System.Collections;
using AlveTra;
using Velvario.MPPPCL.Support.Collections;
using ArrayList = Velvario.MPPPCL.Support.Collections.ArrayList;

namespace AlveTra.GridControl
{
    public class TRow : IDisposable
    {
        /// <summary>
        /// Pixels per outline level used by Indent; for example Level 2 with the project summary
        /// shown gives (2 + 1) * 14 = 42.
        /// </summary>
        internal static int IndentStep = 14;
        private enum RowType { TASK = 0, RESOURCE = 1 };
        private RowType Type;
        public GridControl ParentGrid = null;
        /// <summary>
        /// One TCell per column, in the order the columns were passed to the constructor; only the
        /// first cell is marked Fixed.
        /// </summary>
        public ArrayList Cells = null;
        public TRow Parent = null;
        public ArrayList SubRows = null;
        /// <summary>
        /// Public backing field; writing it directly skips the cell and SelectedCells updates done
        /// by the Selected setter.
        /// </summary>
        public bool _Selected = false;
        public bool Highlighted = false;
        public bool ConcurentEditable = false;
        public bool External = false;
        private bool _Expanded = true;
        public int Level = 0;
        public int LevelMax = 0;
        /// <summary>
        /// Falls back to 19 when the grid, its screen control or the view is missing; otherwise
        /// takes the larger of the view's minimum row height and the bar height, using the Team
        /// Planner bar height on that screen.
        /// </summary>
        public int RowHeight
        {
            get
            {
                if (ParentGrid == null || ParentGrid.ScreenControlParent == null || ParentGrid.ScreenControlParent.View == null) { return 19; }
                Screens.ScreenControl mParent = ParentGrid.ScreenControlParent;
                if (ParentGrid.ScreenControlParent.View.ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.TeamPlanner)
                { return Math.Max(mParent.View.MinRowHeight, mParent.View.TPLayout.BarHeightTeamPlanner); }
                else
                { return Math.Max(mParent.View.MinRowHeight, mParent.View.GLayout.BarHeight); }

            }
        }
        /// <summary>
        /// Counts all descendants, not just direct children: each child adds itself plus its own
        /// count. For example, child A with three leaf children and a leaf child B give (3 + 1) +
        /// (0 + 1) = 5. The result is cached in _NumberOfChildren, so sub-rows added after the
        /// first read are not counted.
        /// </summary>
        public int NumberOfChildren 
        {
            get 
            {
                if (_NumberOfChildren == -1)
                { //dont calc every time
                    int count = 0;
                    if (SubRows != null)
                    {
                        foreach (TRow child in SubRows)
                        {
                            count += child.NumberOfChildren;
                            count++;
                        }
                    }
                    _NumberOfChildren = count;
                    return count;
                }
                else
                { return _NumberOfChildren; }

            }
        }
        /// <summary>
        /// Pushes the flag to every cell and keeps ParentGrid.SelectedCells in step, adding each
        /// cell only if it is not already there, then repaints the grid.
        /// </summary>
        public bool Selected
        {
            get
            {
                return _Selected;
            }
            set
            {
                _Selected = value;
                foreach (TCell cell in Cells)
                {
                    cell.Selected = value;
                    if (ParentGrid != null)
                    {
                        if (value)
                        {
                            if (!ParentGrid.SelectedCells.Contains(cell))
                            {
                                ParentGrid.SelectedCells.Add(cell);
                            }
                        }
                        else
                        {
                            ParentGrid.SelectedCells.Remove(cell);
                        }
                    }
                }

                ParentGrid.Invalidate(true);
            }
        }
        /// <summary>
        /// Walks up the Parent chain, so a row is visible only when every ancestor is both visible
        /// and expanded.
        /// </summary>
        public bool Visible
        {
            get
            {
                return (this.Parent == null) || (this.Parent.Visible && this.Parent.Expanded);
            }
        }
        public bool Expanded
        {
            get
            {
                return _Expanded;
            }
            set
            {
                _Expanded = value;
            }
        }
        /// <summary>
        /// On Team Planner the toggle shows when the resource has more than one unscheduled or
        /// scheduled rollup row, and ShowOutlineSymbols is not checked there. Otherwise the row
        /// needs sub-rows, an unloaded subproject, or a summary task in a task view, and outline
        /// symbols must be switched on.
        /// </summary>
        public bool HasPlusMinus
        {
            get
            {
                if (ParentGrid.ScreenControlParent.View != null && ParentGrid.ScreenControlParent.View.ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.TeamPlanner)
                {
                    return (Tag != null) && (((Resource)Tag).RollupAssignments.RowsUnscheduled > 1 || ((Resource)Tag).RollupAssignments.RowsScheduled > 1);
                }
                else
                {
                    return (SubRows.Count > 0 || MustLoadSubProject || (ParentGrid.mView != null && ParentGrid.mView.ItemsType == Velvario.MPPPCL.Mpp.ClassType.Task && Tag is Task && ((Task)Tag).Summary.Bool)) && ShowOutlineSymbols;
                }
            }
        }
        /// <summary>
        /// Team Planner rows always get a single step; other screens indent by Level, plus one when
        /// the project summary row is shown, times IndentStep.
        /// </summary>
        public int Indent
        {
            get
            {
                if (ParentGrid.ScreenControlParent.View != null && ParentGrid.ScreenControlParent.View.ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.TeamPlanner)
                {
                    return IndentStep;
                }
                else
                {
                    return ((ShowProjectSummary ? Level + 1 : Level) * IndentStep);
                }
            }
        }
        /// <summary>
        /// For example, Rows = 2 with RowHeight = 19 gives 38 pixels.
        /// </summary>
        public int Height
        {
            get
            {
                return Rows * RowHeight;
            }
        }
        public int Rows
        {
            get
            {
                return mrows;
            }
            set
            {
                mrows = value;
            }
        }
        /// <summary>
        /// False when the row has no file, while ShowOutlineSymbols and IndentName below default to
        /// true without a file.
        /// </summary>
        public bool ShowProjectSummary
        {
            get
            {
                return mppFile != null && mppFile.ProjectHeader.ShowProjectSummaryTask;
            }
        }
        public bool ShowOutlineSymbols
        {
            get
            {
                return mppFile == null || mppFile.ProjectHeader.ShowOutlineSymbol;
            }
        }
        public bool IndentName
        {
            get
            {
                return mppFile == null || mppFile.ProjectHeader.IndentName;
            }
        }
        /// <summary>
        /// The item the row shows, a Task or a Resource; Tag2 holds the ResourceAssignment for
        /// assignment rows on split and usage screens.
        /// </summary>
        public Object Tag = null;
        public Object Tag2 = null;
        public Velvario.MPPPCL.Mpp.MPPFile mppFile = null;
        /// <summary>
        /// True only for task rows whose task is a subproject that is not loaded yet.
        /// </summary>
        public bool MustLoadSubProject
        {
            get
            {
                if ((this.Type == RowType.TASK) && (Tag != null) && ((Task)Tag).IsSubproject && (!((Task)Tag).IsSubprojectLoaded))
                {
                    return true;
                }
                return false;
            }
        }
        /// <summary>
        /// -1 means not computed yet; NumberOfChildren fills it on first read.
        /// </summary>
        int _NumberOfChildren = -1;

        /// <summary>
        /// Number of row units the row spans, 1 by default; SetRows may raise it, and Height
        /// multiplies it by RowHeight.
        /// </summary>
        int mrows = 1;
        public TRow(GridControl grid, Object _Value, IEnumerable<Object> _Columns, TRow _ParentRow, object _Tag2)
        {
            ParentGrid = grid;
            Tag = _Value;
            Tag2 = _Tag2;
            SubRows = new ArrayList();
            this.Parent = null;
            this.Parent = _ParentRow;
            // The child links itself into the parent's SubRows here, so rows passed a parent need
            // no separate linking step.
            if (Parent != null)
            {
                Parent.SubRows.Add(this);
            }
            TCell cell;
            if (Tag != null)
            {
                if (Tag is Task)
                {
                    Type = RowType.TASK;
                    Task t = (Task)Tag;
                    mppFile = t.ParentFile;
                    // On assignment split screens the level is one below the parent, or 1 at the
                    // root. Elsewhere it comes from the task's outline level: the visible one
                    // unless the view is a risk view. A null task gets 0 when the project summary
                    // is shown and 1 otherwise.
                    if (ParentGrid.ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.AssignmentSplit)
                    {
                        Level = Parent != null ? Parent.Level + 1 : 1;
                    }
                    else
                    {
                        Level = t.IsNull ? (ShowProjectSummary ? 0 : 1) : (!ParentGrid.mView.IsRisk ? t.VisibleOutlineLevel : t.OutlineLevel);
                        LevelMax = t.IsNull ? (ShowProjectSummary ? 0 : 1) : (!ParentGrid.mView.IsRisk ? t.VisibleOutlineLevelMax : t.OutlineLevelMax);
                    }
                    _Expanded = !t.IsSubproject;
                    External = t.IsSubprojectTask;
                }
                if (Tag is Resource)
                {
                    mppFile = ((Resource)Tag).ParentFile;
                    Type = RowType.RESOURCE;
                    // Resources get a parent-based level on split screens or when the grid uses
                    // levels, defaulting to 1 at the root; otherwise only a row with a parent gets
                    // a level, and a root row keeps 0.
                    if (ParentGrid.ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.AssignmentSplit || ParentGrid.UseLevel)
                    {
                        Level = Parent != null ? Parent.Level + 1 : 1;
                    }
                    else if (Parent != null) {
                        Level = Parent.Level + 1;
                    }
                    
                }
            }
            // Every row starts expanded; for Team Planner resources, the last line of the
            // constructor then takes the state from the resource's Collapsed flag.
            _Expanded = true;
            SetRows();
            Cells = new ArrayList();
            // Each cell is added to both this row and its column, which is why Dispose has to
            // detach both sides.
            foreach (TColumn column in _Columns)
            {
                cell = new TCell(column, this);
                cell.Tag = Tag;
                cell.Fixed = Cells.Count == 0;
                Cells.Add(cell);
                column.Cells.Add(cell);
            }
            if (ParentGrid.ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.TeamPlanner && Tag is Resource) { this.Expanded = !((Resource)Tag).Collapsed; }
        }
        /// <summary>
        /// Acts only on Gantt, TaskForm and NetworkDiagram views; on other screens Rows keeps its
        /// current value. The cell height is BarRows plus TextTop and TextBottom for each bar row.
        /// For example, BarRows 1 with TextTop[0] = 1 and TextBottom[0] = 0 gives 2. With no stored
        /// row count for this view, or with ignoreCurrentHeight, Rows is the larger of that and the
        /// table row height; otherwise it is the larger of that and the stored count.
        /// </summary>
        public void SetRows(bool ignoreCurrentHeight = false)
        {
            if (ParentGrid.mView != null)
            {
                if (ParentGrid.mView.ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.Gantt || ParentGrid.mView.ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.TaskForm || ParentGrid.mView.ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.NetworkDiagram)
                {
                    int count = 0, cellHeight, grdHeight;
                    if (Tag is Velvario.MPPPCL.Mpp.Task)
                    {
                        Velvario.MPPPCL.Mpp.Task t = (Velvario.MPPPCL.Mpp.Task)Tag;
                        if (t.Styles.Contains(ParentGrid.mView.Name))
                        {
                            count = ((Velvario.MPPPCL.Mpp.Format)t.Styles[ParentGrid.mView.Name]).Rows;
                        }
                    }

                    cellHeight = ParentGrid.mView.BarRows;
                    for (int i = 0; i < ParentGrid.mView.BarRows; i++)
                    {
                        cellHeight += ParentGrid.mView.TextTop[i] + ParentGrid.mView.TextBottom[i];
                    }
                    grdHeight = ParentGrid.mView.Table.RowHeight;
                    // The single | is a non-short-circuit OR on bools; the result is the same as
                    // with ||.
                    Rows = count == 0 | ignoreCurrentHeight ? Math.Max(cellHeight, grdHeight) : Math.Max(cellHeight, count);
                }
            }
        }
        /// <summary>
        /// Field type 65535 always yields an empty string. Null tasks and null resources show only
        /// their ID field. On assignment split screens a task row reads the field from its Tag2
        /// assignment with the Resource class type, and on task usage screens a resource row reads
        /// it with the Task class type. A row on those screens without an assignment returns empty
        /// text.
        /// </summary>
        public String GetText(int mFieldType, Boolean IsFixed)
        {
            String text = "";
            if (mFieldType != 65535)
            {
                if ((Tag != null) && (Tag is Velvario.MPPPCL.Mpp.Task))
                {
                    Velvario.MPPPCL.Mpp.Task t;
                    t = (Velvario.MPPPCL.Mpp.Task)Tag;

                    if (t.IsNull == false || mFieldType == (int)MppTask.FieldType.ID)
                    {
                        if (ParentGrid != null && ParentGrid.ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.AssignmentSplit)
                        {
                            if (Tag2 != null && Tag2 is Velvario.MPPPCL.Mpp.ResourceAssignment)
                            {
                                Velvario.MPPPCL.Mpp.ResourceAssignment mRA = (Velvario.MPPPCL.Mpp.ResourceAssignment)Tag2;
                                text = mRA.GetAssignmentFieldText(mFieldType, mRA, Velvario.MPPPCL.Mpp.ClassType.Resource, ParentGrid.DatePattern, Global.lang);
                            }

                        }
                        else
                        {
                            text = t.GetTaskFieldText(mFieldType, ParentGrid.DatePattern, Global.lang);
                            if (mFieldType == (int)MppTask.FieldType.Notes)
                            {
                                // Line breaks are stripped from task and resource notes so the
                                // value fits on one grid line.
                                text = text.Replace("\n", "");
                            }
                        }
                    }
                }
                if ((Tag != null) && (Tag is Resource))
                {
                    Resource r = (Resource)Tag;
                    if (ParentGrid != null && ParentGrid.ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.TaskUsage)
                    {
                        if (Tag2 != null && Tag2 is Velvario.MPPPCL.Mpp.ResourceAssignment)
                        {
                            Velvario.MPPPCL.Mpp.ResourceAssignment mRA = (Velvario.MPPPCL.Mpp.ResourceAssignment)Tag2;
                            text = mRA.GetAssignmentFieldText(mFieldType, mRA, Velvario.MPPPCL.Mpp.ClassType.Task, ParentGrid.DatePattern, Global.lang);
                        }

                    }
                    else if (r.IsNull == false || mFieldType == (int)MppResource.FieldType.ID)
                    {
                        text = r.GetResourceFieldText(mFieldType, ParentGrid.DatePattern, Global.lang);
                        if (mFieldType == (int)MppResource.FieldType.Notes)
                        {
                            text = text.Replace("\n", "");
                        }
                    }
                }
            }

            return text;
        }
        /// <summary>
        /// Remaps field ids only for task rows on assignment split screens and resource rows on
        /// task usage screens; every other row and field id is returned unchanged. For example, 0
        /// becomes 23 on a split screen. The usage-screen mapping for 23, 14, 5 and 0 is the
        /// reverse of the split-screen one, plus its own entries for 29, 35 and 36.
        /// </summary>
        public int GetFieldID(int mFieldType)
        {
            Int32 FID = mFieldType;
            if (mFieldType != 65535)
            {
                if (this.Tag != null && this.Tag is Velvario.MPPPCL.Mpp.Task && ParentGrid != null && ParentGrid.ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.AssignmentSplit) //MAP
                {
                    switch (mFieldType)
                    {
                        case 0: FID = 23; break;
                        case 1: FID = 14; break;
                        case 13: FID = 0; break;
                        case 12: FID = 5; break;
                        default: break;
                    }
                }
                if (this.Tag != null && this.Tag is Velvario.MPPPCL.Mpp.Resource && ParentGrid != null && ParentGrid.ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.TaskUsage) //MAP
                {
                    switch (mFieldType)
                    {
                        case 23: FID = 0; break;
                        case 14: FID = 1; break;
                        case 5: FID = 12; break;
                        case 0: FID = 13; break;
                        case 29: FID = 29; break;
                        case 35: FID = 265; break;
                        case 36: FID = 262; break;
                        default: break;
                    }
                }
            }
            return FID;
        }
        /// <summary>
        /// The checks run in order and a later match replaces an earlier one, so an assignment in
        /// Tag2 decides the type over the task or resource in Tag. The result stays typeof(object)
        /// when neither tag matches.
        /// </summary>
        public Type GetCellType(int mFieldType, ClassType mClassType)
        {
            Type ttype = typeof(object);
            if ((Tag != null) && (Tag is Velvario.MPPPCL.Mpp.Task))
            {
                ttype = ((Velvario.MPPPCL.Mpp.Task)Tag).GetTaskFieldType(mFieldType);
            }
            if (Tag != null && (Tag is Velvario.MPPPCL.Mpp.Resource))
            {
                ttype = ((Velvario.MPPPCL.Mpp.Resource)Tag).GetResourceFieldType(mFieldType);
            }
            if (Tag2 != null && (Tag2 is Velvario.MPPPCL.Mpp.ResourceAssignment))
            {
                ttype = ((Velvario.MPPPCL.Mpp.ResourceAssignment)Tag2).GetAssignmentFieldType(mFieldType, mClassType);
            }
            return ttype;
        }
        /// <summary>
        /// Joins the cell texts with the current culture's list separator and ends with
        /// Environment.NewLine. For example, cells "1" and "Design" with "," give "1,Design" plus a
        /// newline. A row with no cells yields just the newline.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = null;
            if (Cells.Count > 0)
            {
                sb = new StringBuilder(Cells[0].ToString());
                for (int i = 1; i < Cells.Count; i++)
                {
                    sb.Append(CultureInfo.CurrentCulture.TextInfo.ListSeparator);
                    sb.Append(Cells[i].ToString());
                }
                sb.Append(Environment.NewLine);
            }
            if (sb != null)
            {
                return sb.ToString();
            }
            return Environment.NewLine;
        }
        
        /// <summary>
        /// Clears the whole Cells list of each cell's column, not only this row's cell, and then
        /// cuts the cell's links. Sub-rows are only removed from the list; they are not disposed.
        /// </summary>
        public void Dispose()
        {
            foreach (TCell mCell in Cells)
            {
                mCell.PColumn.Cells.Clear();
                mCell.PColumn = null;
                mCell.PRow = null;
            }
            Cells.Clear();
            SubRows.Clear();
        }
    }

    public class TRowsCollection : List<TRow>, IDisposable
    {
        /// <summary>
        /// Index of the highlighted row, with -1 meaning none.
        /// </summary>
        int mHighlight = -1;
        public int Highlight
        {
            get
            {
                return this.mHighlight;
            }
            // Unmarks the previously highlighted row and marks the new one, each only when the
            // index is not -1 and is below Count.
            set
            {
                if (this.mHighlight != -1 && mHighlight < Count)
                {
                    this[mHighlight].Highlighted = false;
                }
                this.mHighlight = value;
                if (this.mHighlight != -1 && mHighlight < Count)
                {
                    this[mHighlight].Highlighted = true;
                }
            }
        }
        public GridControl ParentGrid = null;
        TColumnsCollection mColumns = null;
        /// <summary>
        /// Sets up an empty collection that keeps the grid and columns for later Add calls.
        /// </summary>
        public TRowsCollection(GridControl grid, TColumnsCollection _Columns)
        {
            mColumns = _Columns;
            ParentGrid = grid;
        }
        public TRowsCollection(GridControl grid, ArrayList _Rows, TColumnsCollection _Columns, Boolean _ShowProjectSummary)
        {
            ShareConstructor(grid, _Rows, _Columns, _ShowProjectSummary, Velvario.MPPPCL.Mpp.ScreenTypes.Unknown);
        }
        public TRowsCollection(GridControl grid, ArrayList _Rows, TColumnsCollection _Columns, Boolean _ShowProjectSummary, Velvario.MPPPCL.Mpp.ScreenTypes ScreenType)
        {
            ShareConstructor(grid, _Rows, _Columns, _ShowProjectSummary, ScreenType);
        }
        /// <summary>
        /// Fills the collection in passes. The first pass handles unassigned work on split screens.
        /// The second creates rows for the items, along with their assignment child rows. The third
        /// links parents by ParentItem, and the last removes a hidden project summary row. The
        /// order matters because the last step removes whatever row is at index 0.
        /// </summary>
        public void ShareConstructor(GridControl grid, ArrayList _Rows, TColumnsCollection _Columns, Boolean _ShowProjectSummary, Velvario.MPPPCL.Mpp.ScreenTypes ScreenType)
        {
            // An empty name means the grid has no view, and it makes the hierarchy-linking pass
            // below be skipped.
            string mCurrentViewName = grid.mView != null ? grid.mView.Name : "";
            
            ParentGrid = grid;
            // Set before any TRow is built, because the TRow constructor reads
            // ParentGrid.ScreenType to choose levels.
            ParentGrid.ScreenType = ScreenType;
            mColumns = _Columns;
            IEnumerable<Object> lstColumns = mColumns.GetList();
            TRow row = null;
            // With no grouping, the unassigned resource gets a root row first when it passes the
            // filter and the auto-filter; in the lower view it also needs to be the first item in
            // _Rows.
            if (ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.AssignmentSplit)
            {
                if (grid.mView != null && grid.mView.Group.IsNoGroup)
                {
                    Boolean CanAdd = true;
                    Resource mUnassigned = Global.app.UnassignedRes;
                    CanAdd = ParentGrid.mView.Filter.Passes(mUnassigned);
                    CanAdd &= ParentGrid.mView.AutoFilter.Passes(mUnassigned);
                    if (grid.ScreenControlParent == Global.app.lowerView) { CanAdd &= _Rows.Count > 0 && _Rows[0] == mUnassigned; }
                    if (CanAdd)
                    {
                        ArrayList mUnAssignments = new ArrayList();
                        // When the unassigned resource passes the auto-filter by default, every
                        // unassigned assignment whose task UniqueID is not 0 is kept; otherwise
                        // each task must pass the auto-filter.
                        Boolean PassesByDefault = ParentGrid.mView.AutoFilter.PassesByDefault(mUnassigned);
                        foreach (Velvario.MPPPCL.Mpp.ResourceAssignment mRA in Global.app.mFile.GetAllUnassigned())
                        {
                            if (mRA.Resource == null && mRA.Task.UniqueID != 0)
                            {
                                if (PassesByDefault || ParentGrid.mView.AutoFilter.Passes(mRA.Task)) { mUnAssignments.Add(mRA); }
                            }
                        }
                        mUnAssignments = new Velvario.MPPPCL.Mpp.SortFunctions(Velvario.MPPPCL.Mpp.ClassType.Resource, ParentGrid.mFile).SortUnassignedAssignments(ParentGrid.mView, mUnAssignments);
                        // The root row is added only when at least one assignment is left after
                        // filtering and sorting.
                        if (mUnAssignments.Count > 0)
                        {
                            row = new TRow(ParentGrid, mUnassigned, lstColumns, null, null);
                            row.Level = 1;
                            this.Add(row);

                            foreach (Velvario.MPPPCL.Mpp.ResourceAssignment mRA in mUnAssignments)
                            {
                                TRow rowsub = new TRow(ParentGrid, mRA.Task, lstColumns, row, mRA);
                                this.Add(rowsub);
                            }
                        }
                    }
                }
            }
            TRow mRowParent = null;
            // Maps each source item to the first row made for it, so later items can find the row
            // of their ParentItem in this view. A parent listed after its child is not found here.
            Hashtable mDict = new Hashtable();
            foreach (Object Obj in _Rows)
            {
                // The lower view's split screen skips the unassigned resource because the first
                // pass already handled it; task usage screens make rows only for Task items.
                Boolean AddRow = grid.ScreenControlParent != Global.app.lowerView || Obj != Global.app.UnassignedRes || grid.ScreenControlParent.View.ScreenType != Velvario.MPPPCL.Mpp.ScreenTypes.AssignmentSplit;
                if (AddRow) { AddRow = ScreenType != Velvario.MPPPCL.Mpp.ScreenTypes.TaskUsage || Obj is Task; }
                if (AddRow)
                {
                    // An assignment item becomes a row that shows its task, carries the assignment
                    // as Tag2, and is attached to the row of its parent item when one exists.
                    if (Obj is ResourceAssignment)
                    {
                        mRowParent = null;
                        if (((ResourceAssignment)Obj).ParentItem[mCurrentViewName] != null)
                        {
                            mRowParent = ((TRow)mDict[((ResourceAssignment)Obj).ParentItem[mCurrentViewName]]);
                        }
                        row = new TRow(ParentGrid, ((ResourceAssignment)Obj).Task, lstColumns, mRowParent, Obj);
                    }
                    else
                    {
                        if (Obj is Resource)
                        {
                            mRowParent = null;
                            if ((((Resource)Obj).ParentItem[mCurrentViewName]) != null)
                            {
                                mRowParent = ((TRow)mDict[((Resource)Obj).ParentItem[mCurrentViewName]]);
                            }
                            
                            // The parent row is used only to set Level; the row is not attached to
                            // the parent here.
                            row = new TRow(ParentGrid, Obj, lstColumns, null, null);
                            if (mRowParent != null) { row.Level = mRowParent.Level + 1; }

                        }
                        else
                        {
                            row = new TRow(ParentGrid, Obj, lstColumns, null, null);
                        }
                    }
                    if (!mDict.Contains(Obj)) { mDict.Add(Obj, row); }
                    this.Add(row);
                    // On task usage screens, each non-null task row is followed by child rows for
                    // its assignments in sorted order; only assignments that have a resource and
                    // pass the auto-filter get a row.
                    if (ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.TaskUsage && Obj is Task && !((Task)Obj).IsNull)
                    {
                        Task tsk = (Task)Obj;
                        if (tsk.ResourceAssignments != null && tsk.ResourceAssignments.Count > 0)
                        {
                            foreach (Velvario.MPPPCL.Mpp.ResourceAssignment mRA in tsk.ResourceAssignmentsSorted())
                            {
                                if (mRA.Resource != null && this.ParentGrid.mView.AutoFilter.Passes(mRA))
                                {
                                    TRow mRARow = new TRow(this.ParentGrid, mRA.Resource, lstColumns, row, mRA);
                                    this.Add(mRARow);
                                }
                            }
                        }
                    }

                    // On split screens, a resource row is followed by rows for its assignments
                    // that pass the auto-filter, unless the screen control has assignment grouping
                    // applied.
                    if (ScreenType == Velvario.MPPPCL.Mpp.ScreenTypes.AssignmentSplit && Obj is Resource && grid.mView != null && !grid.ScreenControlParent.HasGroupAssignmentsApplied)
                    {
                        Resource Res = (Resource)Obj;
                        if (Res.ResourceAssignments != null && Res.ResourceAssignments.Count > 0)
                        {
                            foreach (ResourceAssignment mRArow in Res.ResourceAssignments)
                            {
                                if (mRArow != null && this.ParentGrid.mView.AutoFilter.Passes(mRArow))
                                {
                                    TRow mRARow = new TRow(this.ParentGrid, mRArow.Task, lstColumns, row, mRArow);
                                    this.Add(mRARow);
                                }

                            }
                        }
                    }
                }
            }
            // Links rows to their ParentItem for the current view. Task views key rows by
            // VisibleUniqueID and resource views by UniqueID, keeping the first row for each id.
            // Only resource links also reset Level to one below the parent.
            if (mCurrentViewName != "")
            {
                Hashtable mTasks;
                TRow mTskParent;
                if (ParentGrid.mView.ItemsType == Velvario.MPPPCL.Mpp.ClassType.Task)
                {
                    mTasks = new Hashtable();
                    foreach (TRow mTR in this)
                    {
                        if (mTR.Tag is Task && !mTasks.ContainsKey(((Task)mTR.Tag).VisibleUniqueID))
                        {
                            mTasks.Add(((Task)mTR.Tag).VisibleUniqueID, mTR);
                        }
                    }
                    foreach (TRow mTR in mTasks.Values)
                    {
                        Task mTSK = (Task)((Task)mTR.Tag).ParentItem[mCurrentViewName];
                        if (mTSK != null && mTasks.Contains(mTSK.VisibleUniqueID))
                        {
                            mTskParent = (TRow)mTasks[mTSK.VisibleUniqueID];
                            mTR.Parent = mTskParent;
                            mTskParent.SubRows.Add(mTR);
                        }
                    }
                }
                else
                {
                    Hashtable mRes = new Hashtable();
                    foreach (TRow mTR in this)
                    {
                        if ((mTR.Tag is Resource) && !mRes.ContainsKey(((Resource)mTR.Tag).UniqueID))
                        {
                            mRes.Add(((Resource)mTR.Tag).UniqueID, mTR);
                        }
                    }
                    foreach (TRow mTR in mRes.Values)
                    {
                        Resource mRES = (Resource)((Resource)mTR.Tag).ParentItem[mCurrentViewName];
                        if (mRES != null && mRes.Contains(mRES.UniqueID))
                        {
                            mTskParent = (TRow)mRes[mRES.UniqueID];
                            mTR.Parent = mTskParent;
                            mTskParent.SubRows.Add(mTR);
                            mTR.Level = mTskParent.Level + 1;
                        }
                    }
                }
            }

            // With the project summary hidden, the row at index 0 is dropped when the first source
            // item is the task with UniqueID 0.
            if (!_ShowProjectSummary && this.Count > 0)
            {
                if (_Rows.Count > 0)
                {
                    if (_Rows[0] is Task)
                    {
                        if (((Task)_Rows[0]).UniqueID == 0)
                        {
                            this.RemoveAt(0);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Adds a row, or a root row for a value, with cells built from the current columns.
        /// </summary>
        public void Add(Object _Value)
        {
            // A TRow is added unchanged; any other value, null included, becomes the Tag of a new
            // root row with cells for the current columns.
            base.Add(_Value as TRow ?? new TRow(ParentGrid, _Value, mColumns.GetList(), null, null));
        }
        public ArrayList GetListClone()
        {
            return new ArrayList(this);
        }
        /// <summary>
        /// Returns the collection itself, so changes to it show through the result.
        /// </summary>
        public IEnumerable<Object> GetList()
        {
            return this;
        }
        /// <summary>
        /// Disposes each row but leaves the rows in the list.
        /// </summary>
        public void Dispose()
        {
            foreach (TRow row in this)
            {
                row.Dispose();
            }
        }
    }
}

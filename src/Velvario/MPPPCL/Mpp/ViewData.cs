using System;
using System.Collections.Generic;
using System.Linq;
using ArrayList = Velvario.MPPPCL.Support.Collections.ArrayList;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A view of a project: its screen, table, timescale, chart layout and filters, the items it
    /// lists (Fill) and the edits made through it. Edits take an index among the rows the view
    /// shows (its visible items), as the grid counts them; an index past them means the end.
    /// </summary>
    public class ViewData
    {
        bool disposed;
        readonly Dictionary<object, TextStyleEx> itemStyles = new Dictionary<object, TextStyleEx>();
        readonly Dictionary<Tuple<object, int>, TextStyleEx> cellStyles = new Dictionary<Tuple<object, int>, TextStyleEx>();

        public ViewData(MPPFile file, string name, ScreenTypes screenType, Table table)
        {
            mFile = file;
            Name = name;
            EnglishName = name;
            ScreenType = screenType;
            Table = table;
            if (screenType == ScreenTypes.ResourceUsage)
            {
                Timescale.MinSize = Timescale.USAGE_DEFAULT_SIZE;
                LowerTimescale.MinSize = Timescale.USAGE_DEFAULT_SIZE;
            }
            Fill(file, name);
        }

        public MPPFile mFile { get; set; }
        public string Name { get; set; }
        public string EnglishName { get; set; }
        public ScreenTypes ScreenType { get; set; }
        public Table Table { get; set; }

        public ClassType ItemsType
        {
            get
            {
                switch (ScreenType)
                {
                    case ScreenTypes.ResourceUsage:
                    case ScreenTypes.ResourceSheet:
                    case ScreenTypes.Resources:
                    case ScreenTypes.Form:
                    case ScreenTypes.TeamPlanner:
                    case ScreenTypes.AssignmentSplit:
                        return ClassType.Resource;
                    default:
                        return ClassType.Task;
                }
            }
        }

        public Timescale Timescale { get; set; } = new Timescale();
        public Timescale LowerTimescale { get; set; } = new Timescale();
        public GanttGridlines GGridlines { get; set; } = new GanttGridlines();
        public GanttLayout GLayout { get; set; } = new GanttLayout();
        public TeamPlannerLayout TPLayout { get; set; } = new TeamPlannerLayout();
        /// <summary>
        /// Text styles of the timescale's bottom, middle and top tiers, and of column titles.
        /// </summary>
        public TextStyle[] TimescaleStyles { get; } = { new TextStyle(), new TextStyle(), new TextStyle() };
        public TextStyle ColumnTitleStyle { get; set; } = new TextStyle();
        public int BarRows { get; set; } = 1;
        public int[] TextTop { get; set; } = new int[4];
        public int[] TextBottom { get; set; } = new int[4];
        public int MinRowHeight { get; set; } = 20;
        public ProgressLines ProgressLines { get; set; }
        public ArrayList Drawings { get; set; } = new ArrayList();
        public ArrayList BarStyles { get; set; } = new ArrayList();
        public Group Group { get; set; } = new Group();
        public Filter Filter { get; set; } = new Filter();
        public AutoFilter AutoFilter { get; set; } = new AutoFilter();
        public bool InCollaboration { get; set; }
        public int Sort_Criteria_1 { get; set; } = -1;
        public int Sort_Criteria_2 { get; set; } = -1;
        public int Sort_Criteria_3 { get; set; } = -1;
        public int Alternate_Criteria { get; set; } = -1;
        public bool HasNoGroup { get { return Group == null || Group.IsNoGroup; } }
        public bool IsRisk { get { return ScreenType == ScreenTypes.Risk; } }

        /// <summary>
        /// The tasks listed: the project summary task first, then those that pass the filters
        /// with their summary tasks, in outline order.
        /// </summary>
        public ArrayList AllTasks { get; set; } = new ArrayList();
        /// <summary>
        /// AllTasks without a project summary task that is not shown.
        /// </summary>
        public ArrayList AllFiltredTasks { get; set; } = new ArrayList();
        /// <summary>
        /// The resources listed, each followed by its assignments in a usage view, where the
        /// tasks without a resource come first under the unassigned resource.
        /// </summary>
        public ArrayList AllResources { get; set; } = new ArrayList();

        public bool IsDisposed() { return disposed; }

        public void Dispose() { disposed = true; }

        /// <summary>
        /// Lists the file's items that pass the filter and AutoFilter, and records each item's
        /// parent in this view.
        /// </summary>
        public void Fill(MPPFile file, string viewName)
        {
            mFile = file;
            bool autoFilter = file.AutoFilterActive && AutoFilter.IsActive;
            var shown = new HashSet<Task>();
            foreach (Task t in file.AllTasks)
            {
                if (t.UniqueID == 0 || t.IsNull && !autoFilter || Filter.Passes(t) && (!autoFilter || AutoFilter.Passes(t)))
                    for (Task a = t; a != null && shown.Add(a); a = a.Parent) { }
            }
            AllTasks = new ArrayList(file.AllTasks.Cast<Task>().Where(shown.Contains));
            foreach (Task t in AllTasks)
                t.ParentItem[Name] = t.Parent;
            AllFiltredTasks = new ArrayList(AllTasks.Cast<Task>().Where(t => t.UniqueID != 0 || file.ProjectHeader.ShowProjectSummaryTask));

            AllResources = new ArrayList();
            if (ScreenType == ScreenTypes.ResourceUsage)
            {
                file.UnassignedResource.ParentItem[Name] = null;
                AllResources.Add(file.UnassignedResource);
                foreach (ResourceAssignment a in file.GetAllUnassigned())
                {
                    if (autoFilter && !AutoFilter.Passes(a.Task))
                        continue;
                    a.ParentItem[Name] = file.UnassignedResource;
                    AllResources.Add(a);
                }
            }
            foreach (Resource r in file.AllResources)
            {
                if (!Filter.Passes(r) || autoFilter && !AutoFilter.Passes(r))
                    continue;
                r.ParentItem[Name] = null;
                AllResources.Add(r);
                if (ScreenType != ScreenTypes.ResourceUsage)
                    continue;
                foreach (ResourceAssignment a in r.ResourceAssignments)
                {
                    a.ParentItem[Name] = r;
                    AllResources.Add(a);
                }
            }
        }

        #region Visible items

        /// <summary>
        /// The tasks the grid shows as rows: no hidden project summary task, nothing under a
        /// collapsed task.
        /// </summary>
        public List<Task> GetVisibleTasks()
        {
            var list = new List<Task>();
            foreach (Task t in AllTasks)
            {
                if (t.UniqueID == 0 && !mFile.ProjectHeader.ShowProjectSummaryTask)
                    continue;
                bool hidden = false;
                for (Task a = t.Parent; a != null && !hidden; a = a.Parent)
                    hidden = a.Collapsed && AllTasks.Contains(a);
                if (!hidden)
                    list.Add(t);
            }
            return list;
        }

        /// <summary>
        /// The resources and assignments the grid shows as rows.
        /// </summary>
        public List<object> GetVisibleResources()
        {
            var list = new List<object>();
            foreach (object o in AllResources)
            {
                var a = o as ResourceAssignment;
                if (a != null && (a.Resource ?? mFile.UnassignedResource).CollapsedInResourceUsage)
                    continue;
                list.Add(o);
            }
            return list;
        }

        Task VisibleTask(int index)
        {
            var visible = GetVisibleTasks();
            return index >= 0 && index < visible.Count ? visible[index] : null;
        }

        object VisibleResourceItem(int index)
        {
            var visible = GetVisibleResources();
            return index >= 0 && index < visible.Count ? visible[index] : null;
        }

        /// <summary>
        /// Where a task goes in the file's list to stand at visible index, and at what level.
        /// </summary>
        void InsertPlace(int index, out int fileIndex, out int level)
        {
            InsertPlace(VisibleTask(index), out fileIndex, out level);
        }

        /// <summary>
        /// Where a task goes in the file's list to stand above target (no target: at the end,
        /// at the level of the last task), and at what level.
        /// </summary>
        void InsertPlace(Task target, out int fileIndex, out int level)
        {
            if (target != null && target.UniqueID != 0)
            {
                fileIndex = mFile.AllTasks.IndexOf(target);
                level = target.OutlineLevel;
            }
            else
            {
                fileIndex = mFile.AllTasks.Count;
                var last = mFile.AllTasks.Count > 1 ? (Task)mFile.AllTasks[mFile.AllTasks.Count - 1] : null;
                level = last != null ? last.OutlineLevel : 1;
            }
        }

        #endregion

        #region Tasks

        public Task InsertTask(int index)
        {
            return InsertTask(VisibleTask(index));
        }

        /// <summary>
        /// A blank task above target, or at the end.
        /// </summary>
        public Task InsertTask(Task target)
        {
            int fileIndex, level;
            InsertPlace(target, out fileIndex, out level);
            var task = mFile.InsertNullTask(fileIndex, level);
            Fill(mFile, Name);
            return task;
        }

        /// <summary>
        /// Inserts count blank tasks above the task at index; unless blank they are named as new
        /// tasks.
        /// </summary>
        public void InsertTasks(int index, int count, bool blank)
        {
            int fileIndex, level;
            InsertPlace(index, out fileIndex, out level);
            for (int i = 0; i < count; i++)
            {
                var task = mFile.InsertNullTask(fileIndex + i, level);
                if (!blank)
                    task.SetField((int)MppTask.FieldType.Name, "<New Task>");
            }
            Fill(mFile, Name);
        }

        /// <summary>
        /// A blank task as the first subtask of parent.
        /// </summary>
        public Task InsertSubTask(Task parent, bool blank)
        {
            var task = mFile.InsertNullTask(mFile.AllTasks.IndexOf(parent) + 1, parent.OutlineLevel + 1);
            if (!blank)
                task.SetField((int)MppTask.FieldType.Name, "<New Task>");
            Fill(mFile, Name);
            return task;
        }

        public Task InsertRecurringSummaryTask(int index, RecurringTask recurring, Task template)
        {
            int fileIndex, level;
            InsertPlace(index, out fileIndex, out level);
            var task = mFile.InsertNullTask(fileIndex, level);
            task.RecurringTask = recurring;
            task.SetField((int)MppTask.FieldType.Name, template != null ? template.Name : "<New Task>");
            Fill(mFile, Name);
            return task;
        }

        /// <summary>
        /// Puts count occurrences under a recurring summary task, every Interval days from its start.
        /// </summary>
        public void InsertRecurringSubTasks(Task summary, int index, ArrayList dates, RecurringTask recurring, string duration, int count)
        {
            int at = mFile.AllTasks.IndexOf(summary) + 1;
            for (int i = 0; i < count; i++)
            {
                var task = mFile.InsertNullTask(at + i, summary.OutlineLevel + 1);
                task.SetField((int)MppTask.FieldType.Name, summary.Name + " " + (i + 1), false);
                task.SetField((int)MppTask.FieldType.Duration, duration, false);
                var date = dates != null && i < dates.Count ? (DateTime)dates[i] : mFile.ProjectHeader.StartDate.AddDays(i * recurring.Interval);
                task.ConstraintStart = date;
            }
            mFile.Schedule();
            Fill(mFile, Name);
        }

        public void DeleteTask(int index)
        {
            var task = VisibleTask(index);
            if (task == null || task.UniqueID == 0)
                return;
            mFile.DeleteTasks(mFile.GetBranch(task));
            Fill(mFile, Name);
        }

        /// <summary>
        /// Deletes the tasks among items, each with its subtasks.
        /// </summary>
        public void DeleteTasks(ArrayList items)
        {
            mFile.DeleteTasks(items.OfType<Task>().Where(t => t.UniqueID != 0).SelectMany(mFile.GetBranch).Distinct().ToList());
            Fill(mFile, Name);
        }

        public void DeleteSubTask(Task task)
        {
            mFile.DeleteTasks(new[] { task });
            Fill(mFile, Name);
        }

        public void CopyTask(int index)
        {
            var task = VisibleTask(index);
            if (task != null)
                CopyTasks(new ArrayList { task });
        }

        /// <summary>
        /// Keeps copies of the tasks among items, with their subtasks, for Paste.
        /// </summary>
        public void CopyTasks(ArrayList items)
        {
            var tasks = items.OfType<Task>().Where(t => t.UniqueID != 0).SelectMany(mFile.GetBranch).Distinct()
                .OrderBy(t => mFile.AllTasks.IndexOf(t)).ToList();
            if (tasks.Count == 0)
                return;
            int top = tasks.Min(t => t.OutlineLevel);
            mFile.ClipboardTasks.Clear();
            foreach (var t in tasks)
                mFile.ClipboardTasks.Add(new TaskCopy
                {
                    RelativeLevel = t.OutlineLevel - top,
                    Name = t.Name,
                    Duration = t.Duration,
                    PercentComplete = t.PercentComplete,
                    ResourceNames = t.ResourceNames,
                    IsNull = t.IsNull
                });
        }

        public void CutTask(int index)
        {
            CopyTask(index);
            DeleteTask(index);
        }

        public void CutTasks(ArrayList items)
        {
            CopyTasks(items);
            DeleteTasks(items);
        }

        /// <summary>
        /// Inserts the kept tasks above the task at index.
        /// </summary>
        public void PasteTask(int index)
        {
            int fileIndex, level;
            InsertPlace(index, out fileIndex, out level);
            int i = 0;
            foreach (var copy in mFile.ClipboardTasks)
            {
                var task = mFile.InsertNullTask(fileIndex + i++, level + copy.RelativeLevel);
                if (copy.IsNull)
                    continue;
                task.SetField((int)MppTask.FieldType.Name, copy.Name, false);
                task.Duration = copy.Duration;
                task.PercentComplete = copy.PercentComplete;
                mFile.SetResourceNames(task, copy.ResourceNames);
            }
            mFile.Schedule();
            Fill(mFile, Name);
        }

        /// <summary>
        /// Moves the task at moveIndex, with its subtasks, below the task at afterIndex (-1: to the
        /// top); it becomes the first subtask of an expanded summary task it is dropped on.
        /// </summary>
        public void MoveTask(int moveIndex, int afterIndex)
        {
            var task = VisibleTask(moveIndex);
            var after = afterIndex >= 0 ? VisibleTask(afterIndex) : mFile.ProjectTask;
            if (task != null && after != null)
                MoveTask(task, after);
        }

        /// <summary>
        /// Moves a task, with its subtasks, below another (the project summary task: to the top).
        /// </summary>
        public void MoveTask(Task task, Task after)
        {
            var branch = mFile.GetBranch(task);
            if (task.UniqueID == 0 || branch.Contains(after))
                return;
            foreach (var t in branch)
                mFile.AllTasks.Remove(t);
            int at;
            int level;
            if (after.UniqueID == 0 || after.HasChildren && !after.Collapsed)
            {
                at = mFile.AllTasks.IndexOf(after) + 1;
                level = after.OutlineLevel + 1;
            }
            else
            {
                var afterBranch = mFile.GetBranch(after);
                at = mFile.AllTasks.IndexOf(afterBranch[afterBranch.Count - 1]) + 1;
                level = after.OutlineLevel;
            }
            int delta = level - task.OutlineLevel;
            foreach (var t in branch)
            {
                t.OutlineLevel += delta;
                mFile.AllTasks.Insert(at++, t);
            }
            mFile.Schedule();
            Fill(mFile, Name);
        }

        /// <summary>
        /// Indents the tasks with their subtasks; no task goes more than one level below the
        /// task above it. True when any task moved.
        /// </summary>
        public bool IndentTasks(List<Task> tasks, int levels)
        {
            bool changed = false;
            foreach (var task in Tops(tasks))
            {
                int i = mFile.AllTasks.IndexOf(task);
                if (i <= 1)
                    continue;
                var above = (Task)mFile.AllTasks[i - 1];
                int level = Math.Min(task.OutlineLevel + levels, above.OutlineLevel + 1);
                changed |= Shift(task, level - task.OutlineLevel);
            }
            if (changed)
            {
                mFile.Schedule();
                Fill(mFile, Name);
            }
            return changed;
        }

        /// <summary>
        /// Outdents the tasks with their subtasks, to level 1 at most. True when any task moved.
        /// </summary>
        public bool OutdentTasks(List<Task> tasks, int levels)
        {
            bool changed = false;
            foreach (var task in Tops(tasks))
                changed |= Shift(task, Math.Max(1, task.OutlineLevel - levels) - task.OutlineLevel);
            if (changed)
            {
                mFile.Schedule();
                Fill(mFile, Name);
            }
            return changed;
        }

        /// <summary>
        /// The tasks, in outline order, without those that move with a summary task among them.
        /// </summary>
        List<Task> Tops(List<Task> tasks)
        {
            var set = new HashSet<Task>(tasks);
            return tasks.Where(t => t.UniqueID != 0 && !Ancestors(t).Any(set.Contains)).OrderBy(t => mFile.AllTasks.IndexOf(t)).ToList();
        }

        static IEnumerable<Task> Ancestors(Task task)
        {
            for (Task t = task.Parent; t != null; t = t.Parent)
                yield return t;
        }

        bool Shift(Task task, int delta)
        {
            if (delta == 0)
                return false;
            foreach (var t in mFile.GetBranch(task))
                t.OutlineLevel += delta;
            return true;
        }

        /// <summary>
        /// The blank subtasks right under parent.
        /// </summary>
        public List<Task> GetNullSubTasks(Task parent)
        {
            return AllTasks.Cast<Task>().Where(t => t.Parent == parent && t.IsNull).ToList();
        }

        #endregion

        #region Resources

        int ResourceInsertIndex(int index)
        {
            var item = VisibleResourceItem(index);
            var resource = item as Resource ?? (item as ResourceAssignment)?.Resource;
            if (item == null)
                return mFile.AllResources.Count;
            return resource != null ? Math.Max(0, mFile.AllResources.IndexOf(resource)) : 0;
        }

        public Resource InsertResource(int index)
        {
            var resource = mFile.InsertNullResource(ResourceInsertIndex(index));
            Fill(mFile, Name);
            return resource;
        }

        public void InsertResources(int index, int count)
        {
            int at = ResourceInsertIndex(index);
            for (int i = 0; i < count; i++)
                mFile.InsertNullResource(at + i);
            Fill(mFile, Name);
        }

        public void DeleteResource(int index)
        {
            var item = VisibleResourceItem(index);
            if (item != null)
                DeleteResources(new ArrayList { item });
        }

        /// <summary>
        /// Deletes the resources among items, with their assignments, and the assignments among
        /// them.
        /// </summary>
        public void DeleteResources(ArrayList items)
        {
            foreach (var a in items.OfType<ResourceAssignment>())
            {
                a.Task.ResourceAssignments.Remove(a);
                a.Resource?.ResourceAssignments.Remove(a);
                mFile.AllResourceAssignments.Remove(a);
            }
            mFile.DeleteResources(items.OfType<Resource>());
            Fill(mFile, Name);
        }

        public void CopyResource(int index)
        {
            var item = VisibleResourceItem(index);
            if (item is Resource)
                CopyResources(new ArrayList { item });
        }

        public void CopyResources(ArrayList items)
        {
            var names = items.OfType<Resource>().Select(r => r.Name).ToList();
            if (names.Count == 0)
                return;
            mFile.ClipboardResources.Clear();
            mFile.ClipboardResources.AddRange(names);
        }

        public void CutResource(int index)
        {
            var item = VisibleResourceItem(index);
            if (item is Resource)
                CutResources(new ArrayList { item });
        }

        public void CutResources(ArrayList items)
        {
            CopyResources(items);
            DeleteResources(new ArrayList(items.OfType<Resource>()));
        }

        /// <summary>
        /// Inserts resources named as the kept ones above the row at index.
        /// </summary>
        public void PasteResource(int index)
        {
            int at = ResourceInsertIndex(index);
            foreach (string name in mFile.ClipboardResources)
                mFile.InsertNullResource(at++).SetField((int)MppResource.FieldType.Name, name);
            Fill(mFile, Name);
        }

        #endregion

        #region Text styles

        public TextStyleEx GetItemTextStyle(object item)
        {
            if (item == null)
                return null;
            TextStyleEx style;
            return itemStyles.TryGetValue(item, out style) ? style : new TextStyleEx();
        }

        public TextStyleEx GetItemTextStyle(object item, int fieldType)
        {
            if (item == null)
                return null;
            TextStyleEx style;
            return cellStyles.TryGetValue(Tuple.Create(item, fieldType), out style) ? style : GetItemTextStyle(item);
        }

        public void UpdateItemTextStyle(object item, TextStyleFields field, object value)
        {
            if (item == null)
                return;
            var style = new TextStyleEx(GetItemTextStyle(item));
            style.Set(field, (bool)value);
            SetItemTextStyle(item, style);
        }

        public void UpdateItemTextStyle(object item, TextStyleFields field, object value, int fieldType)
        {
            if (item == null)
                return;
            var style = new TextStyleEx(GetItemTextStyle(item, fieldType));
            style.Set(field, (bool)value);
            SetItemTextStyle(item, style, fieldType);
        }

        /// <summary>
        /// Sets the style of a whole row; its cells lose their own styles.
        /// </summary>
        public void SetItemTextStyle(object item, TextStyleEx style)
        {
            if (item == null)
                return;
            itemStyles[item] = new TextStyleEx(style) { isStyleUnset = false };
            foreach (var key in cellStyles.Keys.Where(k => k.Item1 == item).ToList())
                cellStyles.Remove(key);
        }

        public void SetItemTextStyle(object item, TextStyleEx style, int fieldType)
        {
            if (item == null)
                return;
            cellStyles[Tuple.Create(item, fieldType)] = new TextStyleEx(style) { isStyleUnset = false };
        }

        #endregion
    }
}

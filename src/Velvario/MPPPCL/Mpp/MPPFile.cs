/*
 * Holds a project in memory and keeps it scheduled. Tasks sit in one flat list in outline order,
 * the project task at index 0; resources and assignments have file lists that task and resource
 * objects also point into. Changes to the task list end with Schedule, which renumbers, rebuilds
 * parents and lookup tables, places leaf tasks forward through their and their summaries' links,
 * and rolls dates up into summaries. Resource changes renumber resource IDs instead. Link and
 * SetPredecessors keep both ends of each link in step, and SetPredecessors refuses links that
 * would close a loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Mpp.UndoRedo;
using ArrayList = Velvario.MPPPCL.Support.Collections.ArrayList;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A project: its tasks in outline order (the project summary task, UniqueID 0, first), its
    /// resources and assignments, tables and views, and the schedule that follows every change.
    /// </summary>
    public class MPPFile
    {
        /// <summary>
        /// Bounds of the accepted dates, built anew on each read.
        /// </summary>
        public static DateTime MinAllowedDate { get { return new DateTime(1984, 1, 1); } }
        public static DateTime MaxAllowedDate { get { return new DateTime(2149, 12, 31); } }

        /// <summary>
        /// Next free UniqueIDs; CreateTask raises the task counter past any ID it is given, so
        /// later blank tasks do not reuse it.
        /// </summary>
        int nextTaskUniqueID = 1;
        int nextResourceUniqueID = 1;

        /// <summary>
        /// A new project that starts today at 08:00.
        /// </summary>
        public MPPFile() : this(DateTime.Today) { }

        /// <summary>
        /// A new project that starts on the given day at the default start time.
        /// </summary>
        public MPPFile(DateTime startDay)
        {
            // Order matters: the tables take Lang, and the project task must be in AllTasks before
            // Schedule reads ProjectTask.
            Lang = new Lang();
            UnassignedResource = new Resource(this, -1) { Name = "Unassigned" };
            // The date of startDay at the default start time, passed through
            // Calendar.NextWorkingTime; the saved start copies the result.
            ProjectHeader.StartDate = Calendar.NextWorkingTime(startDay.Date + DateTimeSettings.DefaultStartTimeAsDate.TimeOfDay);
            ProjectHeader.SavedStartDate = ProjectHeader.StartDate;
            // The project summary task has UniqueID 0 and level 0; Renumber also forces level 0 on
            // whatever sits at index 0.
            var project = new Task(this, 0) { Name = ProjectHeader.Title, OutlineLevel = 0 };
            AllTasks.Add(project);
            Tables.Add(new Table("Entry", false, Lang));
            Tables.Add(new Table("Entry", true, Lang));
            Tables.Add(new Table("Usage", true, Lang));
            // Views take their tables by list position: the Gantt view the first Entry table, the
            // usage view the Usage table.
            Views.Add(new ViewData(this, "Gantt Chart", ScreenTypes.Gantt, (Table)Tables[0]));
            Views.Add(new ViewData(this, "Resource Usage", ScreenTypes.ResourceUsage, (Table)Tables[2]));
            ActiveViewData = Views[0];
            // Scheduling the empty project fills the ID tables and sets the project task and
            // finish to the start date.
            Schedule();
        }

        public Lang Lang { get; set; }
        public ProjectCalendar Calendar { get; } = new ProjectCalendar();
        public ProjectHeader ProjectHeader { get; } = new ProjectHeader();
        public DateTimeSettings DateTimeSettings { get; } = new DateTimeSettings();
        public OptionsViewDate OptionsViewDate { get; } = new OptionsViewDate();
        public MPPDatePattern DatePattern { get; } = new MPPDatePattern();
        public UndoManager undoManager { get; } = new UndoManager();
        public UserActivityHistory UserActivityHistory { get; } = new UserActivityHistory();
        public RiskManagement RiskManagement { get; } = new RiskManagement();
        public TreeFilterInstances TreeFilterInstances { get; } = new TreeFilterInstances();
        public bool AutoFilterActive { get; set; }
        /// <summary>
        /// Set while the project is shared: field edits go there instead of to the tasks.
        /// </summary>
        public Action<Task, int, string> TaskSetFieldAction { get; set; }

        /// <summary>
        /// Flat task list in outline order; after Renumber a task's index equals its ID.
        /// </summary>
        public ArrayList AllTasks { get; } = new ArrayList();
        public ArrayList AllResources { get; } = new ArrayList();
        public ArrayList AllResourceAssignments { get; } = new ArrayList();
        /// <summary>
        /// Both tables are rebuilt on every Renumber: TasksIDs maps ID to task and TasksUniqueIDs
        /// maps UniqueID to task, so they lag a list change until the next Schedule.
        /// </summary>
        public Hashtable TasksIDs { get; } = new Hashtable();
        public Hashtable TasksUniqueIDs { get; } = new Hashtable();
        public ArrayList Tables { get; } = new ArrayList();
        public List<ViewData> Views { get; } = new List<ViewData>();
        public ViewData ActiveViewData { get; set; }
        public Task FocusedTask { get; set; }
        public int MaxOutlineLevel { get; private set; }

        public Hashtable Task_Custom_Fields { get; } = new Hashtable();
        public Hashtable Resource_Custom_Fields { get; } = new Hashtable();
        public Hashtable Task_Enterprise_Extra_Fields { get; } = new Hashtable();
        public Hashtable Resource_Enterprise_Extra_Fields { get; } = new Hashtable();
        /// <summary>
        /// Titles the user gave to fields, by field number.
        /// </summary>
        public Dictionary<int, ColumnTitle> ColumnsTask { get; } = new Dictionary<int, ColumnTitle>();
        public Dictionary<int, ColumnTitle> ColumnsResource { get; } = new Dictionary<int, ColumnTitle>();

        /// <summary>
        /// Copied or cut tasks and resources, kept for pasting.
        /// </summary>
        public List<TaskCopy> ClipboardTasks { get; } = new List<TaskCopy>();
        public List<string> ClipboardResources { get; } = new List<string>();

        /// <summary>
        /// Null only for an empty list; the constructor adds the project task and DeleteTasks never
        /// removes it.
        /// </summary>
        public Task ProjectTask { get { return AllTasks.Count > 0 ? (Task)AllTasks[0] : null; } }

        /// <summary>
        /// The earliest of the project start and its tasks' starts.
        /// </summary>
        public DateTime EarliestStart
        {
            get
            {
                // Blank tasks are skipped when looking for an earlier start.
                DateTime start = ProjectHeader.StartDate;
                foreach (Task t in AllTasks)
                    if (!t.IsNull && t.Start < start)
                        start = t.Start;
                return start;
            }
        }

        public bool HasPasteTasks() { return ClipboardTasks.Count > 0; }
        public bool HasPasteResources() { return ClipboardResources.Count > 0; }

        /// <summary>
        /// The Hashtable indexer gives null for a missing key, so an unknown UniqueID returns null.
        /// </summary>
        public Task getTaskByUniqueID(int uniqueID) { return TasksUniqueIDs[uniqueID] as Task; }

        public ArrayList GetAllResources() { return AllResources; }

        /// <summary>
        /// One placeholder assignment per task, reused so repeated calls hand back the same
        /// objects.
        /// </summary>
        readonly Dictionary<Task, ResourceAssignment> unassigned = new Dictionary<Task, ResourceAssignment>();

        /// <summary>
        /// Stands for "no resource" in resource views; it is not one of the file's resources.
        /// </summary>
        public Resource UnassignedResource { get; }

        /// <summary>
        /// The assignments without a resource: one, with no work, for each task that has no
        /// resource.
        /// </summary>
        public ArrayList GetAllUnassigned()
        {
            var list = new ArrayList();
            foreach (Task t in AllTasks)
            {
                // Skips the project task, blank tasks, summaries and tasks that already have any
                // assignment.
                if (t.UniqueID == 0 || t.IsNull || t.HasChildren || t.ResourceAssignments.Count > 0)
                    continue;
                ResourceAssignment a;
                if (!unassigned.TryGetValue(t, out a))
                    unassigned[t] = a = new ResourceAssignment(t, null) { Units = 0 };
                list.Add(a);
            }
            return list;
        }

        public ViewData GetView(string name) { return Views.FirstOrDefault(v => v.Name == name); }

        /// <summary>
        /// A link that does not start with a web or mail scheme may run a program when followed.
        /// </summary>
        public static bool IsDangerousLink(string href)
        {
            if (string.IsNullOrEmpty(href))
                return false;
            string h = href.Trim().ToLowerInvariant();
            return !(h.StartsWith("http://") || h.StartsWith("https://") || h.StartsWith("mailto:"));
        }

        #region Tasks

        /// <summary>
        /// A task with a given UniqueID, not yet in the task list; later tasks get higher ones.
        /// </summary>
        public Task CreateTask(int uniqueID)
        {
            // Keeps the counter above every UniqueID handed out: creating 7 when the counter is 3
            // moves it to 8.
            nextTaskUniqueID = Math.Max(nextTaskUniqueID, uniqueID + 1);
            return new Task(this, uniqueID);
        }

        /// <summary>
        /// A new blank (null) task at position index of the task list, at outlineLevel.
        /// </summary>
        public Task InsertNullTask(int index, int outlineLevel)
        {
            // The level is at least 1, since only the project task sits at level 0.
            var task = new Task(this, nextTaskUniqueID++) { IsNull = true, OutlineLevel = Math.Max(1, outlineLevel) };
            // The index is clamped so nothing goes before the project task: index 0 inserts at 1,
            // and an index past the end appends.
            AllTasks.Insert(Math.Max(1, Math.Min(index, AllTasks.Count)), task);
            Schedule();
            return task;
        }

        /// <summary>
        /// The task with its subtasks: from its index to before the next task at its level or
        /// above.
        /// </summary>
        public List<Task> GetBranch(Task task)
        {
            var branch = new List<Task>();
            int i = AllTasks.IndexOf(task);
            if (i < 0)
                return branch;
            branch.Add(task);
            // Stops at the first later task at the same or a shallower level; a task not in the
            // list gives an empty branch.
            for (int j = i + 1; j < AllTasks.Count && ((Task)AllTasks[j]).OutlineLevel > task.OutlineLevel; j++)
                branch.Add((Task)AllTasks[j]);
            return branch;
        }

        /// <summary>
        /// Removes tasks, with their links and assignments; subtasks move up a level under the
        /// deleted task's parent only when deleted with it.
        /// </summary>
        public void DeleteTasks(IEnumerable<Task> tasks)
        {
            // The input is copied first, so a caller may pass a list this loop changes. The
            // project task and tasks already gone are skipped.
            foreach (var task in tasks.ToList())
            {
                if (task.UniqueID == 0 || !AllTasks.Contains(task))
                    continue;
                // Each link is removed from both ends: the predecessors' successor entries for
                // this task and the successors' predecessor entries for it.
                foreach (var link in task.PredecessorLinks)
                    link.RelTask.UniqueIDSuccessors.RemoveAll(o => ((MPPRelation)o).RelTask == task);
                foreach (MPPRelation link in task.UniqueIDSuccessors)
                    link.RelTask.PredecessorLinks.RemoveAll(r => r.RelTask == task);
                // Assignments leave the file list and their resource's list; the task's own list
                // goes with the task.
                foreach (ResourceAssignment a in task.ResourceAssignments)
                {
                    AllResourceAssignments.Remove(a);
                    a.Resource?.ResourceAssignments.Remove(a);
                }
                // Subtasks not passed in stay; the next Renumber puts each under the nearest
                // earlier task one level up, or lifts its level when there is none.
                AllTasks.Remove(task);
            }
            // One Schedule after all removals renumbers and places the remaining tasks.
            Schedule();
        }

        /// <summary>
        /// Replaces a task's predecessors; a link that would close a loop is refused.
        /// </summary>
        public void SetPredecessors(Task task, List<MPPRelation> relations)
        {
            // Every new link is checked before anything changes, so a refused list leaves the old
            // links in place. If A waits on B's summary, adding B as A's predecessor throws,
            // because DependsOn(B, A) climbs to the summary and finds A.
            foreach (var r in relations)
                if (r.RelTask == task || DependsOn(r.RelTask, task, new HashSet<Task>()))
                    throw new FormatException(Lang.ValueForKey("kCircular_Error"));
            // Old links are dropped from the predecessors' successor lists before the task's own
            // list is cleared, so both sides agree.
            foreach (var link in task.PredecessorLinks)
                link.RelTask.UniqueIDSuccessors.RemoveAll(o => ((MPPRelation)o).RelTask == task);
            task.PredecessorLinks.Clear();
            foreach (var r in relations)
                Link(task, r);
        }

        /// <summary>
        /// Links a task to a predecessor (relation.RelTask), once.
        /// </summary>
        public void Link(Task task, MPPRelation relation)
        {
            // A second link to the same predecessor is ignored, whatever its type or lag.
            if (task.PredecessorLinks.Any(l => l.RelTask == relation.RelTask))
                return;
            task.PredecessorLinks.Add(relation);
            // The successor side gets its own relation pointing back at task, with the same type
            // and lag.
            relation.RelTask.UniqueIDSuccessors.Add(new MPPRelation(task, relation.Type, relation.Lag));
        }

        /// <summary>
        /// Whether task waits, through links or outline, on other.
        /// </summary>
        bool DependsOn(Task task, Task other, HashSet<Task> seen)
        {
            // The seen set stops repeat visits, so a loop already in the data or a shared
            // predecessor ends the search instead of recursing without end.
            if (!seen.Add(task))
                return false;
            // Walks task and its summaries, because a summary's predecessors hold back its
            // subtasks; reaching other anywhere on this chain counts as waiting on it.
            for (Task t = task; t != null; t = t.Parent)
            {
                if (t == other)
                    return true;
                foreach (var link in t.PredecessorLinks)
                    if (DependsOn(link.RelTask, other, seen))
                        return true;
            }
            // A summary spans its subtasks, so it also waits on whatever they wait on.
            foreach (Task child in AllTasks)
                if (child.Parent == task && DependsOn(child, other, seen))
                    return true;
            return false;
        }

        public bool TryParsePredecessors(string text, out object relations)
        {
            var list = new List<MPPRelation>();
            relations = list;
            // Blank parts are skipped, so empty text gives an empty list and true.
            foreach (string part in (text ?? "").Split(MPPRelationList.Separator))
            {
                if (part.Trim().Length == 0)
                    continue;
                var relation = MPPRelation.Parse(this, part);
                // One unreadable part fails the whole text.
                if (relation == null)
                    return false;
                list.Add(relation);
            }
            return true;
        }

        /// <summary>
        /// Assigns the named resources to the task at 100%, creating the resources that do not
        /// exist yet; assignments to names no longer listed go.
        /// </summary>
        public void SetResourceNames(Task task, string names)
        {
            // Names are trimmed, blanks dropped and repeats removed; matching is exact and
            // case-sensitive.
            var wanted = (names ?? "").Split(MPPRelationList.Separator).Select(n => n.Trim()).Where(n => n.Length > 0).Distinct().ToList();
            // A copy is walked so assignments can be removed inside the loop; placeholders with no
            // resource are kept.
            foreach (ResourceAssignment a in task.ResourceAssignments.Cast<ResourceAssignment>().ToList())
            {
                if (a.Resource != null && !wanted.Contains(a.Resource.Name))
                {
                    task.ResourceAssignments.Remove(a);
                    a.Resource.ResourceAssignments.Remove(a);
                    AllResourceAssignments.Remove(a);
                }
            }
            foreach (string name in wanted)
            {
                if (task.ResourceAssignments.Cast<ResourceAssignment>().Any(a => a.Resource != null && a.Resource.Name == name))
                    continue;
                // The first resource with the name is reused; otherwise AddResource appends a new
                // one.
                var resource = AllResources.Cast<Resource>().FirstOrDefault(r => r.Name == name) ?? AddResource(name);
                // The assignment joins the task, the resource and the file lists, the three places
                // DeleteTasks and DeleteResources clear.
                var assignment = new ResourceAssignment(task, resource);
                task.ResourceAssignments.Add(assignment);
                resource.ResourceAssignments.Add(assignment);
                AllResourceAssignments.Add(assignment);
            }
        }

        #endregion

        #region Resources

        public Resource AddResource(string name)
        {
            // A blank resource is appended, then named through SetField rather than set directly.
            var resource = InsertNullResource(AllResources.Count);
            resource.SetField((int)MppResource.FieldType.Name, name);
            return resource;
        }

        public Resource InsertNullResource(int index)
        {
            // The index is clamped to the list; every resource ID is recomputed from its position
            // after the insert.
            var resource = new Resource(this, nextResourceUniqueID++) { IsNull = true };
            AllResources.Insert(Math.Max(0, Math.Min(index, AllResources.Count)), resource);
            RenumberResources();
            return resource;
        }

        public void DeleteResources(IEnumerable<Resource> resources)
        {
            foreach (var resource in resources.ToList())
            {
                // Each assignment leaves its task and the file list; the resource's own list is
                // cleared after the loop, not during it.
                foreach (ResourceAssignment a in resource.ResourceAssignments)
                {
                    a.Task.ResourceAssignments.Remove(a);
                    AllResourceAssignments.Remove(a);
                }
                resource.ResourceAssignments.Clear();
                AllResources.Remove(resource);
            }
            RenumberResources();
        }

        void RenumberResources()
        {
            // IDs follow list order from 1: deleting the second of three resources makes the third
            // one 2.
            int id = 1;
            foreach (Resource r in AllResources)
                r.ID = id++;
        }

        #endregion

        #region Schedule

        /// <summary>
        /// Numbers the tasks, works out the outline and schedules forward: each task starts at
        /// the project start (or its own typed start) or after its and its summaries'
        /// predecessors; summary tasks span their subtasks.
        /// </summary>
        public void Schedule()
        {
            // Renumber runs first, so parents, levels and HasChildren match the list before
            // anything is placed.
            Renumber();
            // Leaves include blank tasks. Summaries are reversed so deeper summaries roll up
            // before the ones above them that read their dates.
            var leaves = AllTasks.Cast<Task>().Where(t => t.UniqueID != 0 && !t.HasChildren).ToList();
            var summaries = AllTasks.Cast<Task>().Where(t => t.HasChildren).Reverse().ToList();
            // A task can depend on dates set later in the same pass, such as a predecessor lower
            // in the list or a summary's rolled-up dates, so passes repeat until one changes
            // nothing, up to the task count plus two passes.
            for (int pass = 0; pass <= AllTasks.Count + 1; pass++)
            {
                bool changed = false;
                foreach (var task in leaves)
                {
                    DateTime start, finish;
                    PlaceLeaf(task, out start, out finish);
                    if (start != task.Start || finish != task.Finish)
                    {
                        task.Start = start;
                        task.Finish = finish;
                        changed = true;
                    }
                }
                foreach (var summary in summaries)
                    RollUp(summary);
                // At least two passes run, since the first pass's roll-up can move summaries whose
                // links leaves read in the next.
                if (!changed && pass > 0)
                    break;
            }
            // With no subtasks, the project finish and the project task's dates fall back to the
            // project start.
            ProjectHeader.FinishDate = ProjectTask.HasChildren ? ProjectTask.Finish : ProjectHeader.StartDate;
            if (!ProjectTask.HasChildren)
            {
                ProjectTask.Start = ProjectHeader.StartDate;
                ProjectTask.Finish = ProjectHeader.StartDate;
            }
        }

        void Renumber()
        {
            // Lookup tables and outline are rebuilt from list order alone, each time.
            TasksIDs.Clear();
            TasksUniqueIDs.Clear();
            MaxOutlineLevel = 0;
            var parents = new List<Task>();
            for (int i = 0; i < AllTasks.Count; i++)
            {
                var t = (Task)AllTasks[i];
                t.ID = i;
                TasksIDs[i] = t;
                TasksUniqueIDs[t.UniqueID] = t;
                if (i == 0)
                {
                    t.OutlineLevel = 0;
                    t.Parent = null;
                    parents.Clear();
                    parents.Add(t);
                }
                else
                {
                    // A level is clamped so a task sits at most one level below the task above:
                    // levels 1, 3 become 1, 2.
                    t.OutlineLevel = Math.Max(1, Math.Min(t.OutlineLevel, parents.Count));
                    // parents holds the chain of open summaries by level; cutting it to the task's
                    // level closes deeper branches, and the last entry left is the parent.
                    parents.RemoveRange(t.OutlineLevel, parents.Count - t.OutlineLevel);
                    t.Parent = parents[t.OutlineLevel - 1];
                    parents.Add(t);
                }
                MaxOutlineLevel = Math.Max(MaxOutlineLevel, t.OutlineLevel);
            }
            for (int i = 0; i < AllTasks.Count; i++)
            {
                var t = (Task)AllTasks[i];
                // A task has children exactly when the next task is deeper.
                t.HasChildren = i + 1 < AllTasks.Count && ((Task)AllTasks[i + 1]).OutlineLevel > t.OutlineLevel;
            }
        }

        void PlaceLeaf(Task task, out DateTime start, out DateTime finish)
        {
            // The task's own typed start is used if set, otherwise the project start; its
            // summaries' typed starts can only push it later.
            DateTime earliest = task.ConstraintStart ?? ProjectHeader.StartDate;
            DateTime? finishAtLeast = null;
            for (Task t = task; t != null; t = t.Parent)
            {
                if (t != task && t.ConstraintStart.HasValue && t.ConstraintStart.Value > earliest)
                    earliest = t.ConstraintStart.Value;
                foreach (var link in t.PredecessorLinks)
                {
                    var pred = link.RelTask;
                    // Links from blank tasks, and links between a task and its own summary or
                    // subtask, are ignored.
                    if (pred.IsNull || IsAncestor(pred, task) || IsAncestor(task, pred))
                        continue;
                    switch (link.Type)
                    {
                        case RelationEnum.FinishToStart:
                            // Finish-to-start and start-to-start raise the earliest start to the
                            // predecessor's finish or start plus the lag, through the calendar;
                            // the finish types below set a least finish instead.
                            earliest = Later(earliest, Calendar.Add(pred.Finish, link.Lag));
                            break;
                        case RelationEnum.StartToStart:
                            earliest = Later(earliest, Calendar.Add(pred.Start, link.Lag));
                            break;
                        case RelationEnum.FinishToFinish:
                            finishAtLeast = Later(finishAtLeast ?? DateTime.MinValue, Calendar.Add(pred.Finish, link.Lag));
                            break;
                        case RelationEnum.StartToFinish:
                            finishAtLeast = Later(finishAtLeast ?? DateTime.MinValue, Calendar.Add(pred.Start, link.Lag));
                            break;
                    }
                }
            }
            if (finishAtLeast.HasValue)
            {
                // The least finish becomes a start by going back the task's duration on the
                // calendar; the later of that and the earliest start wins, so the finish may land
                // past the required one.
                DateTime fromFinish = task.Duration > 0 ? Calendar.Add(finishAtLeast.Value, -task.Duration) : finishAtLeast.Value;
                earliest = Later(earliest, fromFinish);
            }
            // A zero-length task keeps earliest when Calendar.PreviousWorkingTime returns it
            // unchanged; otherwise the start goes through Calendar.NextWorkingTime.
            start = task.Duration > 0 || Calendar.PreviousWorkingTime(earliest) != earliest ? Calendar.NextWorkingTime(earliest) : earliest;
            finish = Calendar.Add(start, task.Duration);
        }

        static DateTime Later(DateTime a, DateTime b) { return a > b ? a : b; }

        /// <summary>
        /// Whether summary is above task in the outline: a link between them places neither.
        /// </summary>
        static bool IsAncestor(Task summary, Task task)
        {
            // Starts at task's parent, so a task is never its own ancestor.
            for (Task t = task.Parent; t != null; t = t.Parent)
                if (t == summary)
                    return true;
            return false;
        }

        void RollUp(Task summary)
        {
            // Blank subtasks are left out; a summary with only blank subtasks gets a zero-length
            // span at its typed start or the project start.
            var children = AllTasks.Cast<Task>().Where(t => t.Parent == summary && !t.IsNull).ToList();
            if (children.Count == 0)
            {
                summary.Start = summary.ConstraintStart ?? ProjectHeader.StartDate;
                summary.Finish = summary.Start;
                summary.Duration = 0;
                return;
            }
            summary.Start = children.Min(t => t.Start);
            summary.Finish = children.Max(t => t.Finish);
            summary.Duration = Calendar.WorkingMinutes(summary.Start, summary.Finish);
            double total = children.Sum(t => (double)t.Duration);
            // Weighted by duration: subtasks of 2 and 6 days at 100% and 0% give 25%; when every
            // duration is zero, the plain average is used.
            summary.PercentComplete = total > 0 ? children.Sum(t => t.PercentComplete * t.Duration) / total : children.Average(t => t.PercentComplete);
        }

        #endregion
    }

    /// <summary>
    /// A task kept on the clipboard: its fields as text and its level below the copied top.
    /// </summary>
    public class TaskCopy
    {
        public int RelativeLevel { get; set; }
        public string Name { get; set; }
        public int Duration { get; set; }
        public double PercentComplete { get; set; }
        public string ResourceNames { get; set; }
        public bool IsNull { get; set; }
    }
}

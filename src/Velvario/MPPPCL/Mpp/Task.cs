/*
 * Holds one task together with its links, its assignments and the state that the grid and the
 * chart draw from. Edits come in through SetField. MPPField.CreateField checks the text first;
 * then the value is stored, the row stops being blank and, unless the caller turns scheduling off,
 * ParentFile.Schedule is called. GetTaskFieldText and GetTaskFieldType give each column's text and
 * type, and assignment rows borrow them through ResourceAssignment. Summary, Milestone and Work
 * are derived on every read rather than stored.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using ArrayList = Velvario.MPPPCL.Support.Collections.ArrayList;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A task of a project. The file's task list is in outline order; a task whose next task has
    /// a deeper OutlineLevel is a summary. A null task is a blank row. Duration and lags are in
    /// working minutes; the file's schedule sets Start and Finish.
    /// </summary>
    public class Task
    {
        public Task(MPPFile file, int uniqueID)
        {
            ParentFile = file;
            UniqueID = uniqueID;
            Metrics = new TaskMetrics();
            // ProgressLineStart is handed this task. Metrics and ProgressLineStart are each made
            // once here and have no setters.
            ProgressLineStart = new ProgressLineStart(this);
        }

        public MPPFile ParentFile { get; set; }
        public int UniqueID { get; set; }
        public int ID { get; set; }
        public string Name { get; set; } = "";
        /// <summary>
        /// New tasks last one working day of 480 minutes.
        /// </summary>
        public int Duration { get; set; } = ProjectCalendar.MinutesPerDay;
        public DateTime Start { get; set; }
        public DateTime Finish { get; set; }
        /// <summary>
        /// A start typed by the user: the task starts no earlier than this.
        /// </summary>
        public DateTime? ConstraintStart { get; set; }
        public double PercentComplete { get; set; }
        public int OutlineLevel { get; set; } = 1;
        public bool IsNull { get; set; }
        public bool Collapsed { get; set; }
        public string Notes { get; set; } = "";
        public string HyperlinkHref { get; set; } = "";
        public bool HasPageBreak { get; set; }

        /// <summary>
        /// The links to this task's predecessors; RelTask is the predecessor.
        /// </summary>
        public List<MPPRelation> PredecessorLinks { get; } = new List<MPPRelation>();
        /// <summary>
        /// The links to this task's successors; RelTask is the successor.
        /// </summary>
        public ArrayList UniqueIDSuccessors { get; } = new ArrayList();
        public ArrayList ResourceAssignments { get; } = new ArrayList();

        public Task Parent { get; internal set; }
        /// <summary>
        /// Only code in this assembly sets Parent and HasChildren. Summary, Milestone and
        /// RefuseOnSummary all read HasChildren.
        /// </summary>
        public bool HasChildren { get; internal set; }
        public MPPBool Summary { get { return new MPPBool(HasChildren); } }
        /// <summary>
        /// A milestone is a real task with no children and zero duration; a blank row is never a
        /// milestone.
        /// </summary>
        public MPPBool Milestone { get { return new MPPBool(!IsNull && !HasChildren && Duration == 0); } }
        public MPPBool HideBar { get; set; } = new MPPBool(false);
        public MPPBool Rollup { get; set; } = new MPPBool(false);
        public MPPBool Recurring { get { return new MPPBool(RecurringTask != null); } }
        public RecurringTask RecurringTask { get; set; }

        public Hashtable Styles { get; } = new Hashtable();
        public Hashtable LinkRow { get; } = new Hashtable();
        public Hashtable LinkColor { get; } = new Hashtable();
        public Hashtable ParentItem { get; } = new Hashtable();
        public TaskMetrics Metrics { get; }
        public ProgressLineStart ProgressLineStart { get; }
        public int DrawStart { get; set; }
        public int DrawFinish { get; set; }
        public MPPPoint DrawOffset { get; set; } = new MPPPoint(0, 0);
        public int DrawHeight { get; set; }
        public int LeftBarTextLength { get; set; } = -1;
        public int RightBarTextLength { get; set; } = -1;
        public float TimelineRow { get; set; }

        public int VisibleUniqueID { get { return UniqueID; } }
        public int VisibleID { get { return ID; } }
        public int VisibleOutlineLevel { get { return OutlineLevel; } }
        public int VisibleOutlineLevelMax { get { return OutlineLevelMax; } }
        public int OutlineLevelMax { get { return ParentFile.MaxOutlineLevel; } }

        public bool IsGroup { get { return false; } }
        public bool IsCreatedByAGroupStyle { get { return false; } }
        public bool IsSubproject { get { return SubPrjInfo != null; } }
        public bool IsSubprojectTask { get; set; }
        public bool IsSubprojectLoaded { get; set; }
        public SubPrjInfo SubPrjInfo { get; set; }

        public string Predecessors
        {
            // Each link is written as MPPRelation.ToString gives it, so two predecessors read, for
            // example, "3,5SS". With no links the text is empty.
            get { return string.Join(MPPRelationList.Separator.ToString(), PredecessorLinks.Select(r => r.ToString())); }
        }

        public string ResourceNames
        {
            get
            {
                // Assignments without a resource are left out, so no empty name appears between
                // separators.
                return string.Join(MPPRelationList.Separator.ToString(), ResourceAssignments.Cast<ResourceAssignment>()
                    .Where(a => a.Resource != null).Select(a => a.Resource.Name));
            }
        }

        public ArrayList ResourceAssignmentsSorted()
        {
            // Builds a new list ordered by resource ID, with assignments that have no resource
            // placed last; the task's own list keeps its order.
            return new ArrayList(ResourceAssignments.Cast<ResourceAssignment>().OrderBy(a => a.Resource == null ? int.MaxValue : a.Resource.ID));
        }

        /// <summary>
        /// Colours the links that leave this task in a view, and starts its bar metrics there.
        /// </summary>
        public void SetLinksColor(MPPFile file, string viewName)
        {
            LinkColor[viewName] = MPPColor.FromRgb(0, 0, 255);
            // The colour is set on every call, but the shape metrics are set only the first time
            // for a given view, so later calls keep whatever has been stored since. A blank row
            // gets no middle shape.
            if (!Metrics.ShapeStart.Contains(viewName))
            {
                Metrics.ShapeStart[viewName] = 0;
                Metrics.ShapeFinish[viewName] = 0;
                Metrics.ShapeMiddle[viewName] = IsNull ? 0 : 1;
            }
        }

        public string GetTaskFieldText(int fieldType, int dateFormat, Lang lang)
        {
            var pattern = ParentFile.DatePattern;
            // As for resources, ID, UniqueID and Indicators are answered before the IsNull test,
            // so they show on blank rows too.
            switch ((MppTask.FieldType)fieldType)
            {
                case MppTask.FieldType.ID: return ID.ToString(CultureInfo.InvariantCulture);
                case MppTask.FieldType.UniqueID: return UniqueID.ToString(CultureInfo.InvariantCulture);
                case MppTask.FieldType.Indicators: return "";
            }
            if (IsNull)
                return "";
            switch ((MppTask.FieldType)fieldType)
            {
                case MppTask.FieldType.Name: return Name;
                case MppTask.FieldType.Duration: return MPPField.FormatDuration(Duration);
                case MppTask.FieldType.Start: return pattern.Format(Start, dateFormat);
                case MppTask.FieldType.Finish: return pattern.Format(Finish, dateFormat);
                // Rounded to a whole percent: 66.7 gives "67%".
                case MppTask.FieldType.PercentComplete: return Math.Round(PercentComplete).ToString(CultureInfo.InvariantCulture) + "%";
                case MppTask.FieldType.Predecessors: return Predecessors;
                case MppTask.FieldType.Successors:
                    // Unlike Predecessors, successors show only the other task's ID, with no type
                    // or lag: links to tasks 4 and 7 give "4,7".
                    return string.Join(MPPRelationList.Separator.ToString(), UniqueIDSuccessors.Cast<MPPRelation>().Select(r => r.RelTask.ID.ToString(CultureInfo.InvariantCulture)));
                case MppTask.FieldType.ResourceNames: return ResourceNames;
                case MppTask.FieldType.Work: return MPPField.FormatWork(Work);
                case MppTask.FieldType.OutlineLevel: return OutlineLevel.ToString(CultureInfo.InvariantCulture);
                case MppTask.FieldType.Milestone: return YesNo(Milestone.Bool, lang);
                case MppTask.FieldType.Summary: return YesNo(Summary.Bool, lang);
                case MppTask.FieldType.Collapsed: return YesNo(Collapsed, lang);
                case MppTask.FieldType.Notes: return Notes;
                case MppTask.FieldType.Hyperlink: return HyperlinkHref;
                default: return "";
            }
        }

        static string YesNo(bool value, Lang lang)
        {
            // Without a Lang, the English words are used.
            return value ? (lang != null ? lang.ValueForKey("kYes") : "Yes") : (lang != null ? lang.ValueForKey("kNo") : "No");
        }

        public Type GetTaskFieldType(int fieldType)
        {
            switch ((MppTask.FieldType)fieldType)
            {
                case MppTask.FieldType.ID:
                case MppTask.FieldType.UniqueID:
                case MppTask.FieldType.OutlineLevel: return typeof(int);
                case MppTask.FieldType.Start:
                case MppTask.FieldType.Finish: return typeof(DateTime);
                case MppTask.FieldType.PercentComplete: return typeof(double);
                case MppTask.FieldType.Milestone:
                case MppTask.FieldType.Summary:
                case MppTask.FieldType.Collapsed: return typeof(bool);
                default: return typeof(string);
            }
        }

        /// <summary>
        /// Work of all assignments, in minutes.
        /// </summary>
        public int Work { get { return ResourceAssignments.Cast<ResourceAssignment>().Sum(a => a.Work); } }

        /// <summary>
        /// Both shorter overloads end in the full one, with schedule true unless it is given.
        /// </summary>
        public void SetField(int fieldType, string value) { SetField(fieldType, value, true); }

        public void SetField(int fieldType, string value, bool schedule) { SetField(fieldType, value, schedule, true, null); }

        /// <summary>
        /// Sets a field from its text. A text that does not read throws a FormatException with
        /// the message to show, and nothing changes. With schedule the project is scheduled again.
        /// </summary>
        public void SetField(int fieldType, string value, bool schedule, bool registerUndo, object context)
        {
            // Checking comes first, and every throw below happens before its field is assigned, so
            // a refused edit changes nothing.
            var field = MPPField.CreateField(ParentFile, ClassType.Task, fieldType, value, true);
            if (!field.correct)
                throw new FormatException(ParentFile.Lang.ValueForKey(field.ErrorKey));
            switch ((MppTask.FieldType)fieldType)
            {
                case MppTask.FieldType.Name:
                    Name = value ?? "";
                    break;
                case MppTask.FieldType.Duration:
                    // Duration, Finish and PercentComplete are refused on a task that has
                    // children.
                    RefuseOnSummary();
                    Duration = (int)field.Value;
                    break;
                case MppTask.FieldType.Start:
                    // A typed start is stored only as a constraint; Start itself is left to the
                    // scheduling that follows.
                    ConstraintStart = (DateTime)field.Value;
                    break;
                case MppTask.FieldType.Finish:
                    RefuseOnSummary();
                    var finish = (DateTime)field.Value;
                    if (finish < Start)
                        throw new FormatException(ParentFile.Lang.ValueForKey("kDate_Error"));
                    // Finish is turned into a duration counted from the current Start: a Start of
                    // Monday 08:00 and a finish of Tuesday 12:00 give 480 + 240 = 720 minutes. The
                    // schedule then sets Finish from that duration.
                    Duration = ParentFile.Calendar.WorkingMinutes(Start, finish);
                    break;
                case MppTask.FieldType.PercentComplete:
                    RefuseOnSummary();
                    PercentComplete = (double)field.Value;
                    break;
                case MppTask.FieldType.Predecessors:
                    // field.Value here holds the relations that CreateField read from the text,
                    // and the file applies them to this task.
                    ParentFile.SetPredecessors(this, (List<MPPRelation>)field.Value);
                    break;
                case MppTask.FieldType.ResourceNames:
                    ParentFile.SetResourceNames(this, value);
                    break;
                case MppTask.FieldType.Collapsed:
                    // Only "true" in any case, or "1", collapses the task; every other text, null
                    // included, expands it.
                    Collapsed = string.Equals(value, "true", StringComparison.OrdinalIgnoreCase) || value == "1";
                    // Collapsed, Notes and Hyperlink return here, so they neither clear IsNull nor
                    // start a new schedule.
                    return;
                case MppTask.FieldType.Notes:
                    Notes = value ?? "";
                    return;
                case MppTask.FieldType.Hyperlink:
                    HyperlinkHref = value ?? "";
                    return;
                default:
                    return;
            }
            // Fields that reach this point turn a blank row into a real task, and the project is
            // then scheduled unless schedule is false.
            IsNull = false;
            if (schedule)
                ParentFile.Schedule();
        }

        void RefuseOnSummary()
        {
            if (HasChildren)
                throw new FormatException(ParentFile.Lang.ValueForKey("kSummary_Error"));
        }

        public override string ToString() { return ID + " " + Name; }
    }
}

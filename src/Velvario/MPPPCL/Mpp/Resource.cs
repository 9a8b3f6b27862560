/*
 * Holds the resources of a project and the assignments that tie each resource to a task. A
 * Resource shows grid cells through GetResourceFieldText and takes edits through SetField, which
 * first has MPPField.CreateField check the typed text and only then stores the value. A resource's
 * Work is the sum of its assignments' Work. A ResourceAssignment keeps no dates of its own: Start,
 * Finish and Work are read from its Task on every call, so they follow the task after each
 * schedule. GetAssignmentFieldText shows the same assignment either under a task row or under a
 * resource row.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using ArrayList = Velvario.MPPPCL.Support.Collections.ArrayList;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A work resource; MaxUnits 1 is 100%. A null resource is a blank row.
    /// </summary>
    public class Resource
    {
        public Resource(MPPFile file, int uniqueID)
        {
            ParentFile = file;
            UniqueID = uniqueID;
            // RollupAssignments is given this resource and is created once here, because the
            // property has no setter.
            RollupAssignments = new RollupAssignments(this);
        }

        public MPPFile ParentFile { get; set; }
        public int UniqueID { get; set; }
        public int ID { get; set; }
        public string Name { get; set; } = "";
        public string Initials { get; set; } = "";
        public string Group { get; set; } = "";
        public double MaxUnits { get; set; } = 1;
        public string Notes { get; set; } = "";
        public string HyperlinkHref { get; set; } = "";
        public bool IsNull { get; set; }
        /// <summary>
        /// A group keeps its own collapse; a plain resource's is CollapsedInResourceUsage, which the
        /// grid writes on collapse and reads back here after a refill.
        /// </summary>
        public bool Collapsed { get { return IsGroup ? mCollapsed : CollapsedInResourceUsage; } set { mCollapsed = value; } }
        bool mCollapsed;
        public bool CollapsedInResourceUsage { get; set; }
        public ArrayList ResourceAssignments { get; } = new ArrayList();
        public RollupAssignments RollupAssignments { get; }
        public Hashtable ParentItem { get; } = new Hashtable();

        public bool IsGroup { get { return false; } }
        public bool IsCreatedByAGroupStyle { get { return false; } }

        /// <summary>
        /// Every resource of this program is a work resource.
        /// </summary>
        public bool IsWork() { return true; }

        /// <summary>
        /// Recomputed from the assignments on every read, so it follows any change to a task's
        /// Duration or an assignment's Units; with no assignments it is 0.
        /// </summary>
        public int Work { get { return ResourceAssignments.Cast<ResourceAssignment>().Sum(a => a.Work); } }

        public string GetResourceFieldText(int fieldType, int dateFormat, Lang lang)
        {
            // ID, UniqueID and Indicators are answered before the IsNull test, so a blank row
            // still shows its numbers.
            switch ((MppResource.FieldType)fieldType)
            {
                case MppResource.FieldType.ID: return ID.ToString(CultureInfo.InvariantCulture);
                case MppResource.FieldType.UniqueID: return UniqueID.ToString(CultureInfo.InvariantCulture);
                case MppResource.FieldType.Indicators: return "";
            }
            if (IsNull)
                return "";
            switch ((MppResource.FieldType)fieldType)
            {
                case MppResource.FieldType.Name: return Name;
                case MppResource.FieldType.Initials: return Initials;
                case MppResource.FieldType.Group: return Group;
                // Shown as a whole percent: MaxUnits 1.5 gives "150%", and 0.333 gives "33%".
                case MppResource.FieldType.MaxUnits: return Math.Round(MaxUnits * 100).ToString(CultureInfo.InvariantCulture) + "%";
                case MppResource.FieldType.Type: return "Work";
                case MppResource.FieldType.Work: return MPPField.FormatWork(Work);
                case MppResource.FieldType.Notes: return Notes;
                case MppResource.FieldType.Hyperlink: return HyperlinkHref;
                default: return "";
            }
        }

        public Type GetResourceFieldType(int fieldType)
        {
            switch ((MppResource.FieldType)fieldType)
            {
                case MppResource.FieldType.ID:
                case MppResource.FieldType.UniqueID: return typeof(int);
                case MppResource.FieldType.MaxUnits: return typeof(double);
                default: return typeof(string);
            }
        }

        /// <summary>
        /// Sets a field from its text; a text that does not read throws a FormatException with
        /// the message to show.
        /// </summary>
        public void SetField(int fieldType, string value)
        {
            // The text is checked before anything is stored, so a failing edit leaves the resource
            // as it was.
            var field = MPPField.CreateField(ParentFile, ClassType.Resource, fieldType, value, true);
            if (!field.correct)
                throw new FormatException(ParentFile.Lang.ValueForKey(field.ErrorKey));
            switch ((MppResource.FieldType)fieldType)
            {
                case MppResource.FieldType.Name:
                    Name = value ?? "";
                    // Initials are filled from the first letter of the name only while they are
                    // still empty: naming a new resource "Anna" gives "A", and later renames leave
                    // the initials alone.
                    if (Initials == "" && Name.Length > 0)
                        Initials = Name.Substring(0, 1);
                    break;
                case MppResource.FieldType.Initials: Initials = value ?? ""; break;
                case MppResource.FieldType.Group: Group = value ?? ""; break;
                // field.Value is a percent, stored here as a fraction: a Value of 150 gives
                // MaxUnits 1.5.
                case MppResource.FieldType.MaxUnits: MaxUnits = (double)field.Value / 100.0; break;
                case MppResource.FieldType.Notes: Notes = value ?? ""; break;
                case MppResource.FieldType.Hyperlink: HyperlinkHref = value ?? ""; break;
                // Any other field number changes nothing, and returning here also leaves IsNull as
                // it was.
                default: return;
            }
            // Setting any handled field turns a blank row into a real resource.
            IsNull = false;
        }

        public override string ToString() { return ID + " " + Name; }
    }

    /// <summary>
    /// A resource's work on a task, spread evenly over the task's working time.
    /// </summary>
    public class ResourceAssignment
    {
        public ResourceAssignment(Task task, Resource resource)
        {
            Task = task;
            Resource = resource;
        }

        public Task Task { get; set; }
        public Resource Resource { get; set; }
        public double Units { get; set; } = 1;
        public MPPFile ParentFile { get { return Task.ParentFile; } }
        public Hashtable ParentItem { get; } = new Hashtable();
        public DateTime Start { get { return Task.Start; } }
        public DateTime Finish { get { return Task.Finish; } }
        /// <summary>
        /// Rounded to whole minutes: a 480-minute task at Units 0.5 gives 240, and at Units 0.333
        /// it gives 160.
        /// </summary>
        public int Work { get { return (int)Math.Round(Task.Duration * Units); } }
        public bool IsUnscheduled { get { return false; } }
        public int DrawStart { get; set; }
        public int DrawFinish { get; set; }
        public MPPPoint DrawOffset { get; set; } = new MPPPoint(0, 0);
        public int DrawHeight { get; set; }

        /// <summary>
        /// Work in minutes between from and to.
        /// </summary>
        public double WorkBetween(DateTime from, DateTime to)
        {
            var calendar = ParentFile.Calendar;
            // The window is first cut to the task's own dates, because the assignment has no work
            // outside them.
            DateTime a = from > Start ? from : Start;
            DateTime b = to < Finish ? to : Finish;
            if (b <= a)
                return 0;
            // Example: for a task running Monday 08:00 to 17:00 and a window from Monday 10:00 to
            // Tuesday, a is 10:00 and b is 17:00. The calendar counts 120 + 240 = 360 minutes, and
            // at Units 1 the result is 360.
            return calendar.WorkingMinutes(a, b) * Units;
        }

        /// <summary>
        /// A field of the assignment, for a row that shows it under a task (classType Task) or
        /// under a resource (classType Resource); field numbers are those of that row's table.
        /// </summary>
        public string GetAssignmentFieldText(int fieldType, ResourceAssignment assignment, ClassType classType, int dateFormat, Lang lang)
        {
            // Under a resource row the assignment stands for a task. Name shows the task's name
            // and Work shows this assignment's share, while any other field number is passed
            // unchanged to the task's GetTaskFieldText.
            if (classType == ClassType.Resource)
            {
                switch ((MppResource.FieldType)fieldType)
                {
                    case MppResource.FieldType.ID: return "";
                    case MppResource.FieldType.Name: return Task.Name;
                    case MppResource.FieldType.Work: return MPPField.FormatWork(Work);
                    case MppResource.FieldType.Indicators: return "";
                }
                return Task.GetTaskFieldText(fieldType, dateFormat, lang);
            }
            // Under a task row the assignment stands for a resource. Name shows the resource's
            // name, or nothing if there is none, and Start and Finish are the task's own.
            switch ((MppTask.FieldType)fieldType)
            {
                case MppTask.FieldType.ID: return "";
                case MppTask.FieldType.Name: return Resource != null ? Resource.Name : "";
                case MppTask.FieldType.Work: return MPPField.FormatWork(Work);
                case MppTask.FieldType.Start:
                case MppTask.FieldType.Finish: return Task.GetTaskFieldText(fieldType, dateFormat, lang);
                default: return "";
            }
        }

        public Type GetAssignmentFieldType(int fieldType, ClassType classType)
        {
            // Follows the row kind: under a resource row it gives the task's field type, under a
            // task row the resource's, and string when no resource is set.
            return classType == ClassType.Resource ? Task.GetTaskFieldType(fieldType) : Resource != null ? Resource.GetResourceFieldType(fieldType) : typeof(string);
        }
    }
}

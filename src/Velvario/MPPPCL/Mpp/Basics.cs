using System;
using System.Collections;
using System.Collections.Generic;
using Velvario.MPPPCL.Support.Collections;
using ArrayList = Velvario.MPPPCL.Support.Collections.ArrayList;

namespace Velvario.MPPPCL.Mpp
{
    public class MPPBool
    {
        public bool Bool { get; set; }

        public MPPBool(bool value) { Bool = value; }

        public static explicit operator bool(MPPBool b) { return b != null && b.Bool; }
    }

    /// <summary>
    /// A colour as one ARGB value.
    /// </summary>
    public class MPPColor
    {
        public int Argb { get; set; }

        public MPPColor(int argb) { Argb = argb; }

        public static MPPColor FromRgb(int red, int green, int blue) { return new MPPColor(unchecked((int)0xFF000000) | red << 16 | green << 8 | blue); }
    }

    public class MPPFont
    {
        public string Name { get; set; } = "Arial";
        public float Size { get; set; } = 8;
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
    }

    public class MPPPoint
    {
        public int X { get; set; }
        public int Y { get; set; }

        public MPPPoint(int x, int y) { X = x; Y = y; }
    }

    public class MPPPointF
    {
        public float X { get; set; }
        public float Y { get; set; }

        public MPPPointF(float x, float y) { X = x; Y = y; }
    }

    public class MPPDate
    {
        public MPPDate(DateTime date) { Date = date; }

        public DateTime Date { get; }
        public long Ticks { get { return Date.Ticks; } }
    }

    /// <summary>
    /// An item's layout in one view: its row height in lines and its own bar styles.
    /// </summary>
    public class Format
    {
        public int Rows { get; set; }
        public ArrayList BarStyles { get; set; } = new ArrayList();
    }

    public class TextStyle
    {
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public string FontName { get; set; } = "Arial";
        public int FontSize { get; set; } = 8;
        public MPPColor CellColor { get; set; } = MPPColor.FromRgb(0, 0, 0);

        public MPPFont CellFont
        {
            get { return new MPPFont { Name = FontName, Size = FontSize, Bold = Bold, Italic = Italic, Underline = Underline }; }
        }
    }

    /// <summary>
    /// The text style of an item or of one of its cells; isStyleUnset marks a selection whose
    /// items differ in bold or italic.
    /// </summary>
    public class TextStyleEx
    {
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
        public bool isStyleUnset { get; set; }

        public TextStyleEx() { }

        public TextStyleEx(TextStyleEx other)
        {
            Bold = other.Bold;
            Italic = other.Italic;
            Underline = other.Underline;
            isStyleUnset = other.isStyleUnset;
        }

        public void SetStyle(bool unset) { isStyleUnset = unset; }

        public void Set(TextStyleFields field, bool value)
        {
            if (field == TextStyleFields.Bold) Bold = value;
            else if (field == TextStyleFields.Italic) Italic = value;
            else Underline = value;
        }
    }

    /// <summary>
    /// One kind of gridline: Type 0 draws none, 1 solid, 2 dotted, 3 dashed; Color indexes the
    /// palette of ScreenGantt, -1 takes the view's ColorRGB. S* apply to every SInterval-th line.
    /// </summary>
    public class GridlineFormat
    {
        public GridlineFormat(int type, int color) { Type = type; Color = color; }

        public int Type { get; set; }
        public int Color { get; set; }
        public int SInterval { get; set; }
        public int SType { get; set; }
        public int SColor { get; set; }
    }

    public class GanttGridlines
    {
        public int ColorRGB { get; set; } = 0xC0C0C0;
        public GridlineFormat TitleVertical { get; set; } = new GridlineFormat(1, -1);
        public GridlineFormat TitleHorizontal { get; set; } = new GridlineFormat(1, -1);
        public GridlineFormat GanttRows { get; set; } = new GridlineFormat(0, -1);
        public GridlineFormat BarRows { get; set; } = new GridlineFormat(0, -1);
        public GridlineFormat SheetRows { get; set; } = new GridlineFormat(1, -1);
        public GridlineFormat SheetColumns { get; set; } = new GridlineFormat(1, -1);
        public GridlineFormat PageBreaks { get; set; } = new GridlineFormat(0, -1);
    }

    public class GanttLayout
    {
        public int BarHeight { get; set; } = 12;
        /// <summary>
        /// 255 takes the date format of the options.
        /// </summary>
        public int DateFormatType { get; set; } = 255;
        public bool RoundBars { get; set; }
        public LinkTypeEnum LinkType { get; set; } = LinkTypeEnum.LFName;
        public bool ShowDrawings { get; set; } = true;
    }

    public class TeamPlannerLayout
    {
        public int BarHeightTeamPlanner { get; set; } = 20;
    }

    public class Group
    {
        public string Name { get; set; } = "No Group";
        public string EnglishName { get; set; } = "No Group";
        public bool IsNoGroup { get { return EnglishName == "No Group"; } }
    }

    /// <summary>
    /// A view's filter: every row is a condition on one field; an empty filter passes all.
    /// </summary>
    public class Filter
    {
        public ArrayList Rows { get; set; } = new ArrayList();

        public class Row
        {
            public int FieldID { get; set; }
            public string Value { get; set; }
        }

        public bool Passes(Resource resource)
        {
            foreach (Row row in Rows)
                if (resource.GetResourceFieldText(row.FieldID, 0, null) != row.Value)
                    return false;
            return true;
        }

        public bool Passes(Task task)
        {
            foreach (Row row in Rows)
                if (task.GetTaskFieldText(row.FieldID, 0, null) != row.Value)
                    return false;
            return true;
        }
    }

    public class ProgressLines
    {
        public int? ProgressLinesRelationTo { get; set; } = 0;
        public ArrayList ProgressLineDates { get; set; } = new ArrayList();
    }

    /// <summary>
    /// Where a task's progress line meets it: its row span and the point on its bar.
    /// </summary>
    public class ProgressLineStart
    {
        readonly Task task;

        public ProgressLineStart(Task task) { this.task = task; }

        public bool TaskVisible { get; set; }
        public float Top { get; set; }
        public float Bottom { get; set; }
        public MPPPointF Middle { get; set; }

        /// <summary>
        /// The date the line meets: the task's progress point, relative to its start.
        /// </summary>
        public MPPDate Start(int relationTo) { return new MPPDate(task.Start); }

        /// <summary>
        /// Days from Start to the progress point; NaN for a task with no bar.
        /// </summary>
        public double MetricStart(int relationTo)
        {
            if (task.IsNull || task.Milestone.Bool)
                return double.NaN;
            return -(task.Finish - task.Start).TotalDays * task.PercentComplete / 100.0;
        }
    }

    /// <summary>
    /// Drawing metrics of a task: Start offsets the bar in days; the Shape tables hold, per view,
    /// how many 6-pixel steps the bar's start and finish shapes reach out and whether it has a
    /// middle bar, which the links go around.
    /// </summary>
    public class TaskMetrics
    {
        public float Start { get; set; }
        public Hashtable ShapeStart { get; } = new Hashtable();
        public Hashtable ShapeFinish { get; } = new Hashtable();
        public Hashtable ShapeMiddle { get; } = new Hashtable();
    }

    /// <summary>
    /// A shape drawn on the chart, at a date and height or beside a task's bar.
    /// </summary>
    public class Drawing
    {
        public int ZOrder { get; set; }
        public bool AttachedToTimescale { get; set; } = true;
        public DateTime Pos_Date_Tml { get; set; }
        public float Pos_V_Tml { get; set; }
        public int Pos_ID_Task { get; set; }
        public int AttachmentPoint { get; set; } = 1;
        public float Pos_H_Task { get; set; }
        public float Pos_V_Task { get; set; }
        public float Width { get; set; } = 40;
        public float Height { get; set; } = 20;
        public string Text { get; set; } = "";
    }

    public class ProjectHeader
    {
        public DateTime StartDate { get; set; }
        public DateTime FinishDate { get; set; }
        public DateTime SavedStartDate { get; set; }
        public string Title { get; set; } = "Project1";
        /// <summary>
        /// 0 Sunday, 1 Monday, as DayOfWeek.
        /// </summary>
        public int WeekStartDay { get; set; }
        public bool ShowProjectSummaryTask { get; set; }
        public bool IndentName { get; set; } = true;
        public bool ShowOutlineSymbol { get; set; } = true;
    }

    public class DateTimeSettings
    {
        public DateTime DefaultStartTimeAsDate { get; set; } = new DateTime(1, 1, 1, 8, 0, 0);
        public DateTime DefaultEndTimeAsDate { get; set; } = new DateTime(1, 1, 1, 17, 0, 0);
    }

    /// <summary>
    /// Date display options: Default is the MPPDatePattern format used where a view sets none.
    /// </summary>
    public class OptionsViewDate
    {
        public int Default { get; set; }
    }

    public class RiskManagement
    {
        public bool Enabled { get; set; }
        public int RiskFieldId { get; set; } = 65535;
    }

    /// <summary>
    /// Filters applied from the outline tree, by field.
    /// </summary>
    public class TreeFilterInstances
    {
        public HashSet<int> ActiveFields { get; } = new HashSet<int>();

        public bool IsFilterOn(int fieldType) { return ActiveFields.Contains(fieldType); }
    }

    /// <summary>
    /// What the user expanded and collapsed, newest last, as (UniqueID, expanded).
    /// </summary>
    public class UserActivityHistory
    {
        public List<KeyValuePair<int, bool>> Activities { get; } = new List<KeyValuePair<int, bool>>();

        public void AddCollapseTaskActivity(int uniqueID) { Activities.Add(new KeyValuePair<int, bool>(uniqueID, false)); }
        public void AddExpandTaskActivity(int uniqueID) { Activities.Add(new KeyValuePair<int, bool>(uniqueID, true)); }
    }

    public class SubPrjInfo
    {
        public string BrowsePath { get; set; }
    }

    /// <summary>
    /// The pattern of a recurring task: Count occurrences, every Interval days.
    /// </summary>
    public class RecurringTask
    {
        public int Count { get; set; }
        public int Interval { get; set; } = 1;
    }

    public class GraphicalIndicators
    {
    }

    public class CustomField
    {
        public GraphicalIndicators Indicators { get; set; }
    }

    /// <summary>
    /// A field's title in a file, possibly renamed by the user.
    /// </summary>
    public class ColumnTitle
    {
        public string Name { get; set; }
        public string CustomName { get; set; }
        public bool HasCustom { get { return !string.IsNullOrEmpty(CustomName); } }
    }

    public class BarStyleGanttChart
    {
        public int Bar_Left { get; set; }
        public int Bar_Right { get; set; }
        public int Bar_Top { get; set; }
        public int Bar_Bottom { get; set; }
        public int Bar_Inside { get; set; }
    }

    public class BarStyleGanttChartEx : BarStyleGanttChart
    {
    }

    /// <summary>
    /// How many chart rows a resource's assignments take.
    /// </summary>
    public class RollupAssignments
    {
        readonly Resource resource;

        public RollupAssignments(Resource resource) { this.resource = resource; }

        public int RowsScheduled
        {
            get
            {
                int n = 0;
                foreach (ResourceAssignment a in resource.ResourceAssignments)
                    if (!a.IsUnscheduled) n++;
                return n;
            }
        }
        public int RowsUnscheduled { get { return resource.ResourceAssignments.Count - RowsScheduled; } }
        public int Rows { get { return Math.Max(1, RowsScheduled); } }
    }

    public class SortFunctions
    {
        readonly ClassType type;
        readonly MPPFile file;

        public SortFunctions(ClassType type, MPPFile file)
        {
            this.type = type;
            this.file = file;
        }

        /// <summary>
        /// Unassigned assignments in the order of their tasks' IDs.
        /// </summary>
        public ArrayList SortUnassignedAssignments(ViewData view, ArrayList assignments)
        {
            var list = new List<ResourceAssignment>();
            foreach (ResourceAssignment a in assignments) list.Add(a);
            list.Sort((a, b) => a.Task.ID.CompareTo(b.Task.ID));
            return new ArrayList(list);
        }
    }
}

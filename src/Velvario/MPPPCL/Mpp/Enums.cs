namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// The kind of item a view lists or a field belongs to; names that the code writes for the
    /// same kind are aliases.
    /// </summary>
    public enum ClassType
    {
        Unknown = 0, UNDEFINED = Unknown,
        Task = 1, tsk = Task, Tasks = Task,
        Resource = 2,
        Assignment = 3,
        Dependencies = 4
    }

    /// <summary>
    /// The kind of screen a view is shown on; names that the code writes for one screen are
    /// aliases of one value (Project: the project's task screen, the Gantt Chart).
    /// </summary>
    public enum ScreenTypes
    {
        Unknown = 0,
        Gantt = 1, GanttChart = Gantt, GanttChartScreen = Gantt, Project = Gantt,
        TaskUsage = 2,
        TeamPlanner = 3,
        AssignmentSplit = 4,
        TaskForm = 5,
        NetworkDiagram = 6, Network_Diagram = NetworkDiagram, STNetwork = NetworkDiagram,
        ResourceInOut = 7,
        Calendar = 8, STCalendar = Calendar,
        InfoSheet = 9, TimelineScreen = InfoSheet,
        ResourceUsage = 10,
        Resources = 11,
        Risk = 12, RisksScreen = Risk,
        TimephasedWork = 13,
        TimephasedCost = 14,
        Work2 = 16,
        STTimevector = 17,
        ProjectOutlineScreen = 18,
        ResourceSheet = 19,
        TaskSheet = 20,
        Form = 21,
        LogicalScreen = 22
    }

    public enum RelationEnum { FinishToFinish = 0, FinishToStart = 1, StartToFinish = 2, StartToStart = 3 }

    /// <summary>
    /// How links are drawn: not at all, or with the successor entered from the side.
    /// </summary>
    public enum LinkTypeEnum { None = 0, LFName = 1 }

    /// <summary>
    /// The label of a timescale tier; ScheduleFinish counts units from the project's start.
    /// </summary>
    public enum TimescaleLabelTypes
    {
        MonthYear = 0, MonthShortYear = 1, MonthShort = 2, WeekStart = 3, DayOfMonth = 4,
        DayInitial = 5, DayShort = 6, Year = 7, Quarter = 8, Hour = 9, ScheduleFinish = 10
    }

    /// <summary>
    /// Timescale units, smallest first: Gantt snaps bar ends for units up to Days.
    /// </summary>
    public enum TimescaleUnits { Minutes = 0, Hours = 1, Days = 2, Weeks = 3, ThirdsOfMonths = 4, Months = 5, Quarters = 6, HalfYears = 7, Years = 8 }

    public enum TextStyleFields { Bold = 0, Italic = 1, Underline = 2 }

    public static class MppTask
    {
        /// <summary>
        /// Task field numbers.
        /// </summary>
        public enum FieldType
        {
            Work = 0, Name = 14, OutlineLevel = 21, UniqueID = 22, ID = 23, PercentComplete = 32,
            Start = 35, Finish = 36, Milestone = 38, Duration = 40, Predecessors = 47, Successors = 48,
            ResourceNames = 52, Notes = 94, Hyperlink = 97, Summary = 120, Indicators = 205, Collapsed = 28673
        }
    }

    public static class MppResource
    {
        /// <summary>
        /// Resource field numbers.
        /// </summary>
        public enum FieldType
        {
            ID = 0, Name = 1, Initials = 2, Group = 3, MaxUnits = 4, Type = 6, Work = 13,
            UniqueID = 15, Notes = 28, Hyperlink = 31, Indicators = 86
        }
    }
}

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// One tier of a timescale: its unit (TimescaleUnits), how many units a cell spans, the label
    /// (TimescaleLabelTypes) and its alignment (a StringAlignment value).
    /// </summary>
    public class TimescaleTier
    {
        public TimescaleTier(TimescaleUnits units, TimescaleLabelTypes label, int align)
        {
            Units = (int)units;
            Label = (int)label;
            Align = align;
        }

        public int Units { get; set; }
        public int Count { get; set; } = 1;
        public int Align { get; set; }
        public int Label { get; set; }
        public bool TickLines { get; set; } = true;
    }

    /// <summary>
    /// A view's timescale: up to three tiers of TierHeight pixels each, the top tier uppermost.
    /// Show is the number of tiers shown (the bottom tier, then the middle, then the top).
    /// </summary>
    public class Timescale
    {
        public const int TierHeight = 17;
        public const int GANTT_DEFAULT_SIZE = 20;
        public const int USAGE_DEFAULT_SIZE = 36;

        public TimescaleTier TopTier { get; set; } = new TimescaleTier(TimescaleUnits.Months, TimescaleLabelTypes.MonthYear, 1);
        public TimescaleTier MiddleTier { get; set; } = new TimescaleTier(TimescaleUnits.Weeks, TimescaleLabelTypes.WeekStart, 0);
        public TimescaleTier BottomTier { get; set; } = new TimescaleTier(TimescaleUnits.Days, TimescaleLabelTypes.DayInitial, 1);

        public int Show { get; set; } = 3;
        public bool ShowTopTier { get { return Show >= 3; } }
        public bool ShowMiddleTier { get { return Show >= 2; } }
        public bool ShowBottomTier { get { return true; } }

        public int Height { get { return TierHeight * Show; } }
        public int TopTopTier { get { return 0; } }
        public int BottomTopTier { get { return ShowTopTier ? TierHeight : 0; } }
        public int TopMiddleTier { get { return BottomTopTier; } }
        public int BottomMiddleTier { get { return TopMiddleTier + (ShowMiddleTier ? TierHeight : 0); } }
        public int TopBottomTier { get { return BottomMiddleTier; } }
        public int BottomBottomTier { get { return TopBottomTier + TierHeight; } }

        /// <summary>
        /// Width of a bottom-tier cell in percent.
        /// </summary>
        public int Size { get; set; } = 100;
        /// <summary>
        /// The narrowest a bottom-tier cell is drawn at 100%, in pixels.
        /// </summary>
        public int MinSize { get; set; } = GANTT_DEFAULT_SIZE;
        public bool Same { get { return BottomTier.Units == MiddleTier.Units && BottomTier.Count == MiddleTier.Count; } }

        /// <summary>
        /// 0 day of week the weeks start on, as DayOfWeek.
        /// </summary>
        public int WeekStart { get; set; }
        public int TopYearStartMonth { get; set; } = 1;
        public int MiddleYearStartMonth { get; set; } = 1;
        public int BottomYearStartMonth { get; set; } = 1;
        public bool ScaleSeparator { get; set; } = true;
        /// <summary>
        /// 0 shades nonworking time behind the bars, 1 in front of them, 2 not at all.
        /// </summary>
        public int Draw { get; set; }
    }
}

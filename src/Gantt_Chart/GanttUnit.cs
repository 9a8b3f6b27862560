using System;
using Velvario.MPPPCL.Mpp;

namespace AlveTra.Gantt_Chart
{
    /// <summary>
    /// Arithmetic of timescale units (TimescaleUnits) and their width on the chart.
    /// </summary>
    public static class GanttUnit
    {
        /// <summary>
        /// Width in pixels at 100% of one bottom-tier unit, before the timescale's size.
        /// </summary>
        static float BaseWidth(int units)
        {
            switch ((TimescaleUnits)units)
            {
                case TimescaleUnits.Minutes: return 24;
                case TimescaleUnits.Hours: return 30;
                case TimescaleUnits.Days: return 20;
                case TimescaleUnits.Weeks: return 80;
                case TimescaleUnits.ThirdsOfMonths: return 40;
                default: return 60;
            }
        }

        /// <summary>
        /// Days in one unit; months, quarters and years by their mean length.
        /// </summary>
        public static double Days(int units)
        {
            switch ((TimescaleUnits)units)
            {
                case TimescaleUnits.Minutes: return 1.0 / 1440;
                case TimescaleUnits.Hours: return 1.0 / 24;
                case TimescaleUnits.Days: return 1;
                case TimescaleUnits.Weeks: return 7;
                case TimescaleUnits.ThirdsOfMonths: return 365.25 / 36;
                case TimescaleUnits.Months: return 365.25 / 12;
                case TimescaleUnits.Quarters: return 365.25 / 4;
                case TimescaleUnits.HalfYears: return 365.25 / 2;
                default: return 365.25;
            }
        }

        /// <summary>
        /// The date plus count units (count may be negative).
        /// </summary>
        public static DateTime AddUnit(DateTime date, int units, int count)
        {
            switch ((TimescaleUnits)units)
            {
                case TimescaleUnits.Minutes: return date.AddMinutes(count);
                case TimescaleUnits.Hours: return date.AddHours(count);
                case TimescaleUnits.Days: return date.AddDays(count);
                case TimescaleUnits.Weeks: return date.AddDays(7 * count);
                case TimescaleUnits.ThirdsOfMonths:
                    for (; count > 0; count--)
                        date = date.Day < 11 ? date.AddDays(11 - date.Day) : date.Day < 21 ? date.AddDays(21 - date.Day) : date.AddDays(1 - date.Day).AddMonths(1);
                    for (; count < 0; count++)
                        date = date.Day > 21 ? date.AddDays(21 - date.Day) : date.Day > 11 ? date.AddDays(11 - date.Day) : date.Day > 1 ? date.AddDays(1 - date.Day) : date.AddMonths(-1).AddDays(20);
                    return date;
                case TimescaleUnits.Months: return date.AddMonths(count);
                case TimescaleUnits.Quarters: return date.AddMonths(3 * count);
                case TimescaleUnits.HalfYears: return date.AddMonths(6 * count);
                default: return date.AddYears(count);
            }
        }

        /// <summary>
        /// The start of the unit holding date: weeks start on weekStart (a DayOfWeek), quarters,
        /// half years and years count from yearStartMonth.
        /// </summary>
        public static DateTime SetStart(DateTime date, int units, int yearStartMonth, int weekStart)
        {
            if (yearStartMonth < 1 || yearStartMonth > 12)
                yearStartMonth = 1;
            switch ((TimescaleUnits)units)
            {
                case TimescaleUnits.Minutes: return new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0);
                case TimescaleUnits.Hours: return new DateTime(date.Year, date.Month, date.Day, date.Hour, 0, 0);
                case TimescaleUnits.Days: return date.Date;
                case TimescaleUnits.Weeks: return date.Date.AddDays(-(((int)date.DayOfWeek - weekStart + 7) % 7));
                case TimescaleUnits.ThirdsOfMonths: return new DateTime(date.Year, date.Month, date.Day < 11 ? 1 : date.Day < 21 ? 11 : 21);
                case TimescaleUnits.Months: return new DateTime(date.Year, date.Month, 1);
                default:
                    int span = (TimescaleUnits)units == TimescaleUnits.Quarters ? 3 : (TimescaleUnits)units == TimescaleUnits.HalfYears ? 6 : 12;
                    int monthsIntoYear = (date.Month - yearStartMonth + 12) % 12;
                    return new DateTime(date.Year, date.Month, 1).AddMonths(-(monthsIntoYear % span));
            }
        }

        /// <summary>
        /// The start of the bottom-tier cell that lies cells cells after the one holding date.
        /// </summary>
        public static DateTime CellStart(Timescale timescale, DateTime date, int cells)
        {
            var tier = timescale.BottomTier;
            var start = SetStartCount(date, tier.Units, timescale.BottomYearStartMonth, timescale.WeekStart, tier.Count);
            return AddUnit(start, tier.Units, cells * tier.Count);
        }

        public static DateTime SetStartCount(DateTime date, int units, int yearStartMonth, int weekStart, int count)
        {
            return SetStart(date, units, yearStartMonth, weekStart);
        }

        /// <summary>
        /// The first boundary of count-unit steps from start that is at or after finish.
        /// </summary>
        public static DateTime SetFinishCount(DateTime start, DateTime finish, int units, int yearStartMonth, int weekStart, int count)
        {
            count = Math.Max(1, count);
            DateTime d = start;
            while (d < finish)
                d = AddUnit(d, units, count);
            return d;
        }

        /// <summary>
        /// Whole steps of count units from a to b, negative when b is before a.
        /// </summary>
        public static int UnitsDifCount(DateTime a, DateTime b, int units, int count)
        {
            count = Math.Max(1, count);
            int n = (int)Math.Floor((b - a).TotalDays / (Days(units) * count));
            while (AddUnit(a, units, n * count) > b) n--;
            while (AddUnit(a, units, (n + 1) * count) <= b) n++;
            return n;
        }

        /// <summary>
        /// Width in pixels of one bottom-tier cell at the zoom (percent).
        /// </summary>
        public static float GetUnitSize(Timescale timescale, MPPDatePattern pattern, int zoom)
        {
            float width = Math.Max(BaseWidth(timescale.BottomTier.Units), timescale.MinSize);
            return width * timescale.Size / 100f * zoom / 100f;
        }

        /// <summary>
        /// The given width when useGiven, else the width at the zoom.
        /// </summary>
        public static float GetUnitSize(Timescale timescale, MPPDatePattern pattern, int zoom, bool useGiven, int given)
        {
            return useGiven ? given : GetUnitSize(timescale, pattern, zoom);
        }

        /// <summary>
        /// Pixels per day of a timescale whose bottom cells are count units wide.
        /// </summary>
        public static float GetStep(Timescale timescale, MPPDatePattern pattern, int units, int size, int count, bool same, int zoom)
        {
            return (float)(GetUnitSize(timescale, pattern, zoom) / (Days(units) * Math.Max(1, count)));
        }
    }
}

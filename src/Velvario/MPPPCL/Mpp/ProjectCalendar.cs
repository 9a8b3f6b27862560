using System;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// The standard calendar: Monday to Friday, 08:00-12:00 and 13:00-17:00. Durations and lags are
    /// kept in working minutes.
    /// </summary>
    public class ProjectCalendar
    {
        public const int MinutesPerDay = 480;
        public const int MinutesPerWeek = 2400;
        public const int MinutesPerMonth = 9600;

        static readonly TimeSpan[][] Periods =
        {
            new[] { TimeSpan.FromHours(8), TimeSpan.FromHours(12) },
            new[] { TimeSpan.FromHours(13), TimeSpan.FromHours(17) }
        };

        public bool IsWorkingDay(DateTime date)
        {
            return date.DayOfWeek != DayOfWeek.Saturday && date.DayOfWeek != DayOfWeek.Sunday;
        }

        /// <summary>
        /// The first working moment at or after t.
        /// </summary>
        public DateTime NextWorkingTime(DateTime t)
        {
            for (DateTime day = t.Date; ; day = day.AddDays(1))
            {
                if (!IsWorkingDay(day))
                    continue;
                foreach (var p in Periods)
                {
                    if (t < day + p[1])
                        return t > day + p[0] ? t : day + p[0];
                }
            }
        }

        /// <summary>
        /// The last working moment at or before t: the end of a period is kept.
        /// </summary>
        public DateTime PreviousWorkingTime(DateTime t)
        {
            for (DateTime day = t.Date; ; day = day.AddDays(-1))
            {
                if (!IsWorkingDay(day))
                    continue;
                for (int i = Periods.Length - 1; i >= 0; i--)
                {
                    var p = Periods[i];
                    if (t > day + p[0])
                        return t < day + p[1] ? t : day + p[1];
                }
            }
        }

        /// <summary>
        /// Moves minutes of working time from t, forward or back. A forward move that ends
        /// exactly at the end of a working period stays there.
        /// </summary>
        public DateTime Add(DateTime t, int minutes)
        {
            if (minutes < 0)
                return Subtract(t, -minutes);
            if (minutes == 0)
                return t;
            for (DateTime day = t.Date; ; day = day.AddDays(1))
            {
                if (!IsWorkingDay(day))
                    continue;
                foreach (var p in Periods)
                {
                    DateTime from = t > day + p[0] ? t : day + p[0];
                    DateTime to = day + p[1];
                    if (from >= to)
                        continue;
                    int available = (int)(to - from).TotalMinutes;
                    if (minutes <= available)
                        return from.AddMinutes(minutes);
                    minutes -= available;
                }
            }
        }

        DateTime Subtract(DateTime t, int minutes)
        {
            for (DateTime day = t.Date; ; day = day.AddDays(-1))
            {
                if (!IsWorkingDay(day))
                    continue;
                for (int i = Periods.Length - 1; i >= 0; i--)
                {
                    var p = Periods[i];
                    DateTime to = t < day + p[1] ? t : day + p[1];
                    DateTime from = day + p[0];
                    if (to <= from)
                        continue;
                    int available = (int)(to - from).TotalMinutes;
                    if (minutes <= available)
                        return to.AddMinutes(-minutes);
                    minutes -= available;
                }
            }
        }

        /// <summary>
        /// Working minutes between two moments; negative when finish is before start.
        /// </summary>
        public int WorkingMinutes(DateTime start, DateTime finish)
        {
            if (finish < start)
                return -WorkingMinutes(finish, start);
            int total = 0;
            for (DateTime day = start.Date; day <= finish; day = day.AddDays(1))
            {
                if (!IsWorkingDay(day))
                    continue;
                foreach (var p in Periods)
                {
                    DateTime from = start > day + p[0] ? start : day + p[0];
                    DateTime to = finish < day + p[1] ? finish : day + p[1];
                    if (to > from)
                        total += (int)(to - from).TotalMinutes;
                }
            }
            return total;
        }
    }
}

using System;
using System.Globalization;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// Date texts: the date formats of fields (by number) and the labels of timescale tiers.
    /// </summary>
    public class MPPDatePattern
    {
        public static readonly CultureInfo Culture = CultureInfo.GetCultureInfo("en-US");

        static readonly string[] Formats = { "ddd M/d/yy", "M/d/yy h:mm tt", "M/d/yy", "MMM d", "d MMMM yyyy" };

        public string Format(DateTime date, int dateFormat)
        {
            if (dateFormat < 0 || dateFormat >= Formats.Length)
                dateFormat = 0;
            return date.ToString(Formats[dateFormat], Culture);
        }

        /// <summary>
        /// Reads a date as the formats write it, with or without a leading day name; a date
        /// without a time gets defaultTime.
        /// </summary>
        public bool TryParse(string text, TimeSpan defaultTime, out DateTime date)
        {
            text = (text ?? "").Trim();
            int space = text.IndexOf(' ');
            if (space > 0 && char.IsLetter(text[0]) && text.IndexOf('/') > space)
                text = text.Substring(space + 1);
            if (!DateTime.TryParse(text, Culture, DateTimeStyles.AllowWhiteSpaces, out date))
                return false;
            if (date.TimeOfDay == TimeSpan.Zero && text.IndexOf(':') < 0)
                date = date.Date + defaultTime;
            return true;
        }

        /// <summary>
        /// The label of a timescale cell that starts at date; ScheduleFinish numbers the cells
        /// from start.
        /// </summary>
        public string GetTimescaleText(int label, DateTime date, DateTime start, DateTime finish)
        {
            switch ((TimescaleLabelTypes)label)
            {
                case TimescaleLabelTypes.MonthYear: return date.ToString("MMMM yyyy", Culture);
                case TimescaleLabelTypes.MonthShortYear: return date.ToString("MMM \\'yy", Culture);
                case TimescaleLabelTypes.MonthShort: return date.ToString("MMM", Culture);
                case TimescaleLabelTypes.WeekStart: return date.ToString("MMM d, \\'yy", Culture);
                case TimescaleLabelTypes.DayOfMonth: return date.Day.ToString(Culture);
                case TimescaleLabelTypes.DayInitial: return date.ToString("ddd", Culture).Substring(0, 1);
                case TimescaleLabelTypes.DayShort: return date.ToString("ddd d", Culture);
                case TimescaleLabelTypes.Year: return date.Year.ToString(Culture);
                case TimescaleLabelTypes.Quarter: return "Qtr " + ((date.Month - 1) / 3 + 1) + ", " + date.Year;
                case TimescaleLabelTypes.Hour: return date.ToString("h tt", Culture);
                case TimescaleLabelTypes.ScheduleFinish: return "Day " + ((int)Math.Floor((date.Date - start.Date).TotalDays) + 1);
                default: return date.ToString("d", Culture);
            }
        }
    }
}

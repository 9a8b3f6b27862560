/*
 * Turns text typed into a field into a typed value and an error key, and writes durations and work
 * back as text. CreateField builds the field and runs Read once. Read picks a reader by class type
 * and field number: task durations go through TryParseDuration, and task starts and finishes
 * through the file's MPPDatePattern with the file's default start or end time. Predecessors go
 * through MPPFile.TryParsePredecessors, and percentages and resource maximum units through
 * invariant-culture number parsing. Any other field keeps its text as Value and reads as correct.
 * FormatDuration turns the minutes TryParseDuration yields back into words.
 */
using System;
using System.Globalization;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A field value read from its text: Value holds working minutes for a duration, a DateTime
    /// for a date, a number, or the text itself; correct is false when the text does not read.
    /// </summary>
    public class MPPField
    {
        public MPPFile File { get; private set; }
        public ClassType ClassType { get; private set; }
        public int FieldType { get; private set; }
        public string Text { get; private set; }
        public object Value { get; private set; }
        public bool correct { get; private set; }
        public string ErrorKey { get; private set; }

        /// <summary>
        /// Null text becomes empty, so Read never sees null; file must be set for task date and
        /// predecessor fields, since Read reaches into it.
        /// </summary>
        public static MPPField CreateField(MPPFile file, ClassType classType, int fieldType, string text, bool userInput)
        {
            var field = new MPPField { File = file, ClassType = classType, FieldType = fieldType, Text = text ?? "", correct = true };
            field.Read();
            return field;
        }

        void Read()
        {
            // Value starts as the text and ok as true, so fields without a reader below keep their
            // text and get no error key.
            object value = Text;
            bool ok = true;
            string key = null;
            if (ClassType == ClassType.Task)
            {
                switch ((MppTask.FieldType)FieldType)
                {
                    case MppTask.FieldType.Duration:
                        int minutes;
                        // On failure TryParseDuration leaves minutes at 0, so Value becomes 0
                        // rather than the text.
                        ok = TryParseDuration(Text, out minutes);
                        value = minutes;
                        key = "kDuration_Error";
                        break;
                    case MppTask.FieldType.Start:
                    case MppTask.FieldType.Finish:
                        DateTime date;
                        var settings = File.DateTimeSettings;
                        // A typed date with no time takes the default start time for Start and the
                        // default end time for Finish.
                        var time = (MppTask.FieldType)FieldType == MppTask.FieldType.Start ? settings.DefaultStartTimeAsDate.TimeOfDay : settings.DefaultEndTimeAsDate.TimeOfDay;
                        ok = File.DatePattern.TryParse(Text, time, out date);
                        // When parsing fails the out date is DateTime.MinValue, and that is what
                        // Value holds.
                        value = date;
                        key = "kDate_Error";
                        break;
                    case MppTask.FieldType.PercentComplete:
                        double pct;
                        // A trailing percent sign is dropped first, so "50%" and "50" both give
                        // 50; values outside 0 to 100 fail, though Value still holds the number
                        // read.
                        ok = double.TryParse(Text.Trim().TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out pct) && pct >= 0 && pct <= 100;
                        value = pct;
                        key = "kNumber_Error";
                        break;
                    case MppTask.FieldType.Predecessors:
                        // After a failed part, Value still holds the list of relations read before
                        // it.
                        ok = File.TryParsePredecessors(Text, out value);
                        key = "kPredecessor_Error";
                        break;
                }
            }
            else if (ClassType == ClassType.Resource && (MppResource.FieldType)FieldType == MppResource.FieldType.MaxUnits)
            {
                double units;
                // No upper bound here: "150%" reads as 150, while a negative number fails.
                ok = double.TryParse(Text.Trim().TrimEnd('%'), NumberStyles.Float, CultureInfo.InvariantCulture, out units) && units >= 0;
                value = units;
                key = "kNumber_Error";
            }
            // Value is set even when ok is false, so callers must check correct before using it.
            Value = value;
            correct = ok;
            ErrorKey = ok ? null : key;
        }

        /// <summary>
        /// Reads "3d", "2 wks", "4h", "30m", "1.5 days", "1mo"; a number alone is in days.
        /// </summary>
        public static bool TryParseDuration(string text, out int minutes)
        {
            minutes = 0;
            // Case is folded and trailing question marks dropped before the final trim, so " 2
            // Wks? " becomes "2 wks".
            text = (text ?? "").Trim().ToLowerInvariant().TrimEnd('?').Trim();
            int i = 0;
            // The number is the leading run of digits and dots; a sign ends it at once, so "-1d"
            // fails with i at 0, and "1.2.3d" fails in double.TryParse.
            while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
                i++;
            double number;
            if (i == 0 || !double.TryParse(text.Substring(0, i), NumberStyles.Float, CultureInfo.InvariantCulture, out number))
                return false;
            string unit = text.Substring(i).Trim();
            double perUnit;
            // An empty unit means days, so "3" reads like "3d"; unit words must match exactly, so
            // "2 weekss" fails.
            if (unit == "" || unit == "d" || unit == "day" || unit == "days" || unit == "dy" || unit == "dys")
                perUnit = ProjectCalendar.MinutesPerDay;
            else if (unit == "w" || unit == "wk" || unit == "wks" || unit == "week" || unit == "weeks")
                perUnit = ProjectCalendar.MinutesPerWeek;
            else if (unit == "h" || unit == "hr" || unit == "hrs" || unit == "hour" || unit == "hours")
                perUnit = 60;
            else if (unit == "m" || unit == "min" || unit == "mins" || unit == "minute" || unit == "minutes")
                perUnit = 1;
            else if (unit == "mo" || unit == "mon" || unit == "mons" || unit == "month" || unit == "months")
                perUnit = ProjectCalendar.MinutesPerMonth;
            else
                return false;
            // Rounded to whole minutes: "1.5h" gives 90 and "0.01h" gives 1, while "0.5m" gives 0
            // because Math.Round sends halves to the even number.
            minutes = (int)Math.Round(number * perUnit);
            return true;
        }

        /// <summary>
        /// Writes working minutes in the largest unit that holds them whole: "3 days", "2 wks",
        /// "4 hrs"; other amounts in days with decimals.
        /// </summary>
        public static string FormatDuration(int minutes)
        {
            // Weeks are used only for a nonzero whole number of weeks that is also whole days;
            // zero falls to the next test and gives "0 days".
            if (minutes != 0 && minutes % ProjectCalendar.MinutesPerWeek == 0 && minutes % ProjectCalendar.MinutesPerDay == 0 && minutes >= ProjectCalendar.MinutesPerWeek)
                return Plural(minutes / ProjectCalendar.MinutesPerWeek, "wk");
            if (minutes % ProjectCalendar.MinutesPerDay == 0)
                return Plural(minutes / ProjectCalendar.MinutesPerDay, "day");
            // Hours are used only below one working day; longer amounts that are not whole days
            // fall to the decimal days line.
            if (minutes % 60 == 0 && minutes < ProjectCalendar.MinutesPerDay)
                return Plural(minutes / 60, "hr");
            if (minutes < 60)
                return Plural(minutes, "min");
            // At most two decimal places of days, always with the plural "days".
            return (minutes / (double)ProjectCalendar.MinutesPerDay).ToString("0.##", CultureInfo.InvariantCulture) + " days";
        }

        /// <summary>
        /// Writes work in hours: "24 hrs", "1.5 hrs".
        /// </summary>
        public static string FormatWork(double minutes)
        {
            double hours = minutes / 60.0;
            // The singular is used only for exactly one hour: 60 gives "1 hr", 90 gives "1.5 hrs".
            return hours.ToString("0.##", CultureInfo.InvariantCulture) + (hours == 1 ? " hr" : " hrs");
        }

        /// <summary>
        /// Adds "s" unless n is 1, so 0 gives "0 days".
        /// </summary>
        static string Plural(int n, string unit) { return n + " " + unit + (n == 1 ? "" : "s"); }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// One link between two tasks as one of them holds it: RelTask is the other task, Lag is in
    /// working minutes. RelRegion is the path the chart last drew the link along.
    /// </summary>
    public class MPPRelation
    {
        public MPPRelation(Task relTask, RelationEnum type, int lag)
        {
            RelTask = relTask;
            Type = type;
            Lag = lag;
        }

        public Task RelTask { get; set; }
        public RelationEnum Type { get; set; }
        public int Lag { get; set; }
        public object RelRegion { get; set; }

        static readonly string[] TypeTexts = { "FF", "FS", "SF", "SS" };

        /// <summary>
        /// As the Predecessors field writes it: "3", "3SS", "3FS+2 days".
        /// </summary>
        public override string ToString()
        {
            string text = RelTask.ID.ToString(CultureInfo.InvariantCulture);
            if (Type != RelationEnum.FinishToStart || Lag != 0)
                text += TypeTexts[(int)Type];
            if (Lag != 0)
                text += (Lag > 0 ? "+" : "-") + MPPField.FormatDuration(Math.Abs(Lag));
            return text;
        }

        /// <summary>
        /// Reads one predecessor: a task ID, an optional type (FS, SS, FF, SF) and an optional
        /// signed lag.
        /// </summary>
        public static MPPRelation Parse(MPPFile file, string text)
        {
            text = text.Trim();
            int i = 0;
            while (i < text.Length && char.IsDigit(text[i]))
                i++;
            int id;
            if (i == 0 || !int.TryParse(text.Substring(0, i), NumberStyles.None, CultureInfo.InvariantCulture, out id))
                return null;
            var task = file.TasksIDs[id] as Task;
            if (task == null || task.IsNull)
                return null;
            string rest = text.Substring(i).Trim().ToUpperInvariant();
            var type = RelationEnum.FinishToStart;
            if (rest.Length >= 2 && char.IsLetter(rest[0]))
            {
                int t = Array.IndexOf(TypeTexts, rest.Substring(0, 2));
                if (t < 0)
                    return null;
                type = (RelationEnum)t;
                rest = rest.Substring(2).Trim();
            }
            int lag = 0;
            if (rest.Length > 0)
            {
                if (rest[0] != '+' && rest[0] != '-')
                    return null;
                if (!MPPField.TryParseDuration(rest.Substring(1), out lag))
                    return null;
                if (rest[0] == '-')
                    lag = -lag;
            }
            return new MPPRelation(task, type, lag);
        }
    }

    /// <summary>
    /// A Predecessors text as a list of relations, and back.
    /// </summary>
    public class MPPRelationList : List<MPPRelation>
    {
        public const char Separator = ',';

        public MPPRelationList() { }

        /// <summary>
        /// Reads a Predecessors text; an entry that does not read is left out.
        /// </summary>
        public MPPRelationList(MPPFile file, string text)
        {
            foreach (string part in (text ?? "").Split(Separator))
            {
                if (part.Trim().Length == 0)
                    continue;
                var relation = MPPRelation.Parse(file, part);
                if (relation != null)
                    Add(relation);
            }
        }

        public int RemoveIf(Predicate<MPPRelation> match) { return RemoveAll(match); }

        public override string ToString()
        {
            return string.Join(Separator.ToString(), this.Select(r => r.ToString()));
        }
    }
}

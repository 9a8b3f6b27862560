using System;
using System.Collections.Generic;
using System.IO;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// The program's strings by key, read from the English data file shipped inside the program
    /// (Resources/en.txt: key=value lines, "\n" for a line break).
    /// </summary>
    public class Lang
    {
        static Dictionary<string, string> strings;

        protected static Dictionary<string, string> Strings
        {
            get
            {
                if (strings == null)
                {
                    var read = new Dictionary<string, string>();
                    using (var stream = typeof(Lang).Assembly.GetManifestResourceStream("Program.en.txt"))
                    using (var reader = new StreamReader(stream))
                    {
                        string line;
                        while ((line = reader.ReadLine()) != null)
                        {
                            int eq = line.IndexOf('=');
                            if (eq > 0 && !line.StartsWith("#"))
                                read[line.Substring(0, eq)] = line.Substring(eq + 1);
                        }
                    }
                    strings = read;
                }
                return strings;
            }
        }

        /// <summary>
        /// The text for key on one line; an unknown key answers itself.
        /// </summary>
        public string ValueForKey(string key)
        {
            string value;
            return Strings.TryGetValue(key, out value) ? value.Replace("\\n", " ") : key;
        }

        public string ValueForKeyNewLine(string key)
        {
            string value;
            return Strings.TryGetValue(key, out value) ? value.Replace("\\n", Environment.NewLine) : key;
        }
    }

    /// <summary>
    /// The default titles of task and resource fields, by field number.
    /// </summary>
    public class ColumnTitles
    {
        public Dictionary<int, string> TASK_COLUMNS { get; } = new Dictionary<int, string>();
        public Dictionary<int, string> RESOURCE_COLUMNS { get; } = new Dictionary<int, string>();

        public ColumnTitles(Lang lang)
        {
            foreach (MppTask.FieldType f in Enum.GetValues(typeof(MppTask.FieldType)))
                TASK_COLUMNS[(int)f] = lang.ValueForKey("kTaskField_" + f);
            foreach (MppResource.FieldType f in Enum.GetValues(typeof(MppResource.FieldType)))
                RESOURCE_COLUMNS[(int)f] = lang.ValueForKey("kResourceField_" + f);
        }
    }
}

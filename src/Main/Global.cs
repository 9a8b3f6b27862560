using AlveTra.Main;
using Velvario.MPPPCL.Mpp;

namespace AlveTra
{
    public enum Platform { Windows, IOS, DROID }

    /// <summary>
    /// The program's strings, also as a dictionary by key.
    /// </summary>
    public class GlobalLang : Lang
    {
        public System.Collections.Generic.Dictionary<string, string> HPVDictionary
        {
            get
            {
                var d = new System.Collections.Generic.Dictionary<string, string>();
                foreach (var key in Strings.Keys)
                    d[key] = ValueForKeyNewLine(key);
                return d;
            }
        }
    }

    public static class Global
    {
        public static MainApp app { get; set; }
        public static string ProductName { get { return "Program"; } }
        public static Platform Platform { get { return Platform.Windows; } }
        public static bool HPPMode { get { return true; } }
        public static GlobalLang lang { get; set; } = new GlobalLang();
        public static ColumnTitles Column_Titles { get; set; } = new ColumnTitles(lang);

        /// <summary>
        /// A user of a shared project named in an edit.
        /// </summary>
        public class TeamMember
        {
            public int Id { get; set; }
            public string Name { get; set; }
        }
    }

    /// <summary>
    /// Text styles of a view's timescale tiers and column titles.
    /// </summary>
    public static class TextStyles
    {
        /// <summary>
        /// tier 1 bottom, 2 middle, 3 top.
        /// </summary>
        public static TextStyle GetTierStyle(ViewData view, int tier)
        {
            return view != null ? view.TimescaleStyles[tier - 1] : new TextStyle();
        }

        public static TextStyle GetStyle(GridControl.TColumn column, ViewData view)
        {
            return view != null ? view.ColumnTitleStyle : new TextStyle();
        }
    }
}

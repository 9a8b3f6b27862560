using System.Collections;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// The AutoFilter of a view: one ColumnAutoFilter per field; an item passes when it passes
    /// every active one.
    /// </summary>
    public class AutoFilter
    {
        public Hashtable Columns { get; } = new Hashtable();

        /// <summary>
        /// Sets a column's filter. A column registered again with its values keeps the value
        /// chosen in it; one whose field changed (AllChanged) starts again from "(All)".
        /// </summary>
        public void AddColumn(int fieldType, ColumnAutoFilter filter)
        {
            var old = Columns[fieldType] as ColumnAutoFilter;
            if (old != null && filter.Type != AutoFilterListItemGenericTag.GenericInformationTypes.AllChanged)
                filter.SelectedValue = old.SelectedValue;
            Columns[fieldType] = filter;
        }

        public bool IsActive
        {
            get
            {
                foreach (ColumnAutoFilter c in Columns.Values)
                    if (c.IsActive) return true;
                return false;
            }
        }

        /// <summary>
        /// Whether a task, resource or assignment passes; an assignment passes with its task or
        /// its resource, as the view lists items.
        /// </summary>
        public bool Passes(object item)
        {
            foreach (ColumnAutoFilter c in Columns.Values)
                if (c.IsActive && !c.Passes(item))
                    return false;
            return true;
        }

        /// <summary>
        /// True while no filter is set, so every item passes.
        /// </summary>
        public bool PassesByDefault(Resource resource) { return !IsActive; }

        public void Clear() { Columns.Clear(); }
    }

    public class AutoFilterListItemGenericTag
    {
        /// <summary>
        /// NormalValues lists the column's values, Generic is a column with no choice made yet,
        /// AllChanged is a column whose choice went back to all.
        /// </summary>
        public enum GenericInformationTypes { NormalValues = 0, Generic = 1, AllChanged = 2 }
    }

    /// <summary>
    /// The AutoFilter of one column: the value chosen in it, or none for "(All)".
    /// </summary>
    public class ColumnAutoFilter
    {
        readonly MPPFile file;

        public ColumnAutoFilter(MPPFile file, AutoFilterListItemGenericTag.GenericInformationTypes type, int fieldType, ClassType classType, ScreenTypes screenType)
        {
            this.file = file;
            Type = type;
            FieldType = fieldType;
            ClassType = classType;
            ScreenType = screenType;
        }

        public AutoFilterListItemGenericTag.GenericInformationTypes Type { get; }
        public int FieldType { get; }
        public ClassType ClassType { get; }
        public ScreenTypes ScreenType { get; }
        public string SelectedValue { get; set; }
        public bool IsActive { get { return SelectedValue != null; } }

        public string TextOf(object item)
        {
            var task = item as Task;
            if (task != null)
                return ClassType == ClassType.Task ? task.GetTaskFieldText(FieldType, file.OptionsViewDate.Default, file.Lang) : null;
            var resource = item as Resource;
            if (resource != null)
                return ClassType == ClassType.Resource ? resource.GetResourceFieldText(FieldType, file.OptionsViewDate.Default, file.Lang) : null;
            return null;
        }

        public bool Passes(object item)
        {
            var assignment = item as ResourceAssignment;
            if (assignment != null)
                return Passes(ClassType == ClassType.Task ? assignment.Task : assignment.Resource);
            string text = TextOf(item);
            return text == null || text == SelectedValue;
        }
    }
}

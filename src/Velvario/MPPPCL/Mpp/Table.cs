using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.Mpp
{
    /// <summary>
    /// A grid column: its field, title (empty for the field's own), width in characters and
    /// alignments (1 left, 2 centre, 3 right).
    /// </summary>
    public class Column
    {
        public Column(Table parent, int fieldType, int width, int alignData = 1)
        {
            Parent = parent;
            FieldType = fieldType;
            Width = width;
            AlignData = alignData;
        }

        public Table Parent { get; set; }
        public int FieldType { get; set; }
        public string Title { get; set; } = "";
        public int Width { get; set; }
        public int AlignTitle { get; set; } = 2;
        public int AlignData { get; set; }
        public bool TextWrapping { get; set; }
        public bool IsExtra { get; set; }
    }

    /// <summary>
    /// A named set of columns for tasks or, with ResourceFlag, resources. RowHeight is the rows'
    /// least height in lines.
    /// </summary>
    public class Table
    {
        public string Name { get; set; }
        public bool ResourceFlag { get; set; }
        public bool ShowInMenu { get; set; } = true;
        public int DateFormat { get; set; }
        public int RowHeight { get; set; } = 1;
        public ArrayList Columns { get; } = new ArrayList();

        /// <summary>
        /// The default table of that name: the task "Entry" table, the resource "Entry" table or
        /// the resource "Usage" table.
        /// </summary>
        public Table(string name, bool resourceFlag, Lang lang)
        {
            Name = name;
            ResourceFlag = resourceFlag;
            if (!resourceFlag)
            {
                Add((int)MppTask.FieldType.ID, 6, 3);
                Add((int)MppTask.FieldType.Indicators, 4);
                Add((int)MppTask.FieldType.Name, 26);
                Add((int)MppTask.FieldType.Duration, 10, 3);
                Add((int)MppTask.FieldType.Start, 16, 3);
                Add((int)MppTask.FieldType.Finish, 16, 3);
                Add((int)MppTask.FieldType.Predecessors, 12);
                Add((int)MppTask.FieldType.ResourceNames, 20);
            }
            else
            {
                Add((int)MppResource.FieldType.ID, 6, 3);
                Add((int)MppResource.FieldType.Indicators, 4);
                Add((int)MppResource.FieldType.Name, 24);
                if (name == "Usage")
                    Add((int)MppResource.FieldType.Work, 10, 3);
                else
                {
                    Add((int)MppResource.FieldType.Initials, 8);
                    Add((int)MppResource.FieldType.MaxUnits, 10, 3);
                }
            }
        }

        void Add(int fieldType, int width, int align = 1)
        {
            Columns.Add(new Column(this, fieldType, width, align));
        }

        /// <summary>
        /// A comparison table shows two projects side by side and is read-only; these are not.
        /// </summary>
        public bool IsCompare() { return false; }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;

namespace Velvario.MPPPCL.support
{
    public static class FieldValuesCorrector
    {
        /// <summary>
        /// A Predecessors text as another program writes it ("1;3FS + 2d") in this program's form
        /// ("1,3FS+2d").
        /// </summary>
        public static string GetCorrectPredecessorValue(string value)
        {
            var parts = value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
            return string.Join(MPPRelationList.Separator.ToString(), parts.Select(p => p.Replace(" ", "")).Where(p => p.Length > 0));
        }
    }
}

namespace Velvario.MPPPCL.support.CopyPasteCutDelete
{
    /// <summary>
    /// What a copy put on the clipboard: tab-separated text, and this program's own form of it.
    /// </summary>
    public class ClipboardData
    {
        public string UnicodeText { get; set; }
        public string ClipboardFormatJson { get; set; }
    }

    /// <summary>
    /// A selection that cannot be deleted, as one holding the project summary task.
    /// </summary>
    public class SelectionException : Exception
    {
        public SelectionException(string message) : base(message) { }
    }

    public static class DeleteManager
    {
        /// <summary>
        /// Deletes what the selection covers, in the grid's rows (the view's items without a
        /// hidden project summary task, then the empty rows) and the table's columns: a whole row,
        /// or its ID or Name cell, deletes its item; a Predecessors, Resource Names or Notes cell
        /// is cleared.
        /// </summary>
        public static void DeteleForSelection(ViewData view, BitMatrix selection)
        {
            var file = view.mFile;
            var items = view.ItemsType == ClassType.Task
                ? view.AllTasks.Cast<object>().Where(t => ((Task)t).UniqueID != 0 || file.ProjectHeader.ShowProjectSummaryTask).ToList()
                : view.AllResources.Cast<object>().ToList();
            var fields = view.Table.Columns.Cast<Column>().Select(c => c.FieldType).ToList();
            var delete = new List<object>();
            var clear = new List<Tuple<object, int>>();
            foreach (var row in selection.GetSelectedCells().GroupBy(c => c.row))
            {
                if (row.Key >= items.Count)
                    continue;
                var item = items[row.Key];
                if (item is Task && ((Task)item).UniqueID == 0)
                    throw new SelectionException(file.Lang.ValueForKey("kIndentOutdent_ProjectSummary_Error"));
                var columns = row.Select(c => c.col).Where(c => c < fields.Count).ToList();
                bool whole = columns.Count == selection.Columns;
                foreach (int col in columns)
                {
                    int field = fields[col];
                    bool idOrName = view.ItemsType == ClassType.Task
                        ? field == (int)MppTask.FieldType.ID || field == (int)MppTask.FieldType.Name
                        : field == (int)MppResource.FieldType.ID || field == (int)MppResource.FieldType.Name;
                    if (whole || idOrName)
                    {
                        delete.Add(item);
                        break;
                    }
                    if (field == (int)MppTask.FieldType.Predecessors || field == (int)MppTask.FieldType.ResourceNames || field == (int)MppTask.FieldType.Notes)
                        clear.Add(Tuple.Create(item, field));
                }
            }
            foreach (var c in clear)
            {
                var task = c.Item1 as Task;
                if (task != null && !delete.Contains(task))
                    task.SetField(c.Item2, "", false);
            }
            // Both delete, then schedule (tasks) and list the view's items again, cleared or not.
            if (view.ItemsType == ClassType.Task)
                view.DeleteTasks(new ArrayList(delete));
            else
                view.DeleteResources(new ArrayList(delete));
        }
    }
}

namespace Velvario.MPPPCL.support.SharedMPPFieldTypes
{
    public static class SharedMPPFieldUtils
    {
        /// <summary>
        /// The value a field read to, as it travels to the collaboration server; none for no field.
        /// </summary>
        public static object GetSharedObject(this MPPField field)
        {
            return field?.Value;
        }
    }
}

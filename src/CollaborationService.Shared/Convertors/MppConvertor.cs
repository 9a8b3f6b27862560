/*
 * Converts between the open project file and the shared ProjectModel, and carries any further task
 * fields as text keyed by field number. ToProjectModel reads the header, the resource names, and
 * each task with its predecessor links packed into a string. It also reads each task's text styles
 * from one view. UpdateMpp does the reverse: it replaces all resources and tasks, keeps each
 * task's local collapsed state, schedules, then restores links, resource names, styles and the
 * further fields before scheduling again. Every method reads or changes the same file given at
 * construction.
 */
using System.Collections.Generic;
using System.Linq;
using CollaborationService.Shared.Models;
using Velvario.MPPPCL.Mpp;

namespace CollaborationService.Shared.Convertors
{
    /// <summary>
    /// Turns a project into its shared model and a shared model back into the project.
    /// </summary>
    public class MppConvertor
    {
        /// <summary>
        /// All methods work on this file in place; UpdateMpp rebuilds its tasks and resources, so
        /// no Task object read from it survives a call.
        /// </summary>
        readonly MPPFile file;

        public MppConvertor(MPPFile file)
        {
            this.file = file;
        }

        /// <summary>
        /// Styles are read and written on the view named "Gantt Chart", or on the active view when
        /// GetView gives null, so both directions use the same view.
        /// </summary>
        ViewData StyleView { get { return file.GetView("Gantt Chart") ?? file.ActiveViewData; } }

        public ProjectModel ToProjectModel(bool canUndo, bool canRedo)
        {
            var model = new ProjectModel();
            model.ProjectMetaDataModel = new ProjectMetaDataModel
            {
                CanUndo = canUndo,
                CanRedo = canRedo,
                StartDate = file.ProjectHeader.StartDate,
                Title = file.ProjectHeader.Title,
                ShowProjectSummaryTask = file.ProjectHeader.ShowProjectSummaryTask
            };
            // Resources travel as names only; their other fields are not carried.
            model.Resources = file.AllResources.Cast<Resource>().Select(r => r.Name).ToList();
            var view = StyleView;
            foreach (Task t in file.AllTasks)
            {
                // Each predecessor link becomes "predecessorUniqueID|relation type as int|lag",
                // joined by commas; links to tasks 5 and 7 give text such as "5|1|0,7|0|480",
                // which UpdateMpp splits back apart.
                var task = new TaskModel
                {
                    UniqueID = t.UniqueID,
                    Name = t.Name,
                    Duration = t.Duration,
                    ConstraintStart = t.ConstraintStart,
                    PercentComplete = t.PercentComplete,
                    OutlineLevel = t.OutlineLevel,
                    IsNull = t.IsNull,
                    Predecessors = string.Join(",", t.PredecessorLinks.Select(r => r.RelTask.UniqueID + "|" + (int)r.Type + "|" + r.Lag)),
                    ResourceNames = t.ResourceNames,
                    Notes = t.Notes,
                    Hyperlink = t.HyperlinkHref
                };
                // The row-wide style is always added first, with FieldType left at its default
                // 65535, which UpdateMpp reads as the row marker.
                var row = view.GetItemTextStyle(t);
                task.TextStyles.Add(new TextStyleModel { Bold = row.Bold, Italic = row.Italic, Underline = row.Underline });
                foreach (Column c in view.Table.Columns)
                {
                    var cell = view.GetItemTextStyle(t, c.FieldType);
                    // Only cells whose style compares unequal to the row style are added, so a
                    // task whose cells all match the row carries a single entry.
                    if (cell != row)
                        task.TextStyles.Add(new TextStyleModel { FieldType = c.FieldType, Bold = cell.Bold, Italic = cell.Italic, Underline = cell.Underline });
                }
                model.Tasks.Add(task);
            }
            return model;
        }

        /// <summary>
        /// Makes the project what the model says: its tasks with their UniqueIDs, links, resources
        /// and text styles, then the other fields, and schedules it.
        /// </summary>
        public void UpdateMpp(ProjectModel model, List<TaskOtherFields> otherFields)
        {
            // Only the start date, title and summary-task flag are written back; CanUndo and
            // CanRedo are not.
            var meta = model.ProjectMetaDataModel;
            file.ProjectHeader.StartDate = meta.StartDate;
            file.ProjectHeader.Title = meta.Title;
            file.ProjectHeader.ShowProjectSummaryTask = meta.ShowProjectSummaryTask;
            // ToList copies the resources before they are deleted, and the model's names are then
            // added in order.
            file.DeleteResources(file.AllResources.Cast<Resource>().ToList());
            foreach (string name in model.Resources)
                file.AddResource(name);
            // Collapsed UniqueIDs are taken before the tasks are cleared, so each rebuilt task
            // keeps this user's collapsed state.
            var collapsed = new HashSet<int>(file.AllTasks.Cast<Task>().Where(t => t.Collapsed).Select(t => t.UniqueID));
            // Assignments are cleared with the tasks; SetResourceNames below makes them again.
            file.AllTasks.Clear();
            file.AllResourceAssignments.Clear();
            // If two model tasks share a UniqueID, both are added but the later one wins here, and
            // both get their links and styles applied to that later task.
            var byId = new Dictionary<int, Task>();
            foreach (var m in model.Tasks)
            {
                var t = file.CreateTask(m.UniqueID);
                // Null strings from the model become empty strings.
                t.Name = m.Name ?? "";
                t.Duration = m.Duration;
                t.ConstraintStart = m.ConstraintStart;
                t.PercentComplete = m.PercentComplete;
                t.OutlineLevel = m.OutlineLevel;
                t.IsNull = m.IsNull;
                t.Collapsed = collapsed.Contains(m.UniqueID);
                t.Notes = m.Notes ?? "";
                t.HyperlinkHref = m.Hyperlink ?? "";
                file.AllTasks.Add(t);
                byId[t.UniqueID] = t;
            }
            file.Schedule();
            var view = StyleView;
            foreach (var m in model.Tasks)
            {
                // This lookup always succeeds, since every model task was put into byId above.
                var t = byId[m.UniqueID];
                // A null or empty Predecessors string gives no links, and empty pieces between
                // commas are skipped.
                foreach (string link in (m.Predecessors ?? "").Split(',').Where(l => l.Length > 0))
                {
                    var parts = link.Split('|');
                    Task pred;
                    // "5|1|0" links task 5 with relation (RelationEnum)1 and lag 0. A predecessor
                    // not among the new tasks is dropped. Malformed numbers throw FormatException,
                    // which is not caught here.
                    if (byId.TryGetValue(int.Parse(parts[0]), out pred))
                        file.Link(t, new MPPRelation(pred, (RelationEnum)int.Parse(parts[1]), int.Parse(parts[2])));
                }
                file.SetResourceNames(t, m.ResourceNames);
                foreach (var s in m.TextStyles)
                {
                    var style = new TextStyleEx { Bold = s.Bold, Italic = s.Italic, Underline = s.Underline };
                    // 65535 is TextStyleModel's default FieldType and marks the row-wide style;
                    // any other value styles that one field's cell.
                    if (s.FieldType == 65535)
                        view.SetItemTextStyle(t, style);
                    else
                        view.SetItemTextStyle(t, style, s.FieldType);
                }
            }
            // Further fields are set on the newly created tasks through byId, before the final
            // Schedule.
            UpdateTaskOtherFields(otherFields, byId);
            file.Schedule();
        }

        /// <summary>
        /// The texts of further fields of every task.
        /// </summary>
        public List<TaskOtherFields> GetTaskOtherFields(IEnumerable<int> fields)
        {
            // One entry is made per task in file order. Each field's text is formatted with the
            // file's default view date option and its language. A field listed twice just
            // overwrites its own key.
            var list = new List<TaskOtherFields>();
            foreach (Task t in file.AllTasks)
            {
                var other = new TaskOtherFields { UniqueID = t.UniqueID };
                foreach (int field in fields)
                    other.Fields[field] = t.GetTaskFieldText(field, file.OptionsViewDate.Default, file.Lang);
                list.Add(other);
            }
            return list;
        }

        /// <summary>
        /// Sets further fields of the tasks, found by UniqueID.
        /// </summary>
        public void UpdateTaskOtherFields(List<TaskOtherFields> otherFields, Dictionary<int, Task> tasks)
        {
            // A null list leaves every task as it is.
            if (otherFields == null)
                return;
            foreach (var other in otherFields)
            {
                Task t;
                // Entries whose UniqueID is not among the given tasks are skipped.
                if (!tasks.TryGetValue(other.UniqueID, out t))
                    continue;
                foreach (var field in other.Fields)
                {
                    // A value that fails with FormatException is ignored, and the task's remaining
                    // fields are still set; other exceptions propagate.
                    try
                    {
                        t.SetField(field.Key, field.Value, false);
                    }
                    catch (System.FormatException)
                    {
                    }
                }
            }
        }
    }
}

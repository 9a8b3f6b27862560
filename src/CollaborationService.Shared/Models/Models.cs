using System;
using System.Collections.Generic;

namespace CollaborationService.Shared.Models
{
    public enum ConnectResult { Success, MaxUsersExceeded, FileOpenError, NetworkError, UnknownError }

    public class ProjectMetaDataModel
    {
        public bool CanUndo { get; set; }
        public bool CanRedo { get; set; }
        public DateTime StartDate { get; set; }
        public string Title { get; set; }
        public bool ShowProjectSummaryTask { get; set; }
    }

    /// <summary>
    /// A shared project as it travels: its header, its tasks in outline order (the project
    /// summary task first) and its resources.
    /// </summary>
    public class ProjectModel
    {
        public ProjectMetaDataModel ProjectMetaDataModel { get; set; } = new ProjectMetaDataModel();
        public List<TaskModel> Tasks { get; set; } = new List<TaskModel>();
        public List<string> Resources { get; set; } = new List<string>();
    }

    public class TextStyleModel
    {
        public int FieldType { get; set; } = 65535;
        public bool Bold { get; set; }
        public bool Italic { get; set; }
        public bool Underline { get; set; }
    }

    /// <summary>
    /// A task's own fields; the fields of FieldTypes travel with it, others as TaskOtherFields.
    /// Whether it is collapsed stays with each user.
    /// </summary>
    public class TaskModel
    {
        public static IEnumerable<int> FieldTypes { get; } = new[] { 14, 21, 22, 23, 32, 35, 36, 40, 47, 52, 94, 97 };

        public int UniqueID { get; set; }
        public string Name { get; set; }
        public int Duration { get; set; }
        public DateTime? ConstraintStart { get; set; }
        public double PercentComplete { get; set; }
        public int OutlineLevel { get; set; }
        public bool IsNull { get; set; }
        public string Predecessors { get; set; }
        public string ResourceNames { get; set; }
        public string Notes { get; set; }
        public string Hyperlink { get; set; }
        public List<TextStyleModel> TextStyles { get; set; } = new List<TextStyleModel>();
    }

    /// <summary>
    /// Values of further fields of one task, as text by field number.
    /// </summary>
    public class TaskOtherFields
    {
        public int UniqueID { get; set; }
        public Dictionary<int, string> Fields { get; set; } = new Dictionary<int, string>();
    }

    public class UserModel
    {
        public int Id { get; set; }
        public string Name { get; set; }
        public int Color { get; set; }
    }

    /// <summary>
    /// The cell a user is on: a task's field, or an empty row (TaskUniqueId -1).
    /// </summary>
    public class FocusCellModel
    {
        public int UserId { get; set; }
        public int Color { get; set; }
        public bool InEdit { get; set; }
        public int TaskUniqueId { get; set; } = -1;
        public int FieldType { get; set; }
        public int EmptyRowIndex { get; set; } = -1;
    }

    public class JoinMppResult
    {
        public int UserId { get; set; } = -1;
        public bool MaxUsersExceeded { get; set; }
        public string UserNameForExclusive { get; set; }
    }

    /// <summary>
    /// What a user's grid showed when they acted: the selection, the tasks in row order, the
    /// collapsed ones and the columns' fields.
    /// </summary>
    public class CollaborationViewModel
    {
        public SharedBitMatrix Selection { get; set; }
        public List<int> TaskUniqueIdList { get; set; } = new List<int>();
        public HashSet<int> CollapsedTasksUniqueIds { get; set; } = new HashSet<int>();
        public int[] ColumnsFieldType { get; set; }
    }

    public class UniqueIdAndFieldType
    {
        public UniqueIdAndFieldType() { }

        public UniqueIdAndFieldType(int uniqueId, int fieldType)
        {
            UniqueId = uniqueId;
            FieldType = fieldType;
        }

        public int UniqueId { get; set; }
        public int FieldType { get; set; }
    }
}

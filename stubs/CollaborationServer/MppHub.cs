// Stand-in for the collaboration server: the hub "mppHub" with the methods the program calls.
// Each shared project lives in memory as the program's own model, changed through the model's
// own operations.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CollaborationService.Shared.Convertors;
using CollaborationService.Shared.Models;
using CollaborationService.Shared.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.support.CopyPasteCutDelete;
using Task = Velvario.MPPPCL.Mpp.Task;

namespace CollaborationServer
{
    /// <summary>
    /// A shared project: its model, users, their focused cells, undo and redo.
    /// </summary>
    public class SharedProject
    {
        public SharedProject(string id, string path)
        {
            Id = id;
            Path = path;
            File = new MPPFile();
            Convertor = new MppConvertor(File);
            Convertor.UpdateMpp(JsonConvert.DeserializeObject<ProjectModel>(System.IO.File.ReadAllText(path)), null);
        }

        public string Id { get; }
        public string Path { get; }
        public MPPFile File { get; }
        public MppConvertor Convertor { get; }
        public ViewData View { get { return File.Views[0]; } }
        public DateTime TimeStamp { get; set; } = DateTime.UtcNow;
        /// <summary>
        /// The project as last saved; the folder's file is only read.
        /// </summary>
        public string Saved { get; set; }
        public Stack<string> Undo { get; } = new Stack<string>();
        public Stack<string> Redo { get; } = new Stack<string>();
        public Dictionary<Connection, UserModel> Users { get; } = new Dictionary<Connection, UserModel>();
        public Dictionary<int, FocusCellModel> FocusCells { get; } = new Dictionary<int, FocusCellModel>();

        public string Snapshot() { return JsonConvert.SerializeObject(Convertor.ToProjectModel(false, false)); }

        public void Restore(string snapshot) { Convertor.UpdateMpp(JsonConvert.DeserializeObject<ProjectModel>(snapshot), null); }
    }

    public class MppHub
    {
        static readonly int[] Colors = { unchecked((int)0xFFE53935), unchecked((int)0xFF1E88E5), unchecked((int)0xFF8E24AA), unchecked((int)0xFFFB8C00), unchecked((int)0xFF00897B), unchecked((int)0xFF6D4C41) };

        readonly string folder;
        readonly int maxUsers;
        readonly Dictionary<string, SharedProject> projects = new Dictionary<string, SharedProject>();
        readonly Dictionary<Connection, SharedProject> joined = new Dictionary<Connection, SharedProject>();
        readonly object locker = new object();
        int nextUserId = 1;

        public MppHub(string folder, int maxUsers)
        {
            this.folder = folder;
            this.maxUsers = maxUsers;
        }

        /// <summary>
        /// Calls a hub method by name with the client's arguments.
        /// </summary>
        public object Invoke(Connection connection, string method, JArray args)
        {
            var m = GetType().GetMethods().FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Count + 1 && x.GetParameters()[0].ParameterType == typeof(Connection));
            if (m == null)
                throw new InvalidOperationException("Unknown hub method " + method);
            var parameters = m.GetParameters();
            var values = new object[parameters.Length];
            values[0] = connection;
            for (int i = 1; i < parameters.Length; i++)
                values[i] = args[i - 1].Type == JTokenType.Null ? null : args[i - 1].ToObject(parameters[i].ParameterType);
            lock (locker)
                return m.Invoke(this, values);
        }

        SharedProject Project(Connection connection)
        {
            SharedProject project;
            if (!joined.TryGetValue(connection, out project))
                throw new InvalidOperationException("Not joined");
            return project;
        }

        void Broadcast(SharedProject project, string method, params object[] args)
        {
            foreach (var c in project.Users.Keys)
                c.Invoke("mppHub", method, args);
        }

        /// <summary>
        /// Applies a change: keeps the state before it for Undo, stamps and saves the project (in
        /// memory) and tells every user.
        /// </summary>
        void Change(Connection connection, Action<SharedProject> change)
        {
            var project = Project(connection);
            string before = project.Snapshot();
            change(project);
            if (project.Snapshot() == before)
                return;
            project.Undo.Push(before);
            project.Redo.Clear();
            Changed(project);
        }

        void Changed(SharedProject project)
        {
            var now = DateTime.UtcNow;
            project.TimeStamp = now > project.TimeStamp ? now : project.TimeStamp.AddTicks(1);
            Broadcast(project, "projectSaveStatus", true);
            project.Saved = project.Snapshot();
            Broadcast(project, "projectSaveStatus", false);
            Broadcast(project, "updateProject");
        }

        public void Disconnected(Connection connection)
        {
            lock (locker)
            {
                SharedProject project;
                if (!joined.TryGetValue(connection, out project))
                    return;
                joined.Remove(connection);
                var user = project.Users[connection];
                project.Users.Remove(connection);
                project.FocusCells.Remove(user.Id);
                Broadcast(project, "updateUsers");
            }
        }

        #region Session

        public JoinMppResult JoinMpp(Connection connection, string fileId, string name, bool exclusive)
        {
            string path = Path.Combine(folder, fileId + ".json");
            if (fileId.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(path))
                return new JoinMppResult { UserId = -1 };
            SharedProject project;
            if (!projects.TryGetValue(fileId, out project))
                projects[fileId] = project = new SharedProject(fileId, path);
            if (project.Users.Count >= maxUsers)
                return new JoinMppResult { MaxUsersExceeded = true };
            var user = new UserModel { Id = nextUserId++, Name = name, Color = Colors[project.Users.Count % Colors.Length] };
            project.Users[connection] = user;
            joined[connection] = project;
            Broadcast(project, "updateUsers");
            return new JoinMppResult { UserId = user.Id };
        }

        public DateTime GetProjectModelTimeStamp(Connection connection) { return Project(connection).TimeStamp; }

        public string GetProjectModelCompressed(Connection connection)
        {
            var project = Project(connection);
            return JsonConvert.SerializeObject(project.Convertor.ToProjectModel(project.Undo.Count > 0, project.Redo.Count > 0)).CompressString();
        }

        public string GetOtherTaskFieldsCompressed(Connection connection, List<int> fields)
        {
            return JsonConvert.SerializeObject(Project(connection).Convertor.GetTaskOtherFields(fields)).CompressString();
        }

        public List<UserModel> GetUsers(Connection connection) { return Project(connection).Users.Values.ToList(); }

        public List<FocusCellModel> GetFocusCells(Connection connection) { return Project(connection).FocusCells.Values.ToList(); }

        public bool IsProjectSaving(Connection connection) { Project(connection); return false; }

        public void SelectFocusCell(Connection connection, int uniqueId, int fieldType, bool inEdit)
        {
            Focus(connection, new FocusCellModel { TaskUniqueId = uniqueId, FieldType = fieldType, InEdit = inEdit });
        }

        public void SelectFocusCellEmptyTRow(Connection connection, int emptyRowIndex, int fieldType, bool inEdit)
        {
            Focus(connection, new FocusCellModel { EmptyRowIndex = emptyRowIndex, FieldType = fieldType, InEdit = inEdit });
        }

        void Focus(Connection connection, FocusCellModel cell)
        {
            var project = Project(connection);
            var user = project.Users[connection];
            cell.UserId = user.Id;
            cell.Color = user.Color;
            project.FocusCells[user.Id] = cell;
            Broadcast(project, "updateFocusCells", project.FocusCells.Values.ToList());
        }

        #endregion

        #region Changes

        static Task ByUid(SharedProject p, int uniqueId) { return p.File.getTaskByUniqueID(uniqueId); }

        /// <summary>
        /// The tasks as the user's grid showed them: in its order, without those under a task
        /// it had collapsed.
        /// </summary>
        static List<Task> Visible(SharedProject p, CollaborationViewModel view)
        {
            var tasks = view.TaskUniqueIdList.Select(id => ByUid(p, id)).Where(t => t != null).ToList();
            return tasks.Where(t => !Ancestors(t).Any(a => view.CollapsedTasksUniqueIds.Contains(a.UniqueID))).ToList();
        }

        static IEnumerable<Task> Ancestors(Task t)
        {
            for (var a = t.Parent; a != null; a = a.Parent)
                yield return a;
        }

        static Task NewTask(SharedProject p, Task before, bool name)
        {
            var task = p.View.InsertTask(before);
            if (name)
                task.SetField((int)MppTask.FieldType.Name, "<New Task>");
            return task;
        }

        public void SetField(Connection connection, int uniqueId, int fieldType, string text, object sharedObject, object teamMembers)
        {
            Change(connection, p =>
            {
                var task = ByUid(p, uniqueId);
                if (task == null)
                    return;
                try
                {
                    task.SetField(fieldType, text);
                }
                catch (FormatException)
                {
                }
            });
        }

        public int InsertTaskOnEmptyRows(Connection connection, int rowIndex)
        {
            int uid = -1;
            Change(connection, p => uid = NewTask(p, null, false).UniqueID);
            return uid;
        }

        public void InsertTask(Connection connection, CollaborationViewModel view, int rowIndex, bool setNameToNewTask)
        {
            Change(connection, p =>
            {
                var visible = Visible(p, view);
                NewTask(p, rowIndex >= 0 && rowIndex < visible.Count ? visible[rowIndex] : null, setNameToNewTask);
            });
        }

        public void AddTaskAbove(Connection connection, int uniqueId, int count, bool blank)
        {
            Change(connection, p =>
            {
                var before = ByUid(p, uniqueId);
                for (int i = 0; i < count; i++)
                    NewTask(p, before, !blank);
            });
        }

        public void Delete(Connection connection, CollaborationViewModel view)
        {
            Change(connection, p =>
            {
                var table = new Table("Shared", false, p.File.Lang);
                table.Columns.Clear();
                foreach (int field in view.ColumnsFieldType)
                    table.Columns.Add(new Column(table, field, 10));
                var shown = new ViewData(p.File, p.View.Name, ScreenTypes.Gantt, table);
                shown.AllTasks = new ArrayList(view.TaskUniqueIdList.Select(id => (object)ByUid(p, id)).Where(t => t != null));
                var selection = new BitMatrix(view.Selection.Rows, view.Selection.Columns);
                foreach (int cell in view.Selection.Cells)
                    selection.Set(cell / view.Selection.Columns, cell % view.Selection.Columns, true);
                try
                {
                    DeleteManager.DeteleForSelection(shown, selection);
                }
                catch (SelectionException)
                {
                }
                p.View.Fill(p.File, p.View.Name);
            });
        }

        public void DeleteTasks(Connection connection, List<int> uniqueIds)
        {
            Change(connection, p =>
            {
                p.File.DeleteTasks(uniqueIds.Select(id => ByUid(p, id)).Where(t => t != null).SelectMany(p.File.GetBranch).Distinct().ToList());
                p.View.Fill(p.File, p.View.Name);
            });
        }

        public void Indent(Connection connection, List<int> uniqueIds)
        {
            Change(connection, p => p.View.IndentTasks(uniqueIds.Select(id => ByUid(p, id)).Where(t => t != null).ToList(), 1));
        }

        public void Outdent(Connection connection, List<int> uniqueIds)
        {
            Change(connection, p => p.View.OutdentTasks(uniqueIds.Select(id => ByUid(p, id)).Where(t => t != null).ToList(), 1));
        }

        public void MoveTask(Connection connection, int fromUniqueId, int afterUniqueId)
        {
            Change(connection, p =>
            {
                var task = ByUid(p, fromUniqueId);
                var after = ByUid(p, afterUniqueId);
                if (task != null && after != null)
                    p.View.MoveTask(task, after);
            });
        }

        public void SetTextStyle(Connection connection, TextStyleEx style, List<UniqueIdAndFieldType> cells)
        {
            Change(connection, p =>
            {
                foreach (var cell in cells)
                {
                    var task = ByUid(p, cell.UniqueId);
                    if (task == null)
                        continue;
                    if (cell.FieldType == 65535)
                        p.View.SetItemTextStyle(task, style);
                    else
                        p.View.SetItemTextStyle(task, style, cell.FieldType);
                }
            });
        }

        public void Undo(Connection connection) { Step(Project(connection), true); }

        public void Redo(Connection connection) { Step(Project(connection), false); }

        /// <summary>
        /// Takes the last change back, or makes again the last one taken back.
        /// </summary>
        void Step(SharedProject p, bool undo)
        {
            var from = undo ? p.Undo : p.Redo;
            var to = undo ? p.Redo : p.Undo;
            if (from.Count == 0)
                return;
            to.Push(p.Snapshot());
            p.Restore(from.Pop());
            p.View.Fill(p.File, p.View.Name);
            Changed(p);
        }

        #endregion
    }
}

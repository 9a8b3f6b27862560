using System.Collections.Generic;

namespace Velvario.MPPPCL.Mpp.UndoRedo
{
    public enum ActionType { Unknown = 0, MoveColumn = 1, UpdateTextStyle = 2, HIDE = 3 }

    /// <summary>
    /// One user action, as registered before it is carried out.
    /// </summary>
    public class UndoAction
    {
        public ActionType Type { get; set; }
        public object Item { get; set; }
        public ClassType ClassType { get; set; }
        public int FieldType { get; set; } = 65535;
        public object OldValue { get; set; }
    }

    /// <summary>
    /// Records the user's actions, newest last. Nothing in this program undoes them locally; in
    /// collaboration the server keeps the undo state.
    /// </summary>
    public class UndoManager
    {
        public List<UndoAction> Actions { get; } = new List<UndoAction>();

        public void RegisterAction(ActionType type, object item, ClassType classType)
        {
            RegisterAction(type, item, classType, 65535, null);
        }

        public void RegisterAction(ActionType type, object item, ClassType classType, int fieldType, object oldValue)
        {
            Actions.Add(new UndoAction { Type = type, Item = item, ClassType = classType, FieldType = fieldType, OldValue = oldValue });
        }
    }
}

using System;
using System.Collections.Generic;

namespace AlveTra.Collaborative_Gantt_Chart
{
    /// <summary>
    /// Where the program shows the state of a shared session: a status text and the users online.
    /// </summary>
    public interface ICollaborationInfo
    {
        void SetRightText(string text);
        List<NameAndColor> NameAndColors { get; set; }
        void RefreshOnlineUsers();
    }

    /// <summary>
    /// The dialog that shows a session's loading and failures, with Connect and Cancel.
    /// </summary>
    public interface ICollaborationInfoDialog
    {
        void SetMainText(string text);
        bool ConnectIsShown { get; set; }
        void ShowDialogNonBlocking();
        void CloseDialog();
        void SetActionOnConnect(Action action);
        void SetActionOnCancel(Action action);
    }

    /// <summary>
    /// The dialog that asks an idle user whether to stay, counting down the seconds left.
    /// </summary>
    public interface ITaskUpdateAutoCloseSessionDialog
    {
        void Initalize(int seconds);
        void ShowDialog();
        void CloseDialog();
        void SetActionOnYes(Action action);
        void SetActionOnNo(Action action);
    }
}

/*
 * Keeps a local project file in step with a shared project on a SignalR hub. Start hooks local
 * field edits to the hub, then ConnectInBackground opens a new hub connection, joins the project
 * and registers handlers for server pushes. Each push pulls fresh state (project model, extra task
 * fields, users, focus cells or save status) and applies it under MppLocker. Editing methods send
 * one hub call each and restore the cursor when the call ends. An idle timer watches the time of
 * the last request and, after the inactivity period, shows a countdown dialog that ends the
 * session on No or timeout.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using CollaborationService.Shared.Convertors;
using CollaborationService.Shared.Models;
using CollaborationService.Shared.Utils;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Utility;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using Velvario.MPPPCL.Mpp;
using Task = System.Threading.Tasks.Task;
using Velvario.MPPPCL.support.CopyPasteCutDelete;
using static Velvario.MPPPCL.support.SharedMPPFieldTypes.SharedMPPFieldUtils;

namespace AlveTra.Collaborative_Gantt_Chart
{
    /// <summary>
    /// Reached through the lazily created Instance singleton; Init must run before Start, because
    /// Start and every handler use the chart and dialogs that Init stores.
    /// </summary>
    public class CollaborationManager
    {
        /// <summary>
        /// Length of the auto-close countdown in seconds; the dialog's timer fires after this many
        /// seconds times 1000 milliseconds.
        /// </summary>
        public const int SecondsForAutoCloseDialog = 180;

        private HubConnection _hubConnection;
        private IHubProxy _hubProxy;
        private MppConvertor _convertor;
        private CollaborativeGanttChart _collaborativeGanttChart;
        private ICollaborationInfo _collaborationInfo;
        private string _name;
        private string _drive365FileId;
        private MPPFile _file;
        private ICollaborationInfoDialog _collaborationDialog;
        /// <summary>
        /// Time of the last user activity: set by each editing request, by the Yes answer in the
        /// auto-close dialog, by selecting a cell when UseTimeStampFromSelectCell is set, and when
        /// the idle timer is created.
        /// </summary>
        private DateTime _timeStampLastRequest;
        private ITaskUpdateAutoCloseSessionDialog _autoCloseDialog;

        public bool Connected { get; set; }
        public Action<bool> RefreshTaskUpdateUI;
        public Action CloseFile;
        public Action OpenNewFile;
        /// <summary>
        /// When the app setting is missing, the hub URL falls back to this address; the constructor
        /// may replace it with the beta fallback.
        /// </summary>
        private string ServerUrl = System.Configuration.ConfigurationManager.AppSettings["CollaborationServerUrl"] ?? "https://collab.example/collaborationservice";
        /// <summary>
        /// Idle-check timer; created anew each time a connection succeeds and stopped by
        /// Disconnect.
        /// </summary>
        private Timer _timerCheckTimeStamp;
        /// <summary>
        /// Inactivity limit in seconds; Start overwrites the default of 300 with the timeout it is
        /// given.
        /// </summary>
        public int SecondsForInactivity = 300;
        /// <summary>
        /// Stays -1 until JoinMpp returns a non-negative id; UpdateUsers uses it to leave this user
        /// out of the list of other users.
        /// </summary>
        public int UserId = -1;
        /// <summary>
        /// Set by the host to run an action on the UI thread; while it is null, the dialog and exit
        /// steps of the auto-close flow are skipped.
        /// </summary>
        public Action<Action> InvokeOnMainThread;

        /// <summary>
        /// Stamp of the last project model that was downloaded; UpdateProject compares the server
        /// stamp with it to skip a download when nothing changed.
        /// </summary>
        private DateTime _latestProjectModelTimeStamp = DateTime.MinValue;

        /// <summary>
        /// Volatile so that the unlocked null check in Instance sees a fully built object written
        /// by another thread.
        /// </summary>
        private static volatile CollaborationManager _instance;
        /// <summary>
        /// Held while the convertor writes server data into the MPP file, in UpdateProject and in
        /// UpdateTaskOtherFields.
        /// </summary>
        public static readonly object MppLocker = new object();
        private static readonly object SyncRoot = new object();
        /// <summary>
        /// Read only when Instance first builds the singleton, so a change after that has no effect
        /// on the server URL.
        /// </summary>
        public static bool UseBetaServer = true;
        /// <summary>
        /// Serialises UpdateUsers, whose clear-and-refill of the user list could otherwise
        /// interleave when several updateUsers pushes arrive together.
        /// </summary>
        private object usersUpdateLocker = new object();
        /// <summary>
        /// Every user returned by GetUsers, this user included, keyed by user id and rebuilt on
        /// each UpdateUsers.
        /// </summary>
        public ConcurrentDictionary<int, UserModel> OnlineUsers = new ConcurrentDictionary<int, UserModel>();


        /// <summary>
        /// If the CollaborationServerUrl setting exists, both branches use it; only the fallback
        /// address differs for the beta service.
        /// </summary>
        private CollaborationManager(bool useBetaService = false)
        {
            if (useBetaService)
            {
                ServerUrl = System.Configuration.ConfigurationManager.AppSettings["CollaborationServerUrl"] ?? "https://collab.example/collaborationbeta";
            }
        }

        public void Init(CollaborativeGanttChart collaborativeGanttChart, ICollaborationInfo collaborationInfo, ICollaborationInfoDialog collaborationDialog, ITaskUpdateAutoCloseSessionDialog autoCloseDialog)
        {
            _collaborativeGanttChart = collaborativeGanttChart;
            _collaborationInfo = collaborationInfo;
            _collaborationDialog = collaborationDialog;
            _autoCloseDialog = autoCloseDialog;
        }

        /// <summary>
        /// Marks the app, view and grid as collaborative, then routes every local task field change
        /// through SetField to the hub instead of editing the file directly. Cancel in the info
        /// dialog leaves collaboration; Connect tears down the current hub and starts a fresh
        /// connection with the stored name and file id.
        /// </summary>
        public void Start(MPPFile file, string name, string drive365FileId, int rTcTimeout)
        {
            Global.app.InCollaboration = true;
            _collaborativeGanttChart.View.InCollaboration = true;
            _collaborativeGanttChart.gridControl.IsCollaborative = true;

            _file = file;
            _name = name;
            _drive365FileId = drive365FileId;
            _convertor = new MppConvertor(file);
            SecondsForInactivity = rTcTimeout;
            _file.TaskSetFieldAction = (task, fieldType, value) => { SetField(task.UniqueID, fieldType, value); };

            _collaborationDialog.CloseDialog();
            _collaborationDialog.SetActionOnCancel(() =>
            {
                DisconnectAndExitFromTaskUpdate();
            });

            _collaborationDialog.SetActionOnConnect(() =>
            {
                _collaborationDialog.CloseDialog();
                Disconnect();
                ConnectInBackground(_name, _drive365FileId);
            });

            ConnectInBackground(name, drive365FileId);
        }

        /// <summary>
        /// Undoes what Start set up: closes the dialog, drops the hub, clears the collaborative
        /// flags and unhooks TaskSetFieldAction so edits no longer go to the server, then asks the
        /// host to open a new file.
        /// </summary>
        public void DisconnectAndExitFromTaskUpdate()
        {
            _collaborationDialog.CloseDialog();
            Instance.Disconnect();
            RefreshTaskUpdateUI?.Invoke(false);
            Global.app.InCollaboration = false;
            _collaborativeGanttChart.gridControl.IsCollaborative = false;
            _collaborativeGanttChart.View.InCollaboration = false;
            _file.TaskSetFieldAction = null;

            OpenNewFile?.Invoke();
        }

        /// <summary>
        /// Runs the whole connect sequence on a worker task, so the caller returns at once while
        /// the dialog shows a loading or reconnecting text. Any exception inside the task is
        /// swallowed, so a failure shows up only as the dialog state left behind.
        /// </summary>
        private void ConnectInBackground(string name, string drive365FileId, bool reconnect = false)
        {
            Task.Run(async () =>
            {
                try
                {
                    _collaborationDialog.SetMainText(reconnect ? _file.Lang.ValueForKey("kCollaborate_Reconnecting...") : _file.Lang.ValueForKey("kCollaborate_Loading..."));
                    _collaborationDialog.ConnectIsShown = false;
                    _collaborationDialog.ShowDialogNonBlocking();

                    var hub = _hubConnection;
                    // Disposes the old hub only if Disconnect ran before; on the first connection
                    // WasDisconnected is false and the null hub is left alone.
                    MakeSurePreviousHubIsClosed(hub);

                    // Reset so that a stamp kept from an earlier session cannot make the first
                    // UpdateProject skip the download.
                    _latestProjectModelTimeStamp = DateTime.MinValue;

                    var result = await Connect(name, drive365FileId);
                    switch (result.Item1)
                    {
                        case ConnectResult.Success:
                            // Handlers are attached only on success and to the proxy of the new
                            // connection, since Connect creates a new proxy each time; updateUsers
                            // also refreshes focus cells because they are shown with user colours.
                            _hubProxy.On("updateProject", async () => { await UpdateProject(); });
                            _hubProxy.On<IEnumerable<FocusCellModel>>("updateFocusCells", focusedCells =>
                            {
                                _collaborativeGanttChart.UpdateFocusCells(focusedCells);
                            });
                            _hubProxy.On("updateUsers", async () => { await UpdateUsers(); await UpdateFocusCells(); });
                            _hubProxy.On<bool>("projectSaveStatus", saving => { SetUIForSaving(saving); });
                            SetTimerForAutoCloseSession();

                            // A Disconnect that ran while Connect was awaiting leaves
                            // WasDisconnected set; the fresh hub is then torn down too, so the
                            // idle timer and handlers cannot act on a dropped session.
                            if (!CanSendRequest)
                            {
                                Disconnect();
                            }

                            _collaborationDialog.CloseDialog();
                            return;
                        // Max-users and file-open errors show the message without the Connect
                        // button; network and unknown errors keep it so the user can retry.
                        case ConnectResult.MaxUsersExceeded:
                            Disconnect();
                            HubConnectionOnClosed(_file.Lang.ValueForKey("kCollaborate_ReachMaximumUsers"), false);
                            break;
                        case ConnectResult.FileOpenError:
                            Disconnect();
                            // When the server names the user holding the project exclusively, that
                            // name fills the localized template; otherwise a generic cannot-open
                            // text is shown.
                            var txt = result.Item2.UserNameForExclusive == null ? _file.Lang.ValueForKey("kCollaborate_CantOpenFile") : string.Format(_file.Lang.ValueForKey("kCollaborate_ProjectIsOpenExclusiveBy"), result.Item2.UserNameForExclusive);
                            HubConnectionOnClosed(txt, false);
                            break;
                        case ConnectResult.NetworkError:
                            Disconnect();
                            HubConnectionOnClosed(_file.Lang.ValueForKey("kCollaborate_CantConnectToServerCheckInternet"), true);
                            break;
                        case ConnectResult.UnknownError:
                            Disconnect();
                            HubConnectionOnClosed(_file.Lang.ValueForKey("kCollaborate_CantConnectToServerUnknownError"), true);
                            break;
                    }
                }
                catch (Exception)
                {
                }
            });
        }

        /// <summary>
        /// Before a new connection, unhooks the handlers of the old hub and disposes it on a worker
        /// task, swallowing any error from Dispose.
        /// </summary>
        private void MakeSurePreviousHubIsClosed(HubConnection hub)
        {
            if (WasDisconnected)
            {
                hub.Closed -= OnHubConnectionOnClosed;
                hub.Reconnected -= OnHubConnectionOnReconnected;
                hub.Reconnecting -= OnHubConnectionOnReconnecting;

                Task.Run(() =>
                {
                    try
                    {
                        hub.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                });
            }

            // Cleared so CanSendRequest can become true again once Connect sets Connected.
            WasDisconnected = false;
        }

        public bool WasDisconnected { get; set; }

        /// <summary>
        /// A reconnect attempt by the client is not kept: the hub is dropped and a fresh connection
        /// with a new join is started, shown as reconnecting.
        /// </summary>
        private void OnHubConnectionOnReconnecting()
        {
            _collaborationInfo.SetRightText(_file.Lang.ValueForKey("kCollaborate_Reconnecting..."));
            Disconnect();
            ConnectInBackground(_name, _drive365FileId, true);
        }

        /// <summary>
        /// A completed client-side reconnect is also dropped, and the user is told they were
        /// disconnected, with the Connect button shown.
        /// </summary>
        private void OnHubConnectionOnReconnected()
        {
            Disconnect();
            HubConnectionOnClosed(_file.Lang.ValueForKey("kCollaborate_YouWereDisconnected"));
        }

        private void OnHubConnectionOnClosed()
        {
            _collaborationInfo.SetRightText("Connection Closed!");
            HubConnectionOnClosed(_file.Lang.ValueForKey("kCollaborate_Disconnect"));
        }

        /// <summary>
        /// Sets WasDisconnected first, so CanSendRequest turns false at once and pending or new
        /// requests stop even before the hub is disposed.
        /// </summary>
        public void Disconnect()
        {
            WasDisconnected = true;

            _timerCheckTimeStamp?.Stop();

            var hub = _hubConnection;

            if (hub != null)
            {
                // Handlers are removed before Dispose so they can no longer run for this hub while
                // it is torn down.
                hub.Closed -= OnHubConnectionOnClosed;
                hub.Reconnected -= OnHubConnectionOnReconnected;
                hub.Reconnecting -= OnHubConnectionOnReconnecting;

                // The hub is disposed whether or not its Start succeeded.
                Task.Run(() =>
                {
                    hub.Dispose();
                });
                // Connected is cleared only when a hub exists; with no hub, WasDisconnected alone
                // keeps CanSendRequest false.
                Connected = false;
            }
        }

        /// <summary>
        /// Closes any open dialog first so the new text and button state apply to a freshly shown
        /// dialog.
        /// </summary>
        private void HubConnectionOnClosed(string text, bool connectIsShown = true)
        {
            Connected = false;
            _collaborationDialog.CloseDialog();
            _collaborationDialog.SetMainText(text);
            _collaborationDialog.ConnectIsShown = connectIsShown;
            _collaborationDialog.ShowDialogNonBlocking();
        }

        /// <summary>
        /// Starts the idle check: the callback runs on a worker task and compares the time since
        /// the last request with SecondsForInactivity.
        /// </summary>
        private void SetTimerForAutoCloseSession()
        {
            _timeStampLastRequest = DateTime.Now;

            _timerCheckTimeStamp = new Timer();
            _timerCheckTimeStamp.Elapsed = () =>
            {
                return Task.Run(() =>
                {
                    // Any request within the inactivity period counts as activity, so the check
                    // passes and the timer keeps ticking each second; otherwise the timer stops
                    // before the warning dialog opens, so the dialog is shown only once per idle
                    // period.
                    if ((DateTime.Now - _timeStampLastRequest).TotalSeconds < SecondsForInactivity)
                        return;

                    _timerCheckTimeStamp.Stop();
                    ShowDialogForAutoCloseSession();
                });
            };
            // With the default of 300 seconds this gives Delay 300000 ms, and then an Interval of
            // 1000 ms between checks.
            _timerCheckTimeStamp.Delay = SecondsForInactivity * 1000;
            _timerCheckTimeStamp.Interval = 1000;
            _timerCheckTimeStamp.Start();
        }

        /// <summary>
        /// Shows the countdown dialog and arms a second timer; Yes cancels the countdown, while No
        /// or the timer firing ends the session.
        /// </summary>
        private void ShowDialogForAutoCloseSession()
        {
            int seconds = SecondsForAutoCloseDialog;

            // Delay is 180 s times 1000, so with no answer the session ends after 180000 ms.
            Timer timerForDialog = new Timer(1000);

            timerForDialog.Delay = seconds * 1000;

            // The dialog and its actions are shared between idle periods, so each call sets the
            // Yes action again to capture the new countdown timer.
            _autoCloseDialog.SetActionOnYes(() =>
            {
                timerForDialog.Stop();
                _autoCloseDialog.CloseDialog();
                // Choosing Yes counts as activity and resumes the idle check, so the next warning
                // comes only after another full inactivity period.
                _timeStampLastRequest = DateTime.Now;
                _timerCheckTimeStamp.Start();
            });

            // Shared by the No button and the timeout, so both paths stop the countdown, close the
            // dialog, drop the hub and leave collaboration the same way.
            Action closeSessionAction = () =>
            {
                timerForDialog.Stop();

                Task.Run(() =>
                {
                    InvokeOnMainThread?.Invoke(() =>
                    {
                        _autoCloseDialog.CloseDialog();
                    });
                });

                // Runs on the calling thread, so the hub is dropped before the queued UI actions
                // run; the exit step then calls Disconnect again through
                // DisconnectAndExitFromTaskUpdate.
                Disconnect();

                Task.Run(() =>
                {
                    InvokeOnMainThread?.Invoke(() =>
                    {
                        DisconnectAndExitFromTaskUpdate();
                    });
                });
            };

            _autoCloseDialog.SetActionOnNo(closeSessionAction);

            timerForDialog.Elapsed = () =>
            {
                return Task.Run(() =>
                {
                    closeSessionAction();
                });
            };

            timerForDialog.Start();
            // The dialog is initialised and shown through InvokeOnMainThread because this method
            // runs on the idle timer's worker task.
            Task.Run(() =>
            {
                InvokeOnMainThread?.Invoke(() =>
                {
                    _autoCloseDialog.Initalize(seconds);
                    _autoCloseDialog.ShowDialog();
                });
            });
        }

        /// <summary>
        /// True from the moment an editing request is sent until its hub call ends.
        /// </summary>
        public bool WaitEditResponse { get; set; }
        /// <summary>
        /// When set, selecting a cell also counts as activity for the idle timer.
        /// </summary>
        public bool UseTimeStampFromSelectCell { get; set; }

        /// <summary>
        /// True only after Connect has set Connected and no Disconnect has happened since.
        /// </summary>
        private bool CanSendRequest => Connected && !WasDisconnected;

        /// <summary>
        /// Every editing request counts as activity, so it also postpones the auto-close warning.
        /// </summary>
        private void SetWaitCursorAndSetLastRequestTimeStamp()
        {
            WaitEditResponse = true;
            _collaborativeGanttChart.Cursor = Cursors.WaitCursor;
            _timeStampLastRequest = DateTime.Now;
        }

        /// <summary>
        /// Called from ContinueWith, which runs whether the hub call succeeded, failed or was
        /// cancelled, so the cursor is restored in each case.
        /// </summary>
        private void SetDefaultCursor()
        {
            Instance.WaitEditResponse = false;
            _collaborativeGanttChart.Cursor = Cursors.Default;
        }

        /// <summary>
        /// Fetches the server's project stamp and returns early if it equals the stored one;
        /// otherwise stores it, downloads the compressed model, adds any extra task fields the view
        /// needs, updates undo and redo state and writes everything into the file.
        /// </summary>
        private async Task UpdateProject()
        {
            if (CanSendRequest)
            {
                var date = await _hubProxy.Invoke<DateTime>("GetProjectModelTimeStamp");

                if (_latestProjectModelTimeStamp == date)
                    return;

                _latestProjectModelTimeStamp = date;


                // The download is started before the connection is checked again, so a Disconnect
                // during the stamp call stops processing before the model is awaited and applied.
                var projectModelCompressed = _hubProxy.Invoke<string>("GetProjectModelCompressed");

                if (!CanSendRequest)
                    return;

                await projectModelCompressed;
                var projectModel = JsonConvert.DeserializeObject<ProjectModel>(projectModelCompressed.Result.DecompressString());

                // Extra fields are those the view uses minus the fields the project model already
                // carries; for example, if the view uses fields {5, 9, 40} and TaskModel has {5,
                // 9}, only field 40 is requested.
                var otherTaskFields = GetOtherFieldsWeNeed().Except(TaskModel.FieldTypes);
                var otherTaskFieldsList = new List<TaskOtherFields>();
                if (otherTaskFields.Any())
                {
                    otherTaskFieldsList = await GetOtherTaskFields(otherTaskFields);
                }

                // Undo and redo availability comes from the server's project metadata, not from
                // local history.
                var undoRedo = projectModel.ProjectMetaDataModel;
                bool UndoRedoEnable = undoRedo.CanUndo;
                bool RedoEnable = undoRedo.CanRedo;
                Global.app.SetUndoRedoEnable(UndoRedoEnable, RedoEnable);

                // The file is written under MppLocker; the chart refresh runs after the lock is
                // released.
                lock (MppLocker)
                {
                    try
                    {
                        _convertor.UpdateMpp(projectModel, otherTaskFieldsList);
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                }

                _collaborativeGanttChart.CollaborativeRefresh();
            }
        }

        /// <summary>
        /// Sends the field ids to the hub and parses the decompressed JSON reply into one
        /// TaskOtherFields entry per record the server returns.
        /// </summary>
        private async Task<List<TaskOtherFields>> GetOtherTaskFields(IEnumerable<int> otherTaskFields)
        {
            var task = _hubProxy.Invoke<string>("GetOtherTaskFieldsCompressed", otherTaskFields);
            await task;
            return JsonConvert.DeserializeObject<List<TaskOtherFields>>(task.Result.DecompressString());
        }

        /// <summary>
        /// Pulls only the extra fields for the current view and applies them to tasks matched by
        /// UniqueID; the chart is refreshed even when no extra fields were needed.
        /// </summary>
        public async Task UpdateTaskOtherFields(bool fill = false)
        {
            if (CanSendRequest)
            {
                var otherTaskFields = GetOtherFieldsWeNeed().Except(TaskModel.FieldTypes);
                if (otherTaskFields.Any())
                {
                    var otherTaskFieldsModels = await GetOtherTaskFields(otherTaskFields);

                    lock (MppLocker)
                    {
                        // Indexes the file's tasks by UniqueID for the convertor; if two tasks
                        // share an id, the later one wins.
                        Dictionary<int, Velvario.MPPPCL.Mpp.Task> mppTasks = new Dictionary<int, Velvario.MPPPCL.Mpp.Task>();
                        foreach (Velvario.MPPPCL.Mpp.Task mppTask in _file.AllTasks)
                        {
                            mppTasks[mppTask.UniqueID] = mppTask;
                        }

                        _convertor.UpdateTaskOtherFields(otherTaskFieldsModels, mppTasks);
                    }
                }

                _collaborativeGanttChart.CollaborativeRefresh(true, fill);
            }
        }

        /// <summary>
        /// Errors from GetUsers are swallowed, leaving the previous user list in place.
        /// </summary>
        private async Task UpdateUsers()
        {
            if (CanSendRequest)
            {
                try
                {
                    var users = await _hubProxy.Invoke<IEnumerable<UserModel>>("GetUsers");

                    lock (usersUpdateLocker)
                    {
                        // The list always starts with this user's own name in dark green, followed
                        // by the other users in the colours the server sent.
                        _collaborationInfo.NameAndColors = new List<NameAndColor>()
                        {
                            new NameAndColor() {Name = _name, Color = Color.DarkGreen}
                        };

                        OnlineUsers.Clear();

                        foreach (var userModel in users)
                        {
                            OnlineUsers[userModel.Id] = userModel;

                            // The user's own entry is already first, so the server's copy of it is
                            // skipped here but kept in OnlineUsers.
                            if (userModel.Id != UserId)
                            {
                                _collaborationInfo.NameAndColors.Add(new NameAndColor() { Name = userModel.Name, Color = Color.FromArgb(userModel.Color) });
                            }
                        }

                        _collaborationInfo.RefreshOnlineUsers();
                    }
                }
                catch (Exception)
                {

                }
            }
        }

        /// <summary>
        /// Asks the hub for all current focus cells and passes them to the chart to redraw other
        /// users' selections.
        /// </summary>
        private async Task UpdateFocusCells()
        {
            if (CanSendRequest)
            {
                var focusCells = await _hubProxy.Invoke<IEnumerable<FocusCellModel>>("GetFocusCells");
                _collaborativeGanttChart.UpdateFocusCells(focusCells);
            }
        }

        /// <summary>
        /// Gathers every field id the current view depends on: grid and table columns, filter rows,
        /// the three sort criteria, the alternate criterion and the bar text positions of task and
        /// view bar styles. Values equal to 65535 are skipped, and the set drops duplicates.
        /// </summary>
        private HashSet<int> GetOtherFieldsWeNeed()
        {
            HashSet<int> allFieldsWeNeed = new HashSet<int>();

            foreach (TColumn column in _collaborativeGanttChart.gridControl.TColumns)
            {
                allFieldsWeNeed.Add(column.FieldType);
            }

            foreach (Column column in _file.ActiveViewData.Table.Columns)
            {
                allFieldsWeNeed.Add(column.FieldType);
            }

            foreach (Filter.Row row in _collaborativeGanttChart.View.Filter.Rows)
            {
                allFieldsWeNeed.Add(row.FieldID);
            }

            // Each sort and alternate criterion is added only when it is not 65535.
            if (_collaborativeGanttChart.View.Sort_Criteria_1 != 65535)
            {
                allFieldsWeNeed.Add(_collaborativeGanttChart.View.Sort_Criteria_1);
            }

            if (_collaborativeGanttChart.View.Sort_Criteria_2 != 65535)
            {
                allFieldsWeNeed.Add(_collaborativeGanttChart.View.Sort_Criteria_2);
            }

            if (_collaborativeGanttChart.View.Sort_Criteria_3 != 65535)
            {
                allFieldsWeNeed.Add(_collaborativeGanttChart.View.Sort_Criteria_3);
            }

            if (_collaborativeGanttChart.View.Alternate_Criteria != 65535)
            {
                allFieldsWeNeed.Add(_collaborativeGanttChart.View.Alternate_Criteria);
            }


            // Per-task bar styles are kept per view name, so only styles stored under the active
            // view's name are read.
            foreach (Velvario.MPPPCL.Mpp.Task task in _file.ActiveViewData.AllTasks)
            {
                Format taskStyles = (task.Styles.Contains(_file.ActiveViewData.Name)) ? (Format)task.Styles[_file.ActiveViewData.Name] : null;
                if (taskStyles != null)
                {
                    foreach (BarStyleGanttChartEx ganttChartStyle in taskStyles.BarStyles)
                    {
                        if (ganttChartStyle.Bar_Left != 65535) allFieldsWeNeed.Add(ganttChartStyle.Bar_Left);
                        if (ganttChartStyle.Bar_Right != 65535) allFieldsWeNeed.Add(ganttChartStyle.Bar_Right);
                        if (ganttChartStyle.Bar_Top != 65535) allFieldsWeNeed.Add(ganttChartStyle.Bar_Top);
                        if (ganttChartStyle.Bar_Bottom != 65535) allFieldsWeNeed.Add(ganttChartStyle.Bar_Bottom);
                        if (ganttChartStyle.Bar_Inside != 65535) allFieldsWeNeed.Add(ganttChartStyle.Bar_Inside);
                    }
                }
            }

            // View-wide bar styles can also place field text on the bars, so their fields are
            // needed as well.
            foreach (BarStyleGanttChart ganttChartStyle in _file.ActiveViewData.BarStyles)
            {
                if (ganttChartStyle.Bar_Left != 65535) allFieldsWeNeed.Add(ganttChartStyle.Bar_Left);
                if (ganttChartStyle.Bar_Right != 65535) allFieldsWeNeed.Add(ganttChartStyle.Bar_Right);
                if (ganttChartStyle.Bar_Top != 65535) allFieldsWeNeed.Add(ganttChartStyle.Bar_Top);
                if (ganttChartStyle.Bar_Bottom != 65535) allFieldsWeNeed.Add(ganttChartStyle.Bar_Bottom);
                if (ganttChartStyle.Bar_Inside != 65535) allFieldsWeNeed.Add(ganttChartStyle.Bar_Inside);
            }

            return allFieldsWeNeed;
        }

        /// <summary>
        /// Used once during Connect; later changes arrive through the projectSaveStatus push, which
        /// calls SetUIForSaving directly.
        /// </summary>
        private async Task UpdateSaveStatusAsync()
        {
            if (CanSendRequest)
            {
                var saving = await _hubProxy.Invoke<bool>("IsProjectSaving");
                SetUIForSaving(saving);
            }
        }

        /// <summary>
        /// Shows a saving or all-changes-saved text in the info area.
        /// </summary>
        private void SetUIForSaving(bool saving)
        {
            _collaborationInfo.SetRightText(saving ? _file.Lang.ValueForKey("kCollaborate_Saving...") : _file.Lang.ValueForKey("kCollaborate_AllChangesSaved"));
        }


        /// <summary>
        /// Double-checked locking: the unlocked check skips the lock after the first build, and the
        /// locked check stops two threads from each building an instance.
        /// </summary>
        public static CollaborationManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (SyncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new CollaborationManager(UseBetaServer);
                        }
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Builds a new connection and proxy, joins the project, then pulls save status, project,
        /// users and focus cells in that order. A WebException maps to NetworkError and any other
        /// exception to UnknownError; only FileOpenError carries the join result.
        /// </summary>
        private async Task<Tuple<ConnectResult, JoinMppResult>> Connect(string name, string drive365FileId)
        {
            try
            {
                _hubConnection = new HubConnection(ServerUrl);
                _hubProxy = _hubConnection.CreateHubProxy("mppHub");

                // Lifecycle handlers are attached before Start so that a close during start-up
                // already reaches OnHubConnectionOnClosed.
                _hubConnection.Closed += OnHubConnectionOnClosed;
                _hubConnection.Reconnected += OnHubConnectionOnReconnected;
                _hubConnection.Reconnecting += OnHubConnectionOnReconnecting;

                await _hubConnection.Start();

                _collaborationInfo.SetRightText("Connected");
                Connected = true;

                // JoinMpp is started before the connection is checked, so a Disconnect during
                // Start makes the method report NetworkError without awaiting the join.
                var joinResult = _hubProxy.Invoke<JoinMppResult>("JoinMpp", drive365FileId, name, false);

                if (!CanSendRequest)
                {
                    return new Tuple<ConnectResult, JoinMppResult>(ConnectResult.NetworkError, null);
                }

                await joinResult;

                // The max-users case is checked before the user id, so a full session is reported
                // as such even if the id is negative.
                if (joinResult.Result.MaxUsersExceeded)
                {
                    return new Tuple<ConnectResult, JoinMppResult>(ConnectResult.MaxUsersExceeded, null);
                }

                // A negative user id means the server would not open the project; the result is
                // passed on so the caller can name the user holding it.
                if (joinResult.Result.UserId < 0)
                {
                    return new Tuple<ConnectResult, JoinMppResult>(ConnectResult.FileOpenError, joinResult.Result);
                }

                UserId = joinResult.Result.UserId;

                // These pulls run in order on the new connection; an exception in any of them
                // makes the whole connect report UnknownError.
                await UpdateSaveStatusAsync();

                await UpdateProject();

                await UpdateUsers();

                await UpdateFocusCells();
            }
            catch (WebException)
            {
                return new Tuple<ConnectResult, JoinMppResult>(ConnectResult.NetworkError, null);
            }
            catch (Exception)
            {
                return new Tuple<ConnectResult, JoinMppResult>(ConnectResult.UnknownError, null);
            }

            return new Tuple<ConnectResult, JoinMppResult>(ConnectResult.Success, null);
        }

        /// <summary>
        /// Sends the selected cell with no wait cursor and does not await the reply; it counts as
        /// activity only when UseTimeStampFromSelectCell is set.
        /// </summary>
        public void SelectFocusCell(int uniqueId, int fieldType, bool inEdit)
        {
            if (!CanSendRequest)
                return;

            if (UseTimeStampFromSelectCell)
            {
                _timeStampLastRequest = DateTime.Now;
            }

            _hubProxy.Invoke("SelectFocusCell", uniqueId, fieldType, inEdit);
        }

        /// <summary>
        /// Same as SelectFocusCell but addresses a row without a task by its index among empty
        /// rows.
        /// </summary>
        public void SelectFocusCellEmptyTRow(int emptyRowIndex, int fieldType, bool inEdit)
        {
            if (!CanSendRequest)
                return;

            if (UseTimeStampFromSelectCell)
            {
                _timeStampLastRequest = DateTime.Now;
            }

            _hubProxy.Invoke("SelectFocusCellEmptyTRow", emptyRowIndex, fieldType, inEdit);
        }

        /// <summary>
        /// Returns -1 when not connected or when a filter or auto filter is in use, in which case
        /// the user is also told why; otherwise returns the value the hub sends back.
        /// </summary>
        public async Task<int> InsertTaskOnEmptyRows(int rowIndex)
        {
            if (!CanSendRequest)
                return -1;

            // Adding tasks is refused while the view is filtered; AddTaskAbove and InsertTask
            // apply the same rule.
            if (_collaborativeGanttChart.IsFilterOrAutoFilterUsed)
            {
                _collaborativeGanttChart.gridControl.ShowMessageBox?.Invoke(_file.Lang.ValueForKey("kCollaborate_CantAddTasksFilteredTasks"), Global.ProductName);
                return -1;
            }

            return await _hubProxy.Invoke<int>("InsertTaskOnEmptyRows", rowIndex);
        }

        /// <summary>
        /// Reached from local edits through TaskSetFieldAction as well as directly; the text is
        /// parsed into an MPP field, and its shared form is sent with the raw text so the server
        /// can apply the value.
        /// </summary>
        public void SetField(int uniqueId, int fieldType, string text, Global.TeamMember[] teamMembers = null)
        {
            if (!CanSendRequest)
                return;

            var mppField = MPPField.CreateField(_file, ClassType.tsk, fieldType, text, true);

            if (mppField is MPPField && !mppField.correct)
            {
                mppField = null;
            }

            var sharedObject = mppField.GetSharedObject();

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("SetField", uniqueId, fieldType, text, sharedObject, teamMembers).ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }

        /// <summary>
        /// The editing methods from here on share one pattern: stop if no request can be sent, mark
        /// activity with the wait cursor, fire the hub call, and restore the cursor when it ends.
        /// The file itself changes only when the server's push triggers UpdateProject.
        /// </summary>
        public void AddTaskAbove(int uniqueId, int count, bool blank)
        {
            if (!CanSendRequest)
                return;

            if (_collaborativeGanttChart.IsFilterOrAutoFilterUsed)
            {
                _collaborativeGanttChart.gridControl.ShowMessageBox?.Invoke(_file.Lang.ValueForKey("kCollaborate_CantAddTasksFilteredTasks"), Global.ProductName);
                return;
            }

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("AddTaskAbove", uniqueId, count, blank).ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }

        /// <summary>
        /// Sends the unique ids of the tasks to delete; the local file changes only after the
        /// server's updateProject push.
        /// </summary>
        public void DeleteTasks(List<int> uniqueTasksId)
        {
            if (!CanSendRequest)
                return;

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("DeleteTasks", uniqueTasksId).ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }

        public void Indent(List<int> uniqueTasksId)
        {
            if (!CanSendRequest)
                return;

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("Indent", uniqueTasksId).ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }

        public void Outdent(List<int> uniqueTasksId)
        {
            if (!CanSendRequest)
                return;

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("Outdent", uniqueTasksId).ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }

        public void MoveTasks(int fromTaskUniqueId, int afterTaskUniqueId)
        {
            if (!CanSendRequest)
                return;

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("MoveTask", fromTaskUniqueId, afterTaskUniqueId).ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }

        /// <summary>
        /// Sends the clipboard contents with the view state and the shared field objects keyed by
        /// string and field id, all as one hub call.
        /// </summary>
        public void Paste(ClipboardData clipboard, CollaborationViewModel collaborativeViewData, Dictionary<string, Dictionary<int, object>> sharedObjectsDictionary)
        {
            if (!CanSendRequest)
                return;

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("Paste", clipboard, collaborativeViewData, sharedObjectsDictionary).ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }

        public void Delete(CollaborationViewModel collaborativeViewData)
        {
            if (!CanSendRequest)
                return;

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("Delete", collaborativeViewData).ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }

        public void InsertTask(CollaborationViewModel collaborativeViewData, int rowIndex, bool setNameToNewTask)
        {
            if (!CanSendRequest)
                return;

            if (_collaborativeGanttChart.IsFilterOrAutoFilterUsed)
            {
                _collaborativeGanttChart.gridControl.ShowMessageBox?.Invoke(_file.Lang.ValueForKey("kCollaborate_CantAddTasksFilteredTasks"), Global.ProductName);
                return;
            }

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("InsertTask", collaborativeViewData, rowIndex, setNameToNewTask).ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }

        /// <summary>
        /// Applies one text style to every task and field pair in the list in a single request.
        /// </summary>
        public void SetTextStyle(TextStyleEx textStyleEx, List<UniqueIdAndFieldType> listUniqueIdAndFieldTypes)
        {
            if (!CanSendRequest)
                return;

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("SetTextStyle", textStyleEx, listUniqueIdAndFieldTypes).ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }

        public void SetBarStyle(int taskUniqueId, BarStyleGanttChartEx style)
        {
            if (!CanSendRequest)
                return;

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("SetBarStyle", taskUniqueId, style).ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }
        public void ResetBarStyle(int taskUniqueId)
        {
            if (!CanSendRequest)
                return;

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("ResetBarStyle", taskUniqueId).ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }

        /// <summary>
        /// Sends the drag of one split segment: the shift in days, the new finish of the segment to
        /// its left, the task finish, the segment index and whether it is the last segment.
        /// </summary>
        public void GanttBarActionMovingOnSplit(int taskUniqueId, double days, DateTime newLeftSplitFinishDate, DateTime finishDate, int barSegmentIndex, bool lastBarSegment)
        {
            if (!CanSendRequest)
                return;

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("GanttBarActionMovingOnSplit", taskUniqueId, days, newLeftSplitFinishDate, finishDate, barSegmentIndex, lastBarSegment).ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }

        public void GanttBarActionResizeOnSplit(int taskUniqueId, double totalDays, int splitIndex)
        {
            if (!CanSendRequest)
                return;

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("GanttBarActionResizeOnSplit", taskUniqueId, totalDays, splitIndex).ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }

        /// <summary>
        /// The server owns the history; whether undo and redo are available comes back through
        /// UpdateProject.
        /// </summary>
        public void Undo()
        {
            if (!CanSendRequest)
                return;

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("Undo").ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }
        public void Redo()
        {
            if (!CanSendRequest)
                return;

            SetWaitCursorAndSetLastRequestTimeStamp();
            _hubProxy.Invoke("Redo").ContinueWith(task =>
            {
                SetDefaultCursor();
            });
        }
    }
}

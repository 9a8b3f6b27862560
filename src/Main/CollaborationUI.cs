/*
 * Shows a shared session's state in the window: the online users and a right-hand text in the
 * status bar, a dialog without blocking for loading and failures with Connect and Cancel, and a
 * countdown dialog that asks an idle user whether to stay. Both session dialogs share one base
 * form, which lays out a centred text above two buttons. Once a window handle exists, the status
 * bar and the info dialog hand their UI work to BeginInvoke, and before that they run it directly.
 * The countdown dialog works on its controls directly. Button clicks call the actions set most
 * recently and do nothing while none is set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using AlveTra.Collaborative_Gantt_Chart;

namespace AlveTra.Main
{
    /// <summary>
    /// A shared session's state in the status bar: the users online in their colours and a text on
    /// the right. It may be told from any thread.
    /// </summary>
    public class CollaborationStatus : ICollaborationInfo
    {
        readonly StatusStrip strip;
        /// <summary>
        /// Spring makes this label take the strip's spare width, so its right-aligned text ends up
        /// at the strip's right edge.
        /// </summary>
        readonly ToolStripStatusLabel right = new ToolStripStatusLabel { Spring = true, TextAlign = ContentAlignment.MiddleRight };
        /// <summary>
        /// These are the labels shown now for online users, kept so that the next refresh removes
        /// exactly these and leaves every other strip item alone.
        /// </summary>
        readonly List<ToolStripStatusLabel> users = new List<ToolStripStatusLabel>();

        public CollaborationStatus(StatusStrip strip)
        {
            this.strip = strip;
            strip.Items.Add(right);
        }

        public List<NameAndColor> NameAndColors { get; set; } = new List<NameAndColor>();

        public string RightText { get { return right.Text; } }

        void OnUi(Action action)
        {
            // BeginInvoke needs a handle, so before one exists the action runs on the calling
            // thread. When it is posted it runs later, so a RightText read made right after a set
            // can still return the old text.
            if (strip.IsHandleCreated && strip.InvokeRequired)
                strip.BeginInvoke(action);
            else
                action();
        }

        public void SetRightText(string text) { OnUi(() => right.Text = text); }

        public void RefreshOnlineUsers()
        {
            // The list is copied on the calling thread, so the UI-thread work shows the users as
            // they were at this call even if NameAndColors is replaced or changed before that work
            // runs.
            var shown = new List<NameAndColor>(NameAndColors);
            OnUi(() =>
            {
                foreach (var label in users)
                    strip.Items.Remove(label);
                users.Clear();
                foreach (var user in shown)
                {
                    var label = new ToolStripStatusLabel(user.Name) { ForeColor = user.Color, Font = new Font(strip.Font, FontStyle.Bold) };
                    users.Add(label);
                    // Right after Add, users.Count - 1 is this label's own index. Three users
                    // therefore go to positions 0, 1 and 2 in list order, at the start of the
                    // strip.
                    strip.Items.Insert(users.Count - 1, label);
                }
            });
        }
    }

    /// <summary>
    /// A session dialog: a text over two buttons, shown without blocking.
    /// </summary>
    public class SessionDialog : Form
    {
        protected readonly Form owner;
        protected readonly Label text = new Label { Dock = DockStyle.Fill, TextAlign = ContentAlignment.MiddleCenter };

        public SessionDialog(Form owner, Button first, Button second)
        {
            this.owner = owner;
            Text = Global.ProductName;
            Size = new Size(420, 160);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            ControlBox = false;
            // A right-to-left flow puts the first control added at the right edge, so second is
            // added before first. Reading left to right, the bar then shows first, then second
            // (for example Connect, Cancel).
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 40, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(second);
            buttons.Controls.Add(first);
            // The text is added before the bar because WinForms docks later-added controls first:
            // the bar takes its 40-pixel strip at the bottom, and the text fills what is left.
            Controls.Add(text);
            Controls.Add(buttons);
        }
    }

    /// <summary>
    /// The dialog of a shared session's loading and failures, with Connect and Cancel; it does not
    /// block the caller and may be told from any thread.
    /// </summary>
    public class CollaborationInfoDialog : SessionDialog, ICollaborationInfoDialog
    {
        readonly Button connect;
        /// <summary>
        /// These stay null until the caller sets them, so a click before then does nothing.
        /// </summary>
        Action onConnect, onCancel;
        /// <summary>
        /// This holds the requested visibility at once, while the button's own Visible changes only
        /// when the posted action runs.
        /// </summary>
        bool connectShown;

        public CollaborationInfoDialog(Form owner) : this(owner, new Button { Text = "Connect", Width = 90 }, new Button { Text = "Cancel", Width = 90 }) { }

        /// <summary>
        /// The public constructor creates the buttons and passes them through here, so the same
        /// instances are laid out by the base class and wired here.
        /// </summary>
        CollaborationInfoDialog(Form owner, Button connect, Button cancel) : base(owner, connect, cancel)
        {
            this.connect = connect;
            connect.Click += (s, e) => onConnect?.Invoke();
            cancel.Click += (s, e) => onCancel?.Invoke();
        }

        void OnUi(Action action)
        {
            // Once the owner has a handle, every call is posted, even from the UI thread, so its
            // effect comes after the current message.
            if (owner.IsHandleCreated)
                owner.BeginInvoke(action);
            else
                action();
        }

        /// <summary>
        /// This reads the label without marshalling, so it can trail a SetMainText that has not run
        /// yet.
        /// </summary>
        public string MainText { get { return text.Text; } }

        public bool ConnectIsShown
        {
            get { return connectShown; }
            set
            {
                connectShown = value;
                OnUi(() => connect.Visible = value);
            }
        }

        public void SetMainText(string value) { OnUi(() => text.Text = value); }

        public void SetActionOnConnect(Action action) { onConnect = action; }

        public void SetActionOnCancel(Action action) { onCancel = action; }

        public void ShowDialogNonBlocking()
        {
            OnUi(() =>
            {
                if (!Visible)
                    Show(owner);
            });
        }

        /// <summary>
        /// Hide keeps the form alive, so ShowDialogNonBlocking can show it again.
        /// </summary>
        public void CloseDialog() { OnUi(Hide); }
    }

    /// <summary>
    /// Asks an idle user whether to stay in the shared session, counting down the seconds left.
    /// </summary>
    public class AutoCloseSessionDialog : SessionDialog, ITaskUpdateAutoCloseSessionDialog
    {
        /// <summary>
        /// A WinForms timer ticks on the UI thread, so Tick can write the label directly.
        /// </summary>
        readonly Timer countdown = new Timer { Interval = 1000 };
        Action onYes, onNo;
        int seconds;

        public AutoCloseSessionDialog(Form owner) : this(owner, new Button { Text = "Yes", Width = 90 }, new Button { Text = "No", Width = 90 }) { }

        AutoCloseSessionDialog(Form owner, Button yes, Button no) : base(owner, yes, no)
        {
            yes.Click += (s, e) => onYes?.Invoke();
            no.Click += (s, e) => onNo?.Invoke();
            countdown.Tick += (s, e) =>
            {
                // The count is clamped at zero: starting from 2, the label shows 1, then 0, then
                // stays at 0 until CloseDialog stops the timer. Nothing here acts on reaching
                // zero.
                seconds = Math.Max(0, seconds - 1);
                ShowSeconds();
            };
        }

        void ShowSeconds()
        {
            text.Text = string.Format(Global.lang.ValueForKey("kCollaborate_StayConnected"), seconds);
        }

        /// <summary>
        /// Sets and shows the count without starting the timer; ShowDialog starts it.
        /// </summary>
        public void Initalize(int seconds)
        {
            this.seconds = seconds;
            ShowSeconds();
        }

        public void SetActionOnYes(Action action) { onYes = action; }

        public void SetActionOnNo(Action action) { onNo = action; }

        /// <summary>
        /// This hides Form.ShowDialog and shows the form without blocking. A call made through a
        /// Form reference still reaches the modal base method.
        /// </summary>
        public new void ShowDialog()
        {
            countdown.Start();
            if (!Visible)
                Show(owner);
        }

        public void CloseDialog()
        {
            // Stopping only pauses the count; Initalize sets it afresh for the next showing.
            countdown.Stop();
            Hide();
        }
    }
}

using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using System;

namespace AlveTra.Screens
{
    public class UserControl:Control
    {
        /// <summary>
        /// Starts true, so callers that check creation proceed without any creation step.
        /// </summary>
        public bool Created { get; set; } = true;
        /// <summary>
        /// Raises CursorChanged, so that a native host can show a cursor set outside its input.
        /// </summary>
        public Cursor Cursor { get { return mCursor; } set { mCursor = value; CursorChanged?.Invoke(this, EventArgs.Empty); } }
        Cursor mCursor;
        public event EventHandler CursorChanged;
        public Point MousePosition { get; set; }
        public MouseButtons MouseButtons { get; set; }
        public Keys ModifierKeys { get; set; }

        /// <summary>
        /// No coordinate conversion happens: the returned point equals the input, so screen and
        /// client space coincide.
        /// </summary>
        public Point PointToScreen(Point point) { return point; }

        public Point PointToClient(Point point) { return point; }

        public event EventHandler Resize;
    }
}

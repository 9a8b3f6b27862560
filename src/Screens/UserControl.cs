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
        public Cursor Cursor { get; set; }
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

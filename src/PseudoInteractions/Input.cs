/*
 * Input types shaped like their WinForms counterparts for a host that forwards native events. Keys
 * packs a key code in the low 16 bits and modifier flags in the high bits, and KeyEventArgs splits
 * a combined value back into these parts. Mouse and paint event args carry the values they are
 * constructed with, and Cursor values are named shapes that the host resolves by Name.
 */
using System;
using AlveTra.PseudoDrawing;

namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// Key codes and modifiers with the values of System.Windows.Forms.Keys, so a native key
    /// casts to this type unchanged.
    /// </summary>
    [Flags]
    public enum Keys
    {
        /// <summary>
        /// These two masks split a combined value: KeyCode keeps the low 16 bits and Modifiers the
        /// high 16.
        /// </summary>
        None = 0, KeyCode = 0xFFFF, Modifiers = unchecked((int)0xFFFF0000),
        Tab = 9, Return = 13, Escape = 27, Space = 32, Prior = 33, Next = 34, End = 35, Home = 36,
        Left = 37, Up = 38, Right = 39, Down = 40, Insert = 45, Delete = 46, E = 69, F3 = 114, F8 = 119,
        Oemplus = 187, Oemcomma = 188, OemMinus = 189,
        /// <summary>
        /// Each modifier is a single bit above the KeyCode mask, so it can be ORed onto any key
        /// code.
        /// </summary>
        Shift = 0x10000, Control = 0x20000, Alt = 0x40000
    }

    [Flags]
    public enum MouseButtons { None = 0, Left = 0x100000, Right = 0x200000, Middle = 0x400000 }

    public class KeyEventArgs : EventArgs
    {
        public KeyEventArgs(Keys keyData) { KeyData = keyData; }

        public Keys KeyData { get; }
        /// <summary>
        /// Example: for Control|E (0x20000|69), KeyCode gives E (69) and Modifiers gives Control.
        /// </summary>
        public Keys KeyCode { get { return KeyData & Keys.KeyCode; } }
        public Keys Modifiers { get { return KeyData & Keys.Modifiers; } }
        /// <summary>
        /// Each test checks its own bit alone, so for Control|Shift|E both Control and Shift are
        /// true.
        /// </summary>
        public bool Control { get { return (KeyData & Keys.Control) == Keys.Control; } }
        public bool Shift { get { return (KeyData & Keys.Shift) == Keys.Shift; } }
        public bool Alt { get { return (KeyData & Keys.Alt) == Keys.Alt; } }
        public bool Handled { get; set; }
        /// <summary>
        /// These two are only stored here; the code that reads them decides what they do.
        /// </summary>
        public bool SuppressKeyPress { get; set; }
    }

    public class KeyPressEventArgs : EventArgs
    {
        public KeyPressEventArgs(char keyChar) { KeyChar = keyChar; }

        public char KeyChar { get; set; }
        public bool Handled { get; set; }
    }

    public class MouseEventArgs : EventArgs
    {
        public MouseEventArgs(MouseButtons button, int clicks, int x, int y, int delta)
        {
            Button = button;
            Clicks = clicks;
            X = x;
            Y = y;
            Delta = delta;
        }

        public MouseButtons Button { get; }
        public int Clicks { get; }
        public int X { get; }
        public int Y { get; }
        public int Delta { get; }
        public Point Location { get { return new Point(X, Y); } }
    }

    public class PaintEventArgs : EventArgs
    {
        public PaintEventArgs(Graphics graphics, Rectangle clipRectangle)
        {
            Graphics = graphics;
            ClipRectangle = clipRectangle;
        }

        public Graphics Graphics { get; }
        public Rectangle ClipRectangle { get; }
    }

    /// <summary>
    /// A mouse pointer shape; the host maps each one to a native cursor by its Name.
    /// </summary>
    public class Cursor
    {
        public Cursor(string name) { Name = name; }

        public string Name { get; }
    }

    public static class Cursors
    {
        /// <summary>
        /// Each cursor is created once, so every read returns the same instance.
        /// </summary>
        public static Cursor Default { get; } = new Cursor("Default");
        public static Cursor WaitCursor { get; } = new Cursor("WaitCursor");
        public static Cursor SizeNS { get; } = new Cursor("SizeNS");
        public static Cursor SizeWE { get; } = new Cursor("SizeWE");
        public static Cursor Hand { get; } = new Cursor("Hand");
    }

    /// <summary>
    /// The grid's own pointer shapes; each names the native cursor closest to its picture.
    /// </summary>
    public static class CustomCursors
    {
        public static Cursor CursorMove { get; } = new Cursor("SizeAll");
        public static Cursor CursorVResize { get; } = new Cursor("HSplit");
        public static Cursor CursorRightArrow { get; } = new Cursor("PanEast");
        public static Cursor CursorCross { get; } = new Cursor("Cross");
        public static Cursor CursorDownArrow { get; } = new Cursor("PanSouth");
    }
}

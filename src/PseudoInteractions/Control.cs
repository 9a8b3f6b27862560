using System;
using AlveTra.PseudoDrawing;

namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// A control that draws nothing itself: the native window that hosts it paints it through
    /// PerformPaint, feeds it input, and repaints when Invalidated is raised.
    /// </summary>
    public class Control
    {
        Size size;

        public string Name { get; set; }
        public string Text { get; set; }
        public Control Parent { get; set; }
        public Point Location { get; set; }
        public bool Visible { get; set; } = true;
        public bool Enabled { get; set; } = true;

        /// <summary>
        /// Set by the host: whether its native control has the keyboard focus.
        /// </summary>
        public Func<bool> NativeFocused;
        /// <summary>
        /// Set by the host: moves the keyboard focus to its native control.
        /// </summary>
        public Func<bool> NativeFocus;

        /// <summary>
        /// Raised with the area to repaint, or null for the whole control.
        /// </summary>
        public event Action<Control, Rectangle?> Invalidated;
        public event EventHandler Resized;

        public Size Size
        {
            get { return size; }
            set
            {
                if (size.Width == value.Width && size.Height == value.Height)
                    return;
                size = value;
                Resized?.Invoke(this, EventArgs.Empty);
            }
        }
        public int Width { get { return size.Width; } set { Size = new Size(value, size.Height); } }
        public int Height { get { return size.Height; } set { Size = new Size(size.Width, value); } }
        public Size ClientSize { get { return size; } set { Size = value; } }
        public Rectangle ClientRectangle { get { return new Rectangle(0, 0, size.Width, size.Height); } }

        public bool Focused { get { return NativeFocused != null && NativeFocused(); } }

        public bool Focus() { return NativeFocus != null && NativeFocus(); }

        public void Invalidate() { Invalidated?.Invoke(this, null); }
        public void Invalidate(bool invalidateChildren) { Invalidated?.Invoke(this, null); }
        public void Invalidate(Rectangle rect) { Invalidated?.Invoke(this, rect); }

        /// <summary>
        /// Asks the host to repaint what is invalid.
        /// </summary>
        public void Update() { Invalidated?.Invoke(this, null); }

        protected virtual void OnPaint(PaintEventArgs e) { }
        protected virtual void OnPaintBackground(PaintEventArgs e) { }
        protected virtual void OnMouseUp(MouseEventArgs e) { }
        protected virtual void OnMouseLeave(EventArgs e) { }
        protected virtual void OnMouseWheel(MouseEventArgs e) { }
        protected virtual void OnKeyDown(KeyEventArgs e) { }
        protected virtual void OnKeyUp(KeyEventArgs e) { }

        public void PerformPaint(PaintEventArgs e) { OnPaintBackground(e); OnPaint(e); }
        public void PerformMouseUp(MouseEventArgs e) { OnMouseUp(e); }
        public void PerformMouseLeave(EventArgs e) { OnMouseLeave(e); }
        public void PerformMouseWheel(MouseEventArgs e) { OnMouseWheel(e); }
        public void PerformKeyDown(KeyEventArgs e) { OnKeyDown(e); }
        public void PerformKeyUp(KeyEventArgs e) { OnKeyUp(e); }
    }

    public class Panel : Control
    {
    }

    /// <summary>
    /// A double-buffered panel: the host paints it through an off-screen buffer.
    /// </summary>
    public class PanelDB : Panel
    {
    }

    public class ScrollEventArgs : EventArgs
    {
        public int NewValue { get; set; }

        public ScrollEventArgs(int newValue) { NewValue = newValue; }
    }

    public delegate void ScrollEventHandler(object sender, ScrollEventArgs e);

    /// <summary>
    /// A scroll bar's state; the host shows it as a native scroll bar and reports the user's
    /// scrolling through Scroll.
    /// </summary>
    public class ScrollBarAdv : Control
    {
        int value;

        public int Minimum { get; set; }
        public int Maximum { get; set; } = 100;
        public int SmallChange { get; set; } = 1;
        public int LargeChange { get; set; } = 10;
        /// <summary>
        /// While false, setting Value raises no ValueChanged.
        /// </summary>
        public bool RaiseEvents { get; set; } = true;

        public event EventHandler ValueChanged;
        public event ScrollEventHandler Scroll;

        public int Value
        {
            get { return value; }
            set
            {
                if (this.value == value)
                    return;
                this.value = value;
                if (RaiseEvents)
                    ValueChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The user scrolled to newValue on the native scroll bar.
        /// </summary>
        public void PerformScroll(int newValue)
        {
            Value = Math.Max(Minimum, Math.Min(Maximum, newValue));
            Scroll?.Invoke(this, new ScrollEventArgs(Value));
        }
    }

    public class HScrollBarAdv : ScrollBarAdv
    {
    }

    public class VScrollBarAdv : ScrollBarAdv
    {
    }
}

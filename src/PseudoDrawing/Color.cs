namespace AlveTra.PseudoDrawing
{
    /// <summary>
    /// A colour kept as one ARGB value, as System.Drawing.Color.ToArgb gives it.
    /// </summary>
    public struct Color
    {
        readonly int argb;

        Color(int argb) { this.argb = argb; }

        public byte A { get { return (byte)(argb >> 24); } }
        public byte R { get { return (byte)(argb >> 16); } }
        public byte G { get { return (byte)(argb >> 8); } }
        public byte B { get { return (byte)argb; } }

        public int ToArgb() { return argb; }

        public static Color FromArgb(int argb) { return new Color(argb); }
        public static Color FromArgb(int red, int green, int blue) { return FromArgb(255, red, green, blue); }
        public static Color FromArgb(int alpha, int red, int green, int blue)
        {
            return new Color((alpha & 255) << 24 | (red & 255) << 16 | (green & 255) << 8 | (blue & 255));
        }

        public static Color Transparent { get { return new Color(0x00FFFFFF); } }
        public static Color White { get { return FromArgb(255, 255, 255); } }
        public static Color Black { get { return FromArgb(0, 0, 0); } }
        public static Color Gray { get { return FromArgb(128, 128, 128); } }
        public static Color LightGray { get { return FromArgb(211, 211, 211); } }
        public static Color DarkGreen { get { return FromArgb(0, 100, 0); } }
        public static Color Blue { get { return FromArgb(0, 0, 255); } }
        public static Color Red { get { return FromArgb(255, 0, 0); } }

        public static bool operator ==(Color a, Color b) { return a.argb == b.argb; }
        public static bool operator !=(Color a, Color b) { return a.argb != b.argb; }
        public override bool Equals(object obj) { return obj is Color && ((Color)obj).argb == argb; }
        public override int GetHashCode() { return argb; }

        public static implicit operator System.Drawing.Color(Color c) { return System.Drawing.Color.FromArgb(c.argb); }
    }

    public static class SystemColors
    {
        public static Color Window { get { return Color.White; } }
    }

    public static class XPTheme
    {
        public static Color SystemColors_CellBackground { get { return Color.FromArgb(232, 240, 250); } }
    }
}

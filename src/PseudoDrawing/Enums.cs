using System;

namespace AlveTra.PseudoDrawing
{
    [Flags]
    public enum FontStyle { Regular = 0, Bold = 1, Italic = 2, Underline = 4, Strikeout = 8 }

    public enum GraphicsUnit { World = 0, Display = 1, Pixel = 2, Point = 3, Inch = 4, Document = 5, Millimeter = 6 }

    public enum StringAlignment { Near = 0, Center = 1, Far = 2 }

    [Flags]
    public enum StringFormatFlags { NoWrap = 0x1000, LineLimit = 0x2000 }

    public enum StringTrimming { None = 0, Character = 1, Word = 2, EllipsisCharacter = 3, EllipsisWord = 4, EllipsisPath = 5 }

    public enum CombineMode { Replace = 0, Intersect = 1, Union = 2, Xor = 3, Exclude = 4, Complement = 5 }

    public enum ButtonBorderStyle { None = 0, Dotted = 1, Dashed = 2, Solid = 3, Inset = 4, Outset = 5 }

    public enum Border3DStyle { RaisedOuter = 1, SunkenOuter = 2, RaisedInner = 4, Raised = 5, Etched = 6, SunkenInner = 8, Bump = 9, Sunken = 10, Adjust = 0x2000, Flat = 0x400A }
}

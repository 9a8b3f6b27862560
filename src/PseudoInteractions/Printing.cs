/*
 * Settings and event data for printing: PageSettings holds a PrinterSettings with the range of
 * pages to print. PrintPageEventArgs gives a page handler the Graphics and the margin bounds, and
 * the handler sets HasMorePages to ask for another page.
 */
using System;
using AlveTra.PseudoDrawing;

namespace AlveTra.PseudoInteractions
{
    /// <summary>
    /// These values are the same as System.Drawing.Printing.PrintRange's.
    /// </summary>
    public enum PrintRange { AllPages = 0, SomePages = 2, Selection = 1, CurrentPage = 0x400000 }

    public class PrinterSettings
    {
        public PrintRange PrintRange { get; set; }
        public int FromPage { get; set; }
        public int ToPage { get; set; }
    }

    public class PageSettings
    {
        public PrinterSettings PrinterSettings { get; set; } = new PrinterSettings();
    }

    public class PrintEventArgs : EventArgs
    {
        public bool Cancel { get; set; }
    }

    public class PrintPageEventArgs : EventArgs
    {
        public PrintPageEventArgs(Graphics graphics, Rectangle marginBounds, PageSettings pageSettings)
        {
            Graphics = graphics;
            MarginBounds = marginBounds;
            PageSettings = pageSettings;
        }

        public Graphics Graphics { get; }
        public Rectangle MarginBounds { get; }
        public PageSettings PageSettings { get; }
        public bool HasMorePages { get; set; }
    }
}

/*
 * Wires the usage panel into the grid screen. The scrollbar value becomes the generator's hScroll
 * and triggers a repaint, and panel resizes update its Width. Each FillBeside builds a new
 * ResourceUsageGen from the current file, view and grid, carrying over the current width and
 * scroll.
 */
using AlveTra.PseudoInteractions;
using AlveTra.Screens;

namespace Velvario.HPV_Solo.Screens.Resource_Usage
{
    /// <summary>
    /// The Resource Usage screen: the resources with their assignments as sub-rows in the grid,
    /// and beside it their work in each cell of the timescale.
    /// </summary>
    public class SResourceUsage : ScreenControl
    {
        public PanelResUsage panelResUsage = new PanelResUsage { Name = "panelResUsage" };

        public SResourceUsage()
        {
            panelResUsage.Parent = this;
            // A Minimum of -10 lets hScroll go negative, to cells left of unit.hDate.
            panelResUsage.hScrollBar = new HScrollBarAdv { Name = "hScrollBar", Minimum = -10, Maximum = 1000, LargeChange = 10, Parent = panelResUsage };
            panelResUsage.hScrollBar.ValueChanged += (s, e) =>
            {
                // Scrolling before the first FillBeside only moves the bar; the generator picks up
                // the value when it is built.
                if (panelResUsage.resUsage == null)
                    return;
                panelResUsage.resUsage.hScroll = panelResUsage.hScrollBar.Value;
                panelResUsage.Invalidate(true);
            };
            panelResUsage.Resized += (s, e) =>
            {
                if (panelResUsage.resUsage != null)
                    panelResUsage.resUsage.Width = panelResUsage.Width;
            };
        }

        protected override void FillBeside()
        {
            // Timescale() runs only on the first fill, not on later refills that replace the
            // generator.
            bool first = panelResUsage.resUsage == null;
            panelResUsage.resUsage = new ResourceUsageGen(File, View, gridControl) { Width = panelResUsage.Width, hScroll = panelResUsage.hScrollBar.Value };
            if (first)
                panelResUsage.Timescale();
        }

        protected override void InvalidateBeside()
        {
            panelResUsage.Invalidate(true);
        }

        public override void ScrollTimescaleLeft() { panelResUsage.hScrollBar.Value--; }

        public override void ScrollTimescaleRight() { panelResUsage.hScrollBar.Value++; }
    }
}

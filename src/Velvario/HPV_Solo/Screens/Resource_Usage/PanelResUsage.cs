/*
 * Paints a resource usage chart by passing the panel's Graphics to a ResourceUsageGen, clipped to
 * the client size. Timescale rewinds the generator's horizontal scroll and date to the file's
 * earliest start, then repaints.
 */
using System;
using AlveTra;
using AlveTra.PseudoInteractions;
using AlveTra.PseudoDrawing;

namespace Velvario.HPV_Solo.Screens.Resource_Usage
{
    public class PanelResUsage : Panel 
    {
        /// <summary>
        /// Reused on each paint: X stays 0, while Y, Width and Height are rewritten in OnPaint.
        /// </summary>
        Rectangle clip = new Rectangle(0, 0, 0, 0);
        private int panelMouseY = -1;
        public HScrollBarAdv hScrollBar;

        public ResourceUsageGen resUsage;

        public PanelResUsage()
            : base()
        {
        }

        /// <summary>
        /// Left empty so the base background erase does not run before OnPaint.
        /// </summary>
        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
        }

        public virtual void Show()
        {
        }

        protected override void OnPaint(PaintEventArgs pevent)
        {
            if (resUsage != null)
            {
                // A repaint region starting at (0, 34) keeps clipping from y = 34; any other
                // region clips from the top.
                if (pevent.ClipRectangle.X == 0)
                    if (pevent.ClipRectangle.Y == 34)
                        clip.Y = 34;
                    else
                        clip.Y = 0;
                else
                    clip.Y = 0;
                clip.Width = this.ClientSize.Width;
                clip.Height = this.ClientSize.Height;
                pevent.Graphics.SetClip(clip, CombineMode.Replace);
                resUsage.Draw(pevent.Graphics);
            }
        }

        /// <summary>
        /// Needs both resUsage and hScrollBar set first. Invalidate(true) repaints child controls
        /// too.
        /// </summary>
        public void Timescale()
        {
            resUsage.hScroll = 0;
            resUsage.unit.hDate = new DateTime(resUsage.mFile.EarliestStart.Ticks);
            hScrollBar.Value = 0;
            this.Invalidate(true);
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            panelMouseY = e.Y;
        }
    }
}

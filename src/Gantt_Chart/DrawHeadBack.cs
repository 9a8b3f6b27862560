/*
 * Base type for drawing a chart header background. It keeps the timescale, the start,
 * earliest-start and project-finish dates, the date pattern, the view and the panel in fields for
 * subclasses to use. The base Draw does nothing, GetTipPoint returns (-1, -1) and GetTipText
 * returns an empty string, so subclasses must override them to get real output. Height reads the
 * panel's height when a panel is set, and the stored height otherwise.
 */
using System;
using AlveTra.Gantt_Chart;
using AlveTra;
using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoInteractions;

using AlveTra.PseudoDrawing;

namespace AlveTra.Gantt_Chart
{
    public class DrawHeadBack
    {
        public Timescale mTimescale;
        protected MPPDatePattern mDatePattern  = null;
        protected System.DateTime mStart;
        public bool mClear = true;
        protected System.DateTime MEarliestStart;
        protected DateTime mProjectFinish;
        public ViewData mView = null;
        public Panel mPanel = null;
        /// <summary>
        /// Default height of 51, read by Height only while mPanel is null; the full constructor
        /// overwrites it.
        /// </summary>
        float mHeight = 51;
        public int mUnitSize = -1;
        public float Height
        {
            get
            {
                if (mPanel != null)
                { return mPanel.Height; }
                else
                { return mHeight; }
            }
        }

        /// <summary>
        /// Leaves every field at its default: no view, timescale or panel, so Height falls back to
        /// 51.
        /// </summary>
        public DrawHeadBack() { }


        public DrawHeadBack(ViewData _View, Timescale _Timescale, DateTime _Start, DateTime _EarliestStart, DateTime _ProjectFinish, MPPDatePattern _DatePattern, Panel _panel, float _Height)
        {
            this.mView = _View;
            this.mTimescale = _Timescale;
            this.mStart = _Start;
            this.MEarliestStart = _EarliestStart;
            this.mProjectFinish = _ProjectFinish;
            this.mPanel = _panel;
            this.mHeight = _Height;
            this.mDatePattern = _DatePattern;
        }
        /// <summary>
        /// Only mStart changes; the earliest-start and project-finish dates stay as given to the
        /// constructor.
        /// </summary>
        public void SetDate(System.DateTime _Date)
        {
            mStart = _Date;
        }
        public System.DateTime GetDate()
        {
            return mStart;
        }
        public virtual void Draw(Graphics g, Boolean DrawNW)
        {
        }
        /// <summary>
        /// Returns (-1, -1) whatever the coordinates are; an overriding subclass supplies a real
        /// point.
        /// </summary>
        public virtual PointF GetTipPoint(int mX, int mY)
        {
            return new PointF(-1f, -1f);
        }
        public virtual string GetTipText(PointF mTip)
        {
            return "";
        }
    }
}

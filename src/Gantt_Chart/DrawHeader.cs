/*
 * Draws a Gantt chart's three-tier timescale header (top, middle and bottom) onto a Graphics and
 * records where each drawn cell lies so hover tooltips can be answered later. The private Draw
 * walks bottom-tier cells rightward from the start date. It closes a middle or top cell whenever
 * that tier's period ends before the next bottom cell does, and places the boundary by converting
 * ticks into pixels. Each drawn cell adds a horizontal span and a date label to per-tier lists.
 * GetTipPoint maps a mouse position to a tier row and list index, and GetTipText reads the
 * matching label, so a Draw must precede them.
 */
using System;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;
using AlveTra.Common;
using AlveTra.Common.DrawShape;
using AlveTra.GridControl;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;

namespace AlveTra.Gantt_Chart
{
    /// <summary>
    /// Timescale header that adds screen and print drawing plus tooltip lookup on top of the
    /// settings held by DrawHeadBack.
    /// </summary>
    public class DrawHeader:DrawHeadBack
    {
        /// <summary>
        /// Tooltip labels per tier (B bottom, M middle, T top). Index i here pairs with index i of
        /// the matching point list below.
        /// </summary>
        private ArrayList mBTipText;
		private ArrayList mMTipText;
		private ArrayList mTTipText;

		/// <summary>
		/// Horizontal spans of the drawn cells, one per tier. Each PointF holds the cell's left x
		/// in X and its right x minus the line width in Y. Both are relative to the draw origin,
		/// without mStartPoint.X added.
		/// </summary>
		private ArrayList mBTipPoint;
		private ArrayList mMTipPoint;
		private ArrayList mTTipPoint;

		/// <summary>
		/// Origin used by both screen Draw overloads. Print supplies its own origin instead.
		/// </summary>
		public PseudoDrawing.PointF mDrawPoint = new PseudoDrawing.PointF(0,0);

        public DrawHeader(ViewData _View, Velvario.MPPPCL.Mpp.Timescale _Timescale,
                          DateTime _Start, DateTime _EarliestStart, DateTime _ProjectFinish,
                          MPPDatePattern _DatePattern, Panel _Panel, float _Height) : base(_View,
                              _Timescale, _Start, _EarliestStart, _ProjectFinish, _DatePattern, _Panel,_Height)
        {
            mBTipText = new ArrayList();
            mBTipPoint = new ArrayList();

            mMTipText = new ArrayList();
            mMTipPoint = new ArrayList();

            mTTipText = new ArrayList();
            mTTipPoint = new ArrayList();
        }

        /// <summary>
        /// Screen drawing at 100% zoom with 17-pixel tiers, using the unit size already held by the
        /// base class.
        /// </summary>
        public override void Draw(Graphics g, bool DrawNW) 
		{
            Draw(g, mDrawPoint, mStart, DrawNW, 100, 100, 17f, mUnitSize);
		}
        
        /// <summary>
        /// Same as the overload above but with a caller-chosen unit size; -1 lets GetUnitSize work
        /// the width out from the zoom.
        /// </summary>
        public void Draw(Graphics g, bool DrawNW, int mUnitSize) 
		{
            Draw(g, mDrawPoint, mStart, DrawNW, 100, 100, 17f, mUnitSize);
		}
        
		/// <summary>
		/// Prints with the unit size already held by the base class.
		/// </summary>
		public void Print(Graphics g,PointF mStartPoint, DateTime mStartDate,int xZoom, int yZoom,float mTierHeight, bool isTimescale = false)
        {
            Print(g, mStartPoint, mStartDate, xZoom, yZoom, mTierHeight, mUnitSize, isTimescale); 
        }

        /// <summary>
        /// Turns off clearing so a print page is not wiped to white before the header is drawn.
        /// mClear is not restored here, so it stays false for later draws.
        /// </summary>
        public void Print(Graphics g, PointF mStartPoint, DateTime mStartDate, int xZoom, int yZoom, float mTierHeight, int mUnitSize, bool isTimescale = false)
        {
            this.mClear = false;
            Draw(g, mStartPoint, mStartDate, true, xZoom, yZoom, mTierHeight, mUnitSize, isTimescale);
        }

		/// <summary>
		/// Shared drawing routine. It sizes fonts and lines from yZoom, and it sizes cells from
		/// xZoom through GetUnitSize. It then fills the width from mStartPoint.X to the clip's
		/// right edge with bottom cells, plus one extra. Top and middle cells are emitted whenever
		/// their boundaries fall inside that range. All six tooltip lists are rebuilt from scratch
		/// on every call.
		/// </summary>
		private void Draw(Graphics g,PointF mStartPoint,DateTime mStartDate,bool DrawNW,int xZoom, int yZoom, float mTierHeight, int mUnitSize, bool forPrinting = false)
		{
            // Zero is rejected outright; any other value below 10 is raised to 10 before sizing
            // cells.
            if (xZoom == 0)
            {
                throw new Exception("DrawHeader.Draw: xZoom must be greater than zero.");
            }
            if (xZoom < 10)
            {
                xZoom = 10;
            }
            // Line width follows yZoom but never exceeds 1 pixel.
			float lineWidth = (yZoom / 100f) < 1 ? (yZoom / 100f) : 1;

			// Stale spans from a previous draw would otherwise map tooltips to cells that are no
			// longer on screen.
			this.mBTipText.Clear();
			this.mBTipPoint.Clear();

			this.mMTipText.Clear();
			this.mMTipPoint.Clear();

			this.mTTipText.Clear();
			this.mTTipPoint.Clear();

			// Tier style indexes: 1 is the bottom tier, 2 the middle and 3 the top, matching the
			// B/M/T variable prefixes.
			TextStyle mBTS = TextStyles.GetTierStyle(mView,1);
            FontStyle mBFS = FontStyle.Regular;
			if (mBTS.Bold) {mBFS |= FontStyle.Bold;}
			if (mBTS.Italic) {mBFS |= FontStyle.Italic;}
			if (mBTS.Underline) {mBFS |= FontStyle.Underline;}

			TextStyle mMTS = TextStyles.GetTierStyle(mView,2);
            FontStyle mMFS = FontStyle.Regular;
			if (mMTS.Bold) {mMFS |= FontStyle.Bold;}
			if (mMTS.Italic) {mMFS |= FontStyle.Italic;}
			if (mMTS.Underline) {mMFS |= FontStyle.Underline;}

			TextStyle mTTS = TextStyles.GetTierStyle(mView,3);
            FontStyle mTFS = FontStyle.Regular;
			if (mTTS.Bold) {mTFS |= FontStyle.Bold;}
			if (mTTS.Italic) {mTFS |= FontStyle.Italic;}
			if (mTTS.Underline) {mTFS |= FontStyle.Underline;}

			// Font size is capped at 8 points and then scaled by yZoom. For example, a 10-point
			// style at yZoom 150 gives 8 × 1.5 = 12 points.
			Font mBottomFont = new Font(mBTS.FontName,(mBTS.FontSize > 8 ? 8 : mBTS.FontSize) * yZoom / 100f,mBFS,GraphicsUnit.Point);
			Font mMiddleFont = new Font(mMTS.FontName,(mMTS.FontSize > 8 ? 8 : mMTS.FontSize) * yZoom / 100f,mMFS,GraphicsUnit.Point);
			Font mTopFont    = new Font(mTTS.FontName,(mTTS.FontSize > 8 ? 8 : mTTS.FontSize) * yZoom / 100f,mTFS,GraphicsUnit.Point);

			SolidBrush mBBrush = new SolidBrush(ConvertMPP.Color(mBTS.CellColor));
			SolidBrush mMBrush = new SolidBrush(ConvertMPP.Color(mMTS.CellColor));
			SolidBrush mTBrush = new SolidBrush(ConvertMPP.Color(mTTS.CellColor));

			DateTime mBStart,mBEnd;
			DateTime mMStart,mMEnd;
			DateTime mTStart,mTEnd;

			RectangleF mTimescaleRect;
			RectangleF mMTimescaleRect;
			RectangleF mBTimescaleRect;

			StringFormat mSFT;
			StringFormat mSFM;
			StringFormat mSFB;

			float mBSize;
			float mMStartX;
			float mMStartXOld;
			float mEndX;
			float mBStartX;
			float mBEndX;
			double mCount;
			string mBText;
			string mMText;
			string mTText;
			bool mTopB = false;
			bool mTopE = false;

			// With Show equal to 1, the bottom tier takes the middle tier's units. This writes
			// into the shared timescale object, so the change outlives this call.
			if (mTimescale.Show == 1) 
			{
				mTimescale.BottomTier.Units = mTimescale.MiddleTier.Units;
			}

            // Bottom cells begin exactly at the requested date. The other tiers are aligned to
            // their own period grid anchored on the earliest start.
            mBStart = mStartDate;

            // Middle and top starts are first snapped to a period boundary counted from the
            // earliest start. They are then jumped forward by whole periods toward mBStart and
            // stepped back until they no longer lie after it. Each ends on the period that
            // contains, or begins at, the bottom start.
            mMStart = GanttUnit.SetStartCount(MEarliestStart, mTimescale.MiddleTier.Units, mTimescale.MiddleYearStartMonth, mTimescale.WeekStart, mTimescale.MiddleTier.Count);
            mTStart = GanttUnit.SetStartCount(MEarliestStart, mTimescale.TopTier.Units, mTimescale.TopYearStartMonth, mTimescale.WeekStart, mTimescale.TopTier.Count);

            int mX = GanttUnit.UnitsDifCount(mMStart, mBStart, mTimescale.MiddleTier.Units, mTimescale.MiddleTier.Count);
            mMStart = GanttUnit.AddUnit(mMStart, mTimescale.MiddleTier.Units, (mTimescale.MiddleTier.Count * mX));
            while (mMStart.Ticks > mBStart.Ticks)
            {
                mMStart = GanttUnit.AddUnit(mMStart, mTimescale.MiddleTier.Units, (mTimescale.MiddleTier.Count * -1));
            }
            int mY = GanttUnit.UnitsDifCount(mTStart, mBStart, mTimescale.TopTier.Units, mTimescale.TopTier.Count);
            mTStart = GanttUnit.AddUnit(mTStart, mTimescale.TopTier.Units, (mTimescale.TopTier.Count * mY));
            while (mTStart.Ticks > mBStart.Ticks)
            {
                mTStart = GanttUnit.AddUnit(mTStart, mTimescale.TopTier.Units, (mTimescale.TopTier.Count * -1));
            }

            // End of the first cell in each tier: start plus one tier step of Count units.
            mBEnd = GanttUnit.AddUnit(mBStart, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);
            mMEnd = GanttUnit.AddUnit(mMStart, mTimescale.MiddleTier.Units, mTimescale.MiddleTier.Count);
            mTEnd = GanttUnit.AddUnit(mTStart, mTimescale.TopTier.Units, mTimescale.TopTier.Count);

            //DT5824 -- set and pass down the Unit Size
            mBSize = GanttUnit.GetUnitSize(mTimescale, mDatePattern, xZoom, mUnitSize != -1, mUnitSize);

            // Ticks in one bottom step, measured backwards from mBStart, used as the
            // ticks-to-pixels divisor. For example, with a one-day bottom unit of Count 1, mBack
            // is 864,000,000,000 ticks and each pixel covers mBack / mBSize ticks.
            DateTime mBStartBack = GanttUnit.AddUnit(mBStart, mTimescale.BottomTier.Units,
                mTimescale.BottomTier.Count * -1);
            double mBack = mBStart.Ticks - mBStartBack.Ticks;

			// Pixel width available to the right of the origin. Dividing it by the cell width,
			// plus one, gives the number of bottom cells to draw, so the last one overhangs the
			// edge.
			float ebx = g.ClipBounds.Right - (mStartPoint.X) + 1;
			
			if (mBSize == 0)
			{
				throw new Exception("DrawHeader.Draw: mBSize is 0. Avoided divide by 0.");
			}

			float mUnits = ebx / mBSize + 1;
			float mBStartXOld = mBStartX = 0;
			
			if (mBack == 0)
			{
				throw new Exception("DrawHeader.Draw: mBTicks is 0. Avoided divide by 0.");
			}
            // Left edges of the first middle and top cells are negative when those periods began
            // before mBStart. For example, with 20-pixel day cells and a week that began 3 days
            // earlier, mMStartX is -60. The top tier's running boundary is kept in mBEndX.
            mMStartX = mBStartXOld - (int)((mBStart.Ticks - mMStart.Ticks) / mBack * mBSize);
            mBEndX =  mBStartXOld - (int)((mBStart.Ticks - mTStart.Ticks) / mBack * mBSize);
			// Each tier's text row starts at its configured top (scaled by yZoom) plus one line
			// width below the origin. X and Width are filled in per cell inside the loop.
			mTimescaleRect = new RectangleF(0,mTimescale.TopTopTier * yZoom / 100f + lineWidth + mStartPoint.Y, 0, mTierHeight - lineWidth);
			mSFT = new StringFormat();
			mSFT.Alignment = (StringAlignment)mTimescale.TopTier.Align;
			mSFT.FormatFlags = StringFormatFlags.LineLimit;
			mSFT.Trimming = StringTrimming.Character;
			
			mMTimescaleRect = new RectangleF(0,mTimescale.TopMiddleTier * yZoom / 100f + lineWidth + mStartPoint.Y, 0, mTierHeight - lineWidth);
			mSFM = new StringFormat();
			mSFM.Alignment = (StringAlignment)mTimescale.MiddleTier.Align;
			mSFM.FormatFlags = StringFormatFlags.LineLimit;
			mSFM.Trimming = StringTrimming.Character;
			
			mBTimescaleRect = new RectangleF(0,mTimescale.TopBottomTier * yZoom / 100f + lineWidth + mStartPoint.Y, 0, mTierHeight - lineWidth);
			mSFB = new StringFormat();
			mSFB.Alignment = (StringAlignment)mTimescale.BottomTier.Align;
			mSFB.FormatFlags = StringFormatFlags.LineLimit;
			mSFB.Trimming = StringTrimming.Character;

			// Clear is skipped when printing, since Print sets mClear to false.
			if (mClear)
			{
				g.Clear(Color.White);
			}
			
			// Gray pens are the fallback when no view supplies gridline settings. The vertical pen
			// draws tick lines and the horizontal pen draws tier separators.
			Pen gridColorPen = new Pen(Color.Gray);

			if (mView != null)
			{
				gridColorPen = ScreenGantt.GetPen(mView.GGridlines.TitleVertical.Color, mView.GGridlines.TitleVertical.Type, mView.GGridlines.ColorRGB);
				gridColorPen.Width = lineWidth;
			}
			
			Pen titleGridColorPen = new Pen(Color.Gray);

			if (mView != null)
			{
				titleGridColorPen = ScreenGantt.GetPen(mView.GGridlines.TitleHorizontal.Color, mView.GGridlines.TitleHorizontal.Type, mView.GGridlines.ColorRGB);
				titleGridColorPen.Width = lineWidth;
			}

			// Each pass draws one bottom cell, then checks whether the top or middle period ends
			// before the next bottom cell ends.
			for (int x = 0;x < mUnits; x++) 
			{
				// Stops once the current bottom end leaves the file's allowed date range, so no
				// labels are produced for dates outside it.
				if (mBEnd < MPPFile.MinAllowedDate || mBEnd > MPPFile.MaxAllowedDate)
				{
					break;
				}

				mBStartXOld = mBStartX;
				mBStartX = mBStartXOld + mBSize;

				// Text is inset by two line widths on each side of the cell so it does not touch
				// the tick lines.
				mBTimescaleRect.X = mBStartXOld + 2f * lineWidth + mStartPoint.X;
				mBTimescaleRect.Width = mBStartX - mBStartXOld - 4f * lineWidth;

				// For ScheduleFinish labels with a file loaded, the reference date is the file's
				// saved start date; otherwise the earliest start is used.
				mBText = mDatePattern.GetTimescaleText(mTimescale.BottomTier.Label,mBStart, mTimescale.BottomTier.Label == (int)TimescaleLabelTypes.ScheduleFinish && Global.app.mFile != null ? Global.app.mFile.ProjectHeader.SavedStartDate : MEarliestStart, mProjectFinish);

				if (mTimescale.BottomTier.TickLines && mTimescale.ShowBottomTier)
				{
					g.DrawLine(gridColorPen, mBStartX - lineWidth + mStartPoint.X 
						,mTimescale.TopBottomTier * yZoom / 100f + mStartPoint.Y
						,mBStartX - lineWidth + mStartPoint.X
						,mTimescale.BottomBottomTier * yZoom / 100f - lineWidth + mStartPoint.Y);

				}
				if (mTimescale.ShowBottomTier)
				{
                    // On Windows and iOS the platform overload receives the forPrinting flag, and
                    // the text box is shifted left by one line width.
                    if (Global.Platform == Platform.Windows || Global.Platform == Platform.IOS)
						g.DrawString(mBText,mBottomFont,mBBrush, new RectangleF(mBTimescaleRect.X - lineWidth, mBTimescaleRect.Y, mBTimescaleRect.Width, mBTimescaleRect.Height),mSFB,0,forPrinting);
					else
						g.DrawString(mBText,mBottomFont,mBBrush,mBTimescaleRect,mSFB);
				}

				// The span ends one line width before the right edge, so adjacent spans do not
				// share an x value.
				this.mBTipPoint.Add(new PointF(mBStartXOld, mBStartX - lineWidth));
				this.mBTipText.Add(mBStart.ToString("d"));

				// The new bottom start equals the previous end, so mBStartX is now the x of
				// mBStart for the boundary maths that follow.
				mBStart = mBEnd;
				mBEnd = GanttUnit.AddUnit(mBStart,mTimescale.BottomTier.Units,mTimescale.BottomTier.Count);

				// Runs when the top period ends before the next bottom cell does, so the top
				// boundary falls inside or before that cell. Its x is mBStartX plus the fraction
				// of a bottom unit it reaches. For example, 12 hours into a 20-pixel day cell adds
				// 10 pixels.
				if (mTEnd.Ticks < mBEnd.Ticks)
				{
					mCount = (mTEnd.Ticks - mBStart.Ticks) / mBack;
					mEndX = mBEndX;
					mBEndX = mBStartX + (int)(mCount * mBSize);

					mTimescaleRect.X = mEndX + 2 * lineWidth + mStartPoint.X;
					mTimescaleRect.Width = mBEndX - mEndX - 4 * lineWidth;

					mTText = mDatePattern.GetTimescaleText(mTimescale.TopTier.Label,mTStart, mTimescale.TopTier.Label == (int)TimescaleLabelTypes.ScheduleFinish && Global.app.mFile != null ? Global.app.mFile.ProjectHeader.SavedStartDate : MEarliestStart, mProjectFinish);

					if (mTimescale.TopTier.TickLines && mTimescale.ShowTopTier)
					{
						g.DrawLine(gridColorPen, mBEndX - lineWidth + mStartPoint.X
							,mTimescale.TopTopTier * yZoom / 100f + mStartPoint.Y
							,mBEndX - lineWidth + mStartPoint.X
							,mTimescale.BottomTopTier * yZoom / 100f - lineWidth + mStartPoint.Y);

					}
					if (mTimescale.ShowTopTier)
					{
						g.DrawString(mTText,mTopFont,mTBrush,mTimescaleRect,mSFT,0,forPrinting);

					}

					this.mTTipPoint.Add(new PointF(mEndX, mBEndX - lineWidth));
					this.mTTipText.Add(mTStart.ToString("d") + " - " + mTEnd.ToString("d"));

					mTStart = mTEnd;
					mTEnd = GanttUnit.AddUnit(mTStart,mTimescale.TopTier.Units,mTimescale.TopTier.Count);
					
					// True only when a top boundary closes on the final pass. If it stays false,
					// the open top period is drawn after the loop.
					mTopB = (x == mUnits - 1);
				}
				// Middle tier follows the same boundary placement as the top tier, keeping its
				// previous boundary in mMStartXOld as the cell's left edge.
				if (mMEnd.Ticks < mBEnd.Ticks)
				{
					mCount = (mMEnd.Ticks - mBStart.Ticks) / mBack;
					
					mMStartXOld = mMStartX;
					mMStartX = mBStartX + (int)(mCount * mBSize);

					mMTimescaleRect.X = mMStartXOld + 2 * lineWidth + mStartPoint.X;
					mMTimescaleRect.Width = mMStartX - mMStartXOld - 4 * lineWidth;

					mMText = mDatePattern.GetTimescaleText(mTimescale.MiddleTier.Label,mMStart, mTimescale.MiddleTier.Label == (int)TimescaleLabelTypes.ScheduleFinish && Global.app.mFile != null ? Global.app.mFile.ProjectHeader.SavedStartDate :MEarliestStart, mProjectFinish);

					if (mTimescale.MiddleTier.TickLines && mTimescale.ShowMiddleTier)
					{
						g.DrawLine(gridColorPen, mMStartX - lineWidth + mStartPoint.X
										,mTimescale.TopMiddleTier * yZoom / 100f + mStartPoint.Y 
										,mMStartX - lineWidth + mStartPoint.X
										,mTimescale.BottomMiddleTier * yZoom / 100f - lineWidth + mStartPoint.Y);

					}
					if (mTimescale.ShowMiddleTier)
					{
						g.DrawString(mMText,mMiddleFont,mMBrush,mMTimescaleRect,mSFM,0,forPrinting);
					}

					this.mMTipPoint.Add(new PointF(mMStartXOld, mMStartX - lineWidth));
					this.mMTipText.Add(mMStart.ToString("d") + " - " + mMEnd.ToString("d"));

					mMStart = mMEnd;
					mMEnd = GanttUnit.AddUnit(mMStart,mTimescale.MiddleTier.Units,mTimescale.MiddleTier.Count);
					mTopE = (x == mUnits - 1);
				}

			}
			// Draws the top cell still open at the right edge, extended to where its period ends
			// even past the clip. Its tick line uses a plain gray pen and runs from the origin's y
			// for one tier height.
			if (!mTopB)
			{
				mCount = (mTEnd.Ticks - mBStart.Ticks) / mBack;
				mEndX = mBEndX;
				mBEndX = mBStartX + (int)(mCount * mBSize);
				mTimescaleRect.X = mEndX + 2 * lineWidth + mStartPoint.X;
				mTimescaleRect.Width = mBEndX - mEndX - 4 * lineWidth;

				mTText = mDatePattern.GetTimescaleText(mTimescale.TopTier.Label,mTStart, mTimescale.TopTier.Label == (int)TimescaleLabelTypes.ScheduleFinish && Global.app.mFile != null ? Global.app.mFile.ProjectHeader.SavedStartDate : MEarliestStart,mProjectFinish);
				
				if (mTimescale.TopTier.TickLines && mTimescale.ShowTopTier)
				{
					g.DrawLine(Pens.Gray, mBEndX - lineWidth + mStartPoint.X
						,0f + mStartPoint.Y 
						,mBEndX - lineWidth + mStartPoint.X
						,mTierHeight - lineWidth  + mStartPoint.Y);
				}
				if (mTimescale.ShowTopTier)
				{
					g.DrawString(mTText,mTopFont,mTBrush,mTimescaleRect,mSFT,0,forPrinting);

				}

				this.mTTipPoint.Add(new PointF(mEndX, mBEndX - lineWidth));
				this.mTTipText.Add(mTStart.ToString("d") + " - " + mTEnd.ToString("d"));
			}
			// Same trailing step for the middle tier's open period.
			if (!mTopE)
			{
				mCount = (mMEnd.Ticks - mBStart.Ticks) / mBack;
				mMStartXOld = mMStartX;
				mMStartX = mBStartX + (int)(mCount * mBSize);
				mMTimescaleRect.X = mMStartXOld + 2 * lineWidth + mStartPoint.X;
				mMTimescaleRect.Width = mMStartX - mMStartXOld - 4 * lineWidth;

				mMText = mDatePattern.GetTimescaleText(mTimescale.MiddleTier.Label, mMStart, mTimescale.MiddleTier.Label == (int)TimescaleLabelTypes.ScheduleFinish && Global.app.mFile != null ? Global.app.mFile.ProjectHeader.SavedStartDate : MEarliestStart, mProjectFinish);
				if (mTimescale.MiddleTier.TickLines && mTimescale.ShowMiddleTier)
				{
					g.DrawLine(Pens.Gray, mMStartX - lineWidth + mStartPoint.X
									,0f + mStartPoint.Y 
									,mMStartX - lineWidth + mStartPoint.X
									,mTierHeight - lineWidth + mStartPoint.Y);

				}
				if (mTimescale.ShowMiddleTier)
				{
					g.DrawString(mMText,mMiddleFont,mMBrush,mMTimescaleRect,mSFM,0,forPrinting);

				}

				this.mMTipPoint.Add(new PointF(mMStartXOld, mMStartX - lineWidth));
				this.mMTipText.Add(mMStart.ToString("d") + " - " + mMEnd.ToString("d"));
			}

			// Draw Separation Lines
			if (mTimescale.ScaleSeparator)
			{
				// Separators are horizontal lines along the top and bottom edges of each shown
				// tier, spanning the full drawn width.
				if (mTimescale.ShowTopTier)
				{
					g.DrawLine(titleGridColorPen, 0f + mStartPoint.X
						,mTimescale.TopTopTier * yZoom / 100f - lineWidth + mStartPoint.Y
						,ebx - lineWidth + mStartPoint.X
						,mTimescale.TopTopTier * yZoom / 100f - lineWidth + mStartPoint.Y);
					g.DrawLine(titleGridColorPen, 0f + mStartPoint.X
						,mTimescale.BottomTopTier * yZoom / 100f - lineWidth + mStartPoint.Y
						,ebx - lineWidth + mStartPoint.X
						,mTimescale.BottomTopTier * yZoom / 100f - lineWidth + mStartPoint.Y);
				}
				// Middle-tier edges get their own lines only when the middle tier is the sole tier
				// shown.
				if (mTimescale.ShowMiddleTier && !mTimescale.ShowTopTier && !mTimescale.ShowBottomTier)
				{
					g.DrawLine(titleGridColorPen, 0f + mStartPoint.X
						,mTimescale.TopMiddleTier * yZoom / 100f - lineWidth + mStartPoint.Y
						,ebx - lineWidth + mStartPoint.X
						,mTimescale.TopMiddleTier * yZoom / 100f - lineWidth + mStartPoint.Y);
					g.DrawLine(titleGridColorPen, 0f + mStartPoint.X
						,mTimescale.BottomMiddleTier * yZoom / 100f - lineWidth + mStartPoint.Y
						,ebx - lineWidth + mStartPoint.X
						,mTimescale.BottomMiddleTier * yZoom / 100f - lineWidth + mStartPoint.Y);
				}
				if (mTimescale.ShowBottomTier)
				{
					g.DrawLine(titleGridColorPen, 0f + mStartPoint.X
						,mTimescale.TopBottomTier * yZoom / 100f - lineWidth + mStartPoint.Y
						,ebx - lineWidth + mStartPoint.X
						,mTimescale.TopBottomTier * yZoom / 100f - lineWidth + mStartPoint.Y);
					g.DrawLine(titleGridColorPen, 0f + mStartPoint.X
						,mTimescale.BottomBottomTier * yZoom / 100f - lineWidth + mStartPoint.Y
						,ebx - lineWidth + mStartPoint.X
						,mTimescale.BottomBottomTier * yZoom / 100f - lineWidth + mStartPoint.Y);
				}
			}

		}

		/// <summary>
		/// Tier codes in mTip.Y are 0 for top, 1 for middle and 2 for bottom; mTip.X is the index
		/// into that tier's label list. Any other Y, or an out-of-range index, yields an empty
		/// string. For example, (3, 2) returns the fourth bottom cell's date.
		/// </summary>
		public override string GetTipText(PointF mTip)
		{
			string mRes = "";

			if (mTip.Y == 1f)
			{
				if (mTip.X >= 0 && mTip.X < this.mMTipText.Count)
				{
					mRes = (string)this.mMTipText[(int)mTip.X];
				}
			}

			if (mTip.Y == 2f)
			{
				if (mTip.X >= 0 && mTip.X < this.mBTipText.Count)
				{
					mRes = (string)this.mBTipText[(int)mTip.X];
				}
			}

			if (mTip.Y == 0f)
			{
				if (mTip.X >= 0 && mTip.X < this.mTTipText.Count)
				{
					mRes = (string)this.mTTipText[(int)mTip.X];
				}
			}
			return mRes;
		}
        
        /// <summary>
        /// Returns the tier code in Y and the index of the cell whose span contains mX in X. X
        /// stays -1 when no span matches. mX must use the same origin as the stored spans.
        /// </summary>
        public override PointF GetTipPoint(int mX, int mY)
		{
			PointF mRes = new PointF(-1,-1);
			int mTe = -1;

			// Integer division by the fixed 17-pixel tier height turns the y position into a
			// visual row.
			mRes.Y = mY / 17;

			if (!mTimescale.ShowTopTier)
			{
				mRes.Y = mRes.Y + 1;
			}
			if (!mTimescale.ShowMiddleTier && mRes.Y >= 1)
			{
				mRes.Y = mRes.Y + 1;
			}
			// Tier rows are counted from the top, so hiding the top tier shifts every visible row
			// up by one: with the top tier hidden, row 0 on screen is the middle tier (1), and
			// with both top and middle hidden it is the bottom tier (2). Hiding only the middle
			// tier leaves row 0 on the top tier and makes row 1 the bottom tier.
			if (mRes.Y == 0)
			{
				// Linear scan over the tier's spans; the index of the last matching span is kept.
				// Rows that map past 2 match no tier and return X = -1.
				foreach (PointF mItem in this.mTTipPoint)
				{
					mTe++;
					if (mX >= mItem.X && mX <= mItem.Y)
					{
						mRes.X = mTe;
					}
				}
			}
			if (mRes.Y == 1)
			{
				foreach (PointF mItem in this.mMTipPoint)
				{
					mTe++;
					if (mX >= mItem.X && mX <= mItem.Y)
					{
						mRes.X = mTe;
					}
				}
			}
			if (mRes.Y == 2)
			{
				foreach (PointF mItem in this.mBTipPoint)
				{
					mTe++;
					if (mX >= mItem.X && mX <= mItem.Y)
					{
						mRes.X = mTe;
					}
				}
			}
			return mRes;		
		}
    }
}

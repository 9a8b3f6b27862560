/*
 * Lays out and paints a scheduling chart for one view pane: row gridlines, timescale background,
 * task, resource or assignment bars, dependency links, free drawings and progress lines, on screen
 * through Draw and to paper through the two Print methods. The layout loops walk AllTasks in step
 * with mCollapsed, the parallel array that says which rows are hidden and what visible-row number
 * each shown row has; Init builds it and Expand and Collapse renumber it. A task row's height is a
 * count of bar slots plus text lines above and below them, recomputed the same way in each loop,
 * and x positions are the day distance from the first visible date times the bottom-tier step.
 * DrawTasks zeroes each bar's drawn geometry on the task objects before the bar painters run, and
 * DrawDrawings and the blank checks read those fields afterwards. The paged Print keeps its
 * current date between calls and restarts it only when the first task row changes or no header
 * exists yet.
 */
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.Mpp;
using AlveTra.PseudoDrawing;
using System;

namespace AlveTra.Gantt_Chart
{
    /// <summary>
    /// Instance state is shared between screen drawing and printing: mDrawBack serves both, while
    /// the paged Print also keeps mPrintDate, mPrevLine and mPrintHead from one call to the next.
    /// Dispose releases only the visibility array, so an instance is not meant to draw after it.
    /// </summary>
    public class Gantt : IDisposable
    {
        /// <summary>
        /// Pane that owns this chart; Init reads its IsLower flag to choose between the view's
        /// lower and upper timescale, and DrawTasks reads its view's screen type to pick the
        /// InfoSheet layout.
        /// </summary>
        private Screens.ScreenControl Screen;
        /// <summary>
        /// Timescale chosen in Init; every layout method derives the bottom-tier step from it, and
        /// its Draw flag decides whether the background is painted under the bars (0) or over them
        /// (1).
        /// </summary>
        public Timescale mTimescale;
        private string Name = "Gantt class";
        /// <summary>
        /// Background painter used by Draw and by both Print methods; Init creates it with mDate as
        /// its first date and the project's earliest start and finish as its range.
        /// </summary>
        public DrawBackground mDrawBack;
        /// <summary>
        /// Grid paired with this chart; DrawBarRows reads its TRowEmpty height to continue the
        /// bar-row lines below the last task, so it must be set before Draw runs for any
        /// non-InfoSheet view.
        /// </summary>
        public GridControl.GridControl linkedGrid;
        /// <summary>
        /// First date of the visible area; Draw passes it to every layer as the zero point of the x
        /// axis, so a task starting one day later sits one day's step to the right.
        /// </summary>
        public DateTime mDate;
        public DateTime mStart;
        private int mStartTask;
        private int mFinishTask;
        public int mPrintStartTask;
        public int mPrintFinishTask;
        /// <summary>
        /// Date range of the paged Print, computed when a new task band starts; mPrintDate is the
        /// left edge of the next page and advances by one page width on each call until it reaches
        /// mPrintFinish.
        /// </summary>
        public DateTime mPrintStart;
        public DateTime mPrintFinish;
        public DateTime mPrintDate;
        /// <summary>
        /// Header painter kept between paged Print calls; while it is null the next call rebuilds
        /// the page range, the header and the background for the print area.
        /// </summary>
        private DrawHeader mPrintHead;
        private DrawBackground mPrintBack;
        /// <summary>
        /// View name captured in Init; NumberOfRowsForRowChanged looks up and stores the per-view
        /// Format under this key.
        /// </summary>
        private string ViewName;
        /// <summary>
        /// Copy of the row list made in Init; its order defines the real row indexes that
        /// Highlight, mCollapsed and RowIndexForYPosition all use.
        /// </summary>
        public ArrayList AllTasks;
        public PseudoInteractions.PanelDB panelTasks;
        /// <summary>
        /// Visible-row number of the top row on screen; Draw hands it to each layer as the start
        /// row, and the loops compare it with Collaps.Index to skip rows scrolled above.
        /// </summary>
        public int vScroll;
        public int hScroll;
        public bool OnlyDrawHighlight;
        public bool MouseDrag;
        /// <summary>
        /// Drag feedback points; when the Link rectangle is not empty, Draw paints a gray two-pixel
        /// line from MouseDownLocation to MouseLocation over the finished chart.
        /// </summary>
        public PseudoDrawing.Point MouseDownLocation;
        public PseudoDrawing.Point MouseLocation;
        public BarAction Action;
        /// <summary>
        /// Rectangles around the tasks involved in a drag; Draw outlines each non-empty one in gray
        /// after all layers, one pixel shorter than stored so the bottom edge stays inside the row.
        /// </summary>
        public Rectangle FirstTask;
        public Rectangle SecondTask;
        public Rectangle Link;
        public bool isSplitting;
        public int mVisibleCount;      // count of visible lines
        public int mVisNow;            // count of lines drawn last time

        /// <summary>
        /// Relations handled by the latest DrawLinks2 pass; it is cleared at the start of that pass
        /// and in Init, and each entry carries in RelRegion the path its segments were added to.
        /// </summary>
        public ArrayList allRelations = new ArrayList();
        /// <summary>
        /// Real row index to shade as highlighted, or -1 for none; both Print methods pass -1
        /// directly so printed pages never show it.
        /// </summary>
        public int HighlightOld = -1;
        public int Highlight = -1;

        /// <summary>
        /// Per-row visibility record, one per entry of AllTasks. Level 0 means shown; Collapse
        /// raises it once per enclosing collapse and Expand lowers it, so a row inside two
        /// collapsed parents needs both expanded. Init sets -1 on a hidden project summary row.
        /// Index is the visible-row number; after renumbering, hidden rows repeat the number of the
        /// shown row before them.
        /// </summary>
        public struct Collaps
        {
            public int Level;
            public int Index;
        }

        /// <summary>
        /// Per-row result of the first DrawLinks2 pass. IndexInScreen holds the laid-out row count
        /// minus one at that row: -1 before any row is laid out, and rows after the area keep the
        /// last value. Y is the link anchor relative to the area top, or a point just above or
        /// below the area for rows not laid out.
        /// </summary>
        public class LinksStructure
        {
            public Task mTask;
            public int IndexInScreen;
            public float Y;
        }

        public enum BarAction
        {
            DEFAULT,
            RESIZE,
            MOVE,
            PROGRESS,
            MOVING,
            LINKING,
            SPLIT
        }
        /// <summary>
        /// Both dates start at the project's earliest start, so the first screen shows the project
        /// from its beginning; Init does the rest of the setup.
        /// </summary>
        public Gantt(MPPFile File, ViewData View, PseudoInteractions.PanelDB panelTasks, ArrayList AllTasks, Screens.ScreenControl _Screen)
        {
            mDate = File.EarliestStart;
            mStart = File.EarliestStart;
            Init(File, View, panelTasks, AllTasks, _Screen);
        }

        private MPPFile mFile;
        private ViewData mView;
        /// <summary>
        /// Init sets this to 1 when it hides a project summary in the first slot; it starts at 0.
        /// Expand and Collapse add it to the caller's index and renumber from it, so that first
        /// slot keeps Level -1 and Index -1.
        /// </summary>
        private int mDStart;
        /// <summary>
        /// Parallel to AllTasks and built with the same length; DrawLinks2 and
        /// NumberOfRowsForRowChanged check that the two lengths still match before using them
        /// together.
        /// </summary>
        public Collaps[] mCollapsed;

        

        /// <summary>
        /// Bottom-tier step in pixels from the latest DrawTasks call, zoom included; 16 until the
        /// first call.
        /// </summary>
        public float Step = 16;
        /// <summary>
        /// Set in Init: taskItems is true for every screen type but Calendar, and resourceItems
        /// when the first list entry is a Resource. The layout methods test taskItems first, then
        /// resourceItems, and otherwise treat the entries as ResourceAssignment objects.
        /// </summary>
        private bool resourceItems;
        private bool taskItems = true;
        /// <summary>
        /// Инициализация
        /// </summary>
        /// <param name="File"></param>
        /// <param name="View"></param>
        /// <param name="panelTasks"></param>
        /// <param name="AllTasks"></param>
        public void Init(MPPFile File, ViewData View, PseudoInteractions.PanelDB panelTasks, ArrayList AllTasks, Screens.ScreenControl _Screen)
        {
            taskItems = View.ScreenType != ScreenTypes.Calendar;
            // An empty list counts as not holding resources.
            if (AllTasks.Count > 0)
            {
                resourceItems = AllTasks[0] is Resource;
            }
            else
            {
                resourceItems = false;
            }

            Screen = _Screen;



            int addPoint = 0;
            mView = View;
            mFile = File;
            this.panelTasks = panelTasks;

            // Later layout reads this copy, while the link-colour loop at the end of Init iterates
            // the list passed in.
            this.AllTasks = AllTasks.Clone();

            // One visibility slot per entry, all shown at first with Index equal to the position.
            mVisibleCount = AllTasks.Count;
            mCollapsed = new Collaps[mVisibleCount];
            // A first task with UniqueID 0 is treated as the project summary; when the header says
            // not to show it, every Index shifts down by one and its Level becomes -1 so the draw
            // loops skip it. With five tasks that gives Indexes -1, 0, 1, 2, 3, Level -1 on the
            // first, and mVisibleCount 4.
            if (AllTasks.Count > 0 && taskItems && ((Task)AllTasks[0]).UniqueID == 0 && !mFile.ProjectHeader.ShowProjectSummaryTask)
            {
                addPoint = -1;
                mDStart = 1;
            }
            for (int i = 0; i < mCollapsed.Length; i++)
            {
                mCollapsed[i].Level = 0;
                mCollapsed[i].Index = i + addPoint;
            }
            mVisibleCount += addPoint;
            // Guard for an empty list, where there is no first slot to adjust.
            if (mCollapsed.Length > 0)
            {
                mCollapsed[0].Level += addPoint;
            }

            // The lower pane of a split window uses the view's lower timescale, the upper pane the
            // main one.
            mTimescale = Screen.IsLower ? mView.LowerTimescale : mView.Timescale;
            // Starts from the Gantt default minimum size; Draw may raise it to the usage default
            // for the current pass.
            mTimescale.MinSize = global::Velvario.MPPPCL.Mpp.Timescale.GANTT_DEFAULT_SIZE;

            mDrawBack = new DrawBackground(mView, mTimescale,
                mDate, mFile.EarliestStart, mFile.ProjectHeader.FinishDate, mFile.DatePattern, panelTasks);
            mStartTask = 0;
            mFinishTask = AllTasks.Count;
            mPrintStartTask = 0;
            mPrintFinishTask = AllTasks.Count;

            ViewName = mView.Name;

            // Cleared so that no relation from an earlier view remains until the next link pass
            // fills it.
            allRelations.Clear();

            // Calendar screens return here, before any link colours are prepared.
            if (mView.ScreenType == ScreenTypes.Calendar)
            {
                return;
            }



            // Colours are computed only for tasks that lack an entry for this view name, so a
            // second Init on the same view reuses them.
            foreach (Task xT in AllTasks)
            {
                if (!xT.LinkColor.Contains(mView.Name))
                {
                    xT.SetLinksColor(mFile, mView.Name);
                }

            }
        }

        /// <summary>
        /// startTask of the latest paged Print call; -1 makes the first call rebuild the page
        /// range.
        /// </summary>
        public int mPrevLine = -1;

        /// <summary>
        /// Отрисовка 
        /// </summary>
        /// <param name="g"></param>
        /// <param name="Height"></param>
        public void Draw(PseudoDrawing.Graphics g, int Height)
        {
            // A disposed view paints nothing. Any exception later in the sequence is caught and
            // discarded, leaving whatever layers were painted before it.
            if (mView.IsDisposed())
            {
                return;
            }
            try
            {
                // Zoom of 100 on both axes: screen drawing is unscaled, unlike printing.
                PseudoDrawing.Point mSize = new PseudoDrawing.Point(100, 100);
                PseudoDrawing.PointF p0 = new PseudoDrawing.PointF();
                mDrawBack.mClear = false;
                if (mView.ScreenType != ScreenTypes.InfoSheet)
                {
                    g.Clear(PseudoDrawing.Color.White);
                }
                // MinSize is reset on every pass before the split-window check, so closing the
                // split restores the Gantt default on the next draw.
                mTimescale.MinSize = global::Velvario.MPPPCL.Mpp.Timescale.GANTT_DEFAULT_SIZE;
                // When a split window pairs a Gantt pane with a task-usage or resource-usage pane,
                // in either order, the minimum timescale size switches to the usage default for
                // this pass.
                if (Global.app.IsWindowSplit)
                {
                    ScreenTypes upper = Global.app.upperView.View.ScreenType;
                    ScreenTypes lower = Global.app.lowerView.View.ScreenType;
                    if ((upper == ScreenTypes.Gantt && (lower == ScreenTypes.TaskUsage || lower == ScreenTypes.ResourceUsage)) ||
                        (lower == ScreenTypes.Gantt && (upper == ScreenTypes.TaskUsage || upper == ScreenTypes.ResourceUsage)))
                    {
                        mTimescale.MinSize = global::Velvario.MPPPCL.Mpp.Timescale.USAGE_DEFAULT_SIZE;
                    }
                }
                // Layer order matters, since each call paints over the earlier ones: row
                // gridlines, background when Draw is 0, timescale lines, back drawings, bars,
                // background when Draw is 1, bar-row lines, links, front drawings, progress lines.
                if (mView.ScreenType != ScreenTypes.InfoSheet)
                {
                    // Slot height is the larger of the view's minimum row height and bar height,
                    // unscaled; 18 and 14 give 18.
                    int unscaledTaskHeight = Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight);
                    // vScroll serves as the start visible-row number for every layer, and
                    // Highlight marks the real row to shade.
                    DrawGanttRows(g, new PseudoDrawing.PointF(0, 0),
                        vScroll, mDate, Highlight, mSize,
                        unscaledTaskHeight,
                        false, new PseudoDrawing.SizeF(panelTasks.Size.Width, panelTasks.Size.Height));
                    if (mTimescale.Draw == 0)
                    {
                        mDrawBack.DrawBack(g, true, new PseudoDrawing.SizeF(panelTasks.Size.Width, panelTasks.Size.Height));
                    }
                    mDrawBack.DrawLines(g, true, new PseudoDrawing.SizeF(panelTasks.Size.Width, panelTasks.Size.Height));
                    if (mView.GLayout.ShowDrawings)
                    {
                        // Drawings with ZOrder 0 go under the bars; task-attached ones read the
                        // geometry left by the previous DrawTasks call, since DrawTasks zeroes it
                        // only when it runs next.
                        DrawDrawings(g, p0, new PseudoDrawing.SizeF(panelTasks.Size.Width, panelTasks.Size.Height), mSize, mDate, vScroll, 0);
                    }
                    // DrawTasks rewrites each task's DrawStart, DrawFinish and DrawOffset, which
                    // the front drawings and blank checks read afterwards.
                    DrawTasks(g, new PseudoDrawing.PointF(0, 0),
                        vScroll, mDate, Highlight, mSize,
                        Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight),
                        false, new PseudoDrawing.SizeF(panelTasks.Size.Width, panelTasks.Size.Height));

                    if (mTimescale.Draw == 1)
                    {
                        // With Draw set to 1 the background covers the bars just painted.
                        mDrawBack.DrawBack(g, true, new PseudoDrawing.SizeF(panelTasks.Size.Width, panelTasks.Size.Height));
                    }

                    // Bar-row separators come after the bars and background so they stay visible;
                    // this layer needs linkedGrid.
                    DrawBarRows(g, new PseudoDrawing.PointF(0, 0),
                        vScroll, mDate, Highlight, mSize,
                        Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight),
                        false, new PseudoDrawing.SizeF(panelTasks.Size.Width, panelTasks.Size.Height));

                    // Links are skipped when the view's link type is None; the slot height passed
                    // is unscaled since zoom is 100 here.
                    if (mView.GLayout.LinkType != global::Velvario.MPPPCL.Mpp.LinkTypeEnum.None)
                    {
                        DrawLinks2(g, p0,
                         vScroll, Height, mDate, mSize, Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight));
                    }

                    if (mView.GLayout.ShowDrawings)
                    {
                        
                        DrawDrawings(g, new PseudoDrawing.PointF(0, 0),
                            new PseudoDrawing.SizeF(panelTasks.Size.Width, panelTasks.Size.Height), mSize, mDate, vScroll, 1);
                    }
                    // Reference markers at the progress-line dates go first, then
                    // DrawProgressLines records per-task anchor points and calls the shared line
                    // painter.
                    if (mView.ProgressLines != null)
                    {
                        mDrawBack.DrawProgressLinesReferences(g, new PseudoDrawing.SizeF(panelTasks.Size.Width, panelTasks.Size.Height),
                            this.mView.ProgressLines.ProgressLineDates);
                        DrawProgressLines(g, new PseudoDrawing.PointF(0, 0), vScroll, mDate, mSize,
                            Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight), new PseudoDrawing.SizeF(panelTasks.Size.Width, panelTasks.Size.Height));
                    }
                }
                else
                {
                    // InfoSheet rows use a fixed unscaled slot height of 35 and are drawn at the
                    // panel's own location, with no gridlines, background or links.
                    int unscaledTaskHeight = 35;
                    PseudoDrawing.PointF p = new PseudoDrawing.PointF(panelTasks.Location.X, panelTasks.Location.Y);
                    DrawTasks(g, p, vScroll, mDate, Highlight, mSize,
                        unscaledTaskHeight,
                        false, new PseudoDrawing.SizeF(panelTasks.Size.Width, panelTasks.Size.Height));
                }
                // Drag feedback is drawn last so it lies over every chart layer.
                OnlyDrawHighlight = false;
                PseudoDrawing.Pen p2 = new PseudoDrawing.Pen(PseudoDrawing.Color.Gray, 2);
                if (!FirstTask.IsEmpty)
                {
                    g.DrawRectangle(p2, new Rectangle(FirstTask.X, FirstTask.Y, FirstTask.Width, FirstTask.Height - 1));
                }
                if (!SecondTask.IsEmpty)
                {
                    g.DrawRectangle(p2, new Rectangle(SecondTask.X, SecondTask.Y, SecondTask.Width, SecondTask.Height - 1));
                }
                if (!Link.IsEmpty)
                {
                    g.DrawLine(p2, MouseDownLocation, MouseLocation);
                }

                
            }
            catch (Exception )
            {
                
            }
            
        }

        /// <summary>
        /// Prints one block of the chart into size at startPoint. A header strip goes on top for
        /// non-InfoSheet views and for the InfoSheet main panel, and the chart is drawn below it.
        /// For the Gantt layout it returns true when no task's drawn span, widened by its bar text,
        /// meets the print area, so the caller can treat the block as blank.
        /// </summary>
        public bool Print(PseudoDrawing.Graphics g, PseudoDrawing.PointF startPoint
            , PseudoDrawing.SizeF size, PseudoDrawing.Point Zoom, DateTime start, int startTask)
        {
            mDrawBack.mClear = false;
            if (mView.ScreenType != ScreenTypes.InfoSheet ||
                (mView.ScreenType == ScreenTypes.InfoSheet && panelTasks.Name == "mainPanel"))
            {
                // Header height is the active view's timescale height scaled by Zoom.Y: 40 at 150
                // percent gives 60.
                mPrintHead = new DrawHeader(mView, mTimescale, start, mFile.EarliestStart, mFile.ProjectHeader.FinishDate, mFile.DatePattern,
                    null
                    , Global.app.activeView.View.Timescale.Height * Zoom.Y / 100f);
                // The InfoSheet main panel moves the header's draw point to startPoint.
                if (mView.ScreenType == ScreenTypes.InfoSheet && panelTasks.Name == "mainPanel")
                {
                    mPrintHead.mDrawPoint.X = startPoint.X;
                    mPrintHead.mDrawPoint.Y = startPoint.Y;
                }
                mPrintHead.Print(g, startPoint, start, Zoom.X, Zoom.Y, 34 * Zoom.Y / 100f / 2f,
                    true
                );
                // Everything below starts under the header.
                startPoint.Offset(0, Global.app.activeView.View.Timescale.Height * Zoom.Y / 100f);
            }

            if(mView.ScreenType != ScreenTypes.InfoSheet)
            {
                // Non-InfoSheet views lose the header height from the area; the InfoSheet main
                // panel is shifted down but keeps its full height.
                size.Height -= Global.app.activeView.View.Timescale.Height * Zoom.Y / 100f;
            }

            bool IsBlank = true;
            // The caller's clip is saved here and restored with Replace at the end, for the same
            // views that change it.
            Rectangle rect = g.Clip;

            if (mView.ScreenType != ScreenTypes.InfoSheet)
            {
                g.SetClip(new RectangleF(startPoint, size));
            }

            if (mView.ScreenType != ScreenTypes.InfoSheet)
            {
                int unscaledTaskHeight =
                    
                        Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight)
                    ;
                // Same layering as Draw, with startTask and start in place of vScroll and mDate,
                // and -1 so no row is highlighted. DrawGanttRows and DrawTasks get the unscaled
                // slot height and apply Zoom.Y themselves, while DrawBarRows, DrawLinks2 and
                // DrawProgressLines get it already scaled.
                DrawGanttRows(g, startPoint,
                    startTask, start, -1, Zoom,
                    unscaledTaskHeight, true, size);
                if (mTimescale.Draw == 0)
                {
                    mDrawBack.PrintBack(g, startPoint, start, Zoom.X, size);
                }
                mDrawBack.PrintLines(g, startPoint, start, Zoom.X, size);

                if (mView.GLayout.ShowDrawings)
                {
                    DrawDrawings(g, startPoint, size, Zoom, start, startTask, 0);
                }
                // The blank flag from this call becomes the return value.
                DrawTasks(g, startPoint,
                    startTask, start, -1, Zoom,
                    Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight),
                    true, size, out IsBlank);
                if (mTimescale.Draw == 1)
                {
                    mDrawBack.PrintBack(g, startPoint, start, Zoom.X, size);
                }


                DrawBarRows(g, startPoint,
                    startTask, start, -1, Zoom,
                    Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight) * Zoom.Y / 100.0f,
                    true, size);

                if (mView.GLayout.LinkType != global::Velvario.MPPPCL.Mpp.LinkTypeEnum.None)
                {
                    DrawLinks2(g, startPoint, startTask, size.Height, start, Zoom, Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight) * Zoom.Y / 100f);
                }
                

                if (mView.GLayout.ShowDrawings)
                {
                    DrawDrawings(g, startPoint, size, Zoom, start, startTask, 1);
                }

                if (mView.ProgressLines != null)
                {
                    mDrawBack.PrintProgressLinesReferences(g, startPoint, start, Zoom.X, size,
                        mView.ProgressLines.ProgressLineDates);
                    DrawProgressLines(g, startPoint,
                        startTask, start,
                        Zoom,
                        Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight) * Zoom.Y / 100f,
                        size);
                }
            }
            else
            {
                // InfoSheet prints use the fixed 35 slot height, with Zoom.Y applied in integer
                // arithmetic before the call: 35 at 50 percent gives 17.
                int unscaledTaskHeight = 35;
                PseudoDrawing.PointF p = new PseudoDrawing.PointF(startPoint.X, startPoint.Y);
                DrawTasks(g, p, startTask, start, -1, Zoom,
                     unscaledTaskHeight * Zoom.Y / 100,
                     true, size, out IsBlank);
            }
            if (mView.ScreenType != ScreenTypes.InfoSheet)
            {
                g.SetClip(rect, PseudoDrawing.CombineMode.Replace);
            }
            return IsBlank;
        }


        /// <summary>
        /// Prints one page of a multi-page chart: a header strip of HeaderHeight100Percent scaled
        /// by Zoom.Y, then bars below it, covering pWidth pixels of timeline from mPrintDate. Call
        /// it repeatedly with the same startTask to move right one page at a time; it returns true
        /// while timeline remains and false at the end or on any exception, including those thrown
        /// inside it.
        /// </summary>
        public bool Print(PseudoDrawing.Graphics g, PseudoDrawing.PointF startPoint
            , int startTask, int tasksCount, int pWidth, int pHeight
            , DateTime DateFrom, DateTime DateTo, PseudoDrawing.Point Zoom, int HeaderHeight100Percent)
        {
            try
            {
                // Zoom below 10 percent is raised to 10.
                if (Zoom.X < 10)
                {
                    Zoom.X = 10;
                }
                // A missing file or timescale throws, and the catch turns that into false, which
                // reads as the end of printing.
                if (mFile == null)
                {
                    throw new Exception("no file");
                }
                if (mTimescale == null)
                {
                    throw new Exception("no timescale");
                }
                // Negative start rows are treated as 0.
                startTask = Math.Max(0, startTask);
                float mWidth;
                float mUnitSize;
                float pcount;
                RectangleF saveClip;
                RectangleF newClip;
                // Integer arithmetic: a 30-pixel header at Zoom.Y 150 gives 45.
                int HeaderHeight = HeaderHeight100Percent * Zoom.Y / 100;
                // The task area takes the page height left below the header, drawn at the scaled
                // height.
                float taskPrintHeight = pHeight - HeaderHeight;
                PseudoDrawing.SizeF printSize;
                PseudoDrawing.PointF GanttPoint;
                // A new startTask, or no header yet, restarts the page range at its first date;
                // otherwise mPrintDate carries on from the previous call.
                if (mPrevLine != startTask || mPrintHead == null)
                {
                    mPrevLine = startTask;
                    // Both dates equal to MinValue means no range was given, so the range is
                    // derived from the extents of the shown bars.
                    if (DateFrom.Ticks == DateTime.MinValue.Ticks && DateTo.Ticks == DateTime.MinValue.Ticks)
                    {
                        // shift.Width is at most -1 and shift.Height at least 1; each is
                        // multiplied by the bottom-tier count and used as a unit step, Height
                        // forward from the aligned earliest start to set the finish, Width to move
                        // the start earlier. With a count of 1 and shift (-2, 30), the range runs
                        // from two units before the aligned start to thirty units after it.
                        PseudoDrawing.Size shift = GetPrintStartFinish(g);
                        mPrintStart = GanttUnit.SetStartCount(mFile.EarliestStart,
                            mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth,
                            mTimescale.WeekStart, mTimescale.BottomTier.Count);
                        mPrintFinish = GanttUnit.AddUnit(mPrintStart, mTimescale.BottomTier.Units,
                            mTimescale.BottomTier.Count * shift.Height);
                        mPrintFinish = GanttUnit.SetFinishCount(mPrintStart, mPrintFinish,
                            mTimescale.BottomTier.Units,
                            mTimescale.BottomYearStartMonth,
                            mTimescale.WeekStart, mTimescale.BottomTier.Count);

                        mPrintStart = GanttUnit.AddUnit(mPrintStart, mTimescale.BottomTier.Units,
                            mTimescale.BottomTier.Count * shift.Width);
                        // The first page starts at the start of the range.
                        mPrintDate = mPrintStart;
                    }
                    else
                    {
                        // An explicit range is snapped to the bottom tier by SetStartCount and
                        // SetFinishCount, using the tier count, year start month and week start.
                        mPrintStart = GanttUnit.SetStartCount(DateFrom,
                            mTimescale.BottomTier.Units, mTimescale.BottomYearStartMonth,
                            mTimescale.WeekStart, mTimescale.BottomTier.Count);
                        mPrintFinish = GanttUnit.SetFinishCount(mPrintStart, DateTo,
                            mTimescale.BottomTier.Units,
                            mTimescale.BottomYearStartMonth,
                            mTimescale.WeekStart, mTimescale.BottomTier.Count);

                        mPrintDate = mPrintStart;
                    }

                    // Header and background are rebuilt for the new range; the background gets the
                    // task area height below the header.
                    mPrintHead = new DrawHeader(mView, mTimescale, mPrintStart, mFile.EarliestStart,
                        mFile.ProjectHeader.FinishDate, mFile.DatePattern, null
                        ,
                        HeaderHeight
                        );
                    mPrintBack = new DrawBackground(mView, mTimescale,
                        mPrintStart,
                        mFile.EarliestStart, mFile.ProjectHeader.FinishDate, mFile.DatePattern,
                        null,
                        taskPrintHeight
                        );
                }

                // Re-aligns the page's first date to the bottom-tier unit using the project's week
                // start day.
                mPrintDate = GanttUnit.SetStart(mPrintDate, mTimescale.BottomTier.Units, 0, mFile.ProjectHeader.WeekStartDay);

                // pcount is the number of bottom-tier units whose width fits across pWidth: 800
                // pixels at 32 per unit gives 25.
                mUnitSize = GanttUnit.GetUnitSize(mTimescale,
                    mFile.DatePattern, Zoom.X);
                if (mUnitSize <= 0)
                {
                    throw new Exception("Gantt.Print: mUnitSize is <=0 (Zoom.X=" + Zoom.X + ")");
                }
                pcount = pWidth / mUnitSize;
                // A count of zero or less returns true without printing anything.
                if (pcount <= 0)
                {
                    return true;
                }

                // When a full page would pass mPrintFinish, the last page is stretched: pcount
                // becomes the remaining units, at least 1, and Zoom.X steps up from 10 until that
                // many units reach pWidth or Zoom.X reaches 1001, then steps back one. That leaves
                // the largest zoom whose units still fall short of pWidth; if zoom 10 is already
                // too wide, Zoom.X ends at 9.
                if (GanttUnit.AddUnit(mPrintDate, mTimescale.BottomTier.Units, (int)(mTimescale.BottomTier.Count * pcount)) > mPrintFinish)
                {
                    pcount = GanttUnit.UnitsDifCount(mPrintDate, mPrintFinish, mTimescale.BottomTier.Units, mTimescale.BottomTier.Count);
                    if (pcount <= 0)
                    {
                        pcount = 1;
                    }
                    Zoom.X = 9;
                    do
                    {
                        Zoom.X++;
                        mUnitSize = GanttUnit.GetUnitSize(mTimescale,
                            mFile.DatePattern, Zoom.X);
                    } while ((mUnitSize * pcount < pWidth) && (Zoom.X < 1001));
                    Zoom.X--;
                    mUnitSize = GanttUnit.GetUnitSize(mTimescale,
                        mFile.DatePattern, Zoom.X);
                }

                // Page width in pixels; the check below throws when it exceeds pWidth, and the
                // catch turns that into false.
                mWidth = mUnitSize * pcount;
                if (mWidth > pWidth)
                {
                    throw new Exception("Gantt.Print: mWidth > pWidth");
                }
                // Header and task area are each clipped to mWidth, so bars past the last whole
                // unit are cut off at the page edge.
                saveClip = g.ClipBounds;

                printSize = new PseudoDrawing.SizeF(mWidth, taskPrintHeight);
                newClip = new RectangleF(startPoint.X, startPoint.Y, mWidth, HeaderHeight);
                g.SetClip(newClip);
                if (mPrintHead == null)
                {
                    throw new Exception("mPrintHead is null");
                }
                // HeaderHeight / 2 is integer division, so 45 gives 22.
                mPrintHead.Print(g, startPoint, mPrintDate, Zoom.X, Zoom.Y, HeaderHeight / 2,
                    false
                    );

                // The task area starts directly under the header and is clipped to its own height.
                GanttPoint = new PseudoDrawing.PointF(startPoint.X, startPoint.Y + HeaderHeight);
                newClip = new RectangleF(GanttPoint.X, GanttPoint.Y, mWidth, taskPrintHeight);
                g.SetClip(newClip);



                // Same background, lines and bars order as Draw, with no row gridlines, bar-row
                // lines, drawings or progress lines.
                if (mTimescale.Draw == 0)
                {
                    mDrawBack.PrintBack(g, GanttPoint, mPrintDate, Zoom.X, printSize);
                }
                mDrawBack.PrintLines(g, GanttPoint, mPrintDate, Zoom.X, printSize);
                // DrawTasks gets the unscaled slot height and scales it by Zoom.Y itself.
                DrawTasks(g, GanttPoint,
                    startTask, mPrintDate, -1, Zoom,
                     Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight),
                     false, new PseudoDrawing.SizeF(mWidth, taskPrintHeight));
                if (mTimescale.Draw == 1)
                {
                    mDrawBack.PrintBack(g, GanttPoint, mPrintDate, Zoom.X, printSize);
                }





                // The slot height is scaled with integer arithmetic here, so 21 at Zoom.Y 75 gives
                // 15.
                if (mView.GLayout.LinkType != global::Velvario.MPPPCL.Mpp.LinkTypeEnum.None)
                {
                    DrawLinks2(g, GanttPoint,
                        startTask, taskPrintHeight, mPrintDate, Zoom,
                         Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight) * Zoom.Y / 100);
                }



                g.SetClip(saveClip);
                // Moves to the next page: the tier count times pcount is truncated to whole units,
                // so 25.6 units with a count of 1 advance 25.
                mPrintDate = GanttUnit.AddUnit(mPrintDate, mTimescale.BottomTier.Units, (int)(mTimescale.BottomTier.Count * pcount));
                // At or past mPrintFinish, or when UnitsDifCount reports a negative distance, it
                // returns false so the caller stops; otherwise true asks for another page.
                if (mPrintDate.Ticks >= mPrintFinish.Ticks || 0 > GanttUnit.UnitsDifCount(mPrintDate, mPrintFinish,
                    mTimescale.BottomTier.Units, mTimescale.BottomTier.Count))
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Scans every shown row's extent at zoom 100 through DrawTask.GetMinMax and folds the
        /// results: Width keeps the smallest value, Height the largest. Starting at (-1, 1) means
        /// the result never exceeds -1 in Width or drops below 1 in Height, even when no row is
        /// shown.
        /// </summary>
        private PseudoDrawing.Size GetPrintStartFinish(PseudoDrawing.Graphics g)
        {
            PseudoDrawing.Size min = new PseudoDrawing.Size(-1, 1);
            PseudoDrawing.Size el;
            int i = -1;

            // Step for one bottom-tier unit at 100 percent; the last flag passed says whether the
            // bottom and middle tiers share unit and count.
            float unitWidthAbs = GanttUnit.GetStep(
                mTimescale, mFile.DatePattern,
                mTimescale.BottomTier.Units,
                mTimescale.Size,
                mTimescale.BottomTier.Count,
                mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units &&
                mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count, 100);

            int DateFormat = Global.app.OptionsViewDate.Default;
            float unitSize = GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, 100, false, -1);
            foreach (Task xTask in AllTasks)
            {
                i++;
                if (mCollapsed[i].Level == 0)
                {

                    // Each extent is measured with one unit width and the view's slot height,
                    // under the active view's name and the application's default date format.
                    el = AlveTra.Common.DrawTask.GetMinMax(xTask, g, mFile, Global.app.activeView.View.Name, new PseudoDrawing.SizeF(
                        unitWidthAbs * 1,
                        Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight)),
                        DateFormat, Global.lang, unitSize);

                    // Width takes the minimum and Height the maximum, so one far-reaching bar
                    // decides each side of the range.
                    min.Width = Math.Min(min.Width, el.Width);
                    min.Height = Math.Max(min.Height, el.Height);
                }
            }
            return min;
        }

        /// <summary>
        /// Рисует строки диаграммы Ганта
        /// </summary>
        /// <param name="g">Графика</param>
        /// <param name="mPoint">Начальная точка рисования</param>
        /// <param name="mStartTask">Индекс задачи с которой рисовать</param>
        /// <param name="mSDate">Дата первой клетки области видимости</param>
        private int DrawGanttRows(PseudoDrawing.Graphics g,
            PseudoDrawing.PointF mPoint,
            int mStartTask, DateTime mSDate, int Highlight,
            PseudoDrawing.Point Zoom,
            int unscaledTaskHeight,
            bool isPrinting, PseudoDrawing.SizeF AreaSize)
        {
            // Draws one horizontal separator under each shown row, starting from the row whose
            // visible number is mStartTask, and stops once the rows pass the area height. Returns
            // the y reached by the slot walk and sets mVisNow to the number of rows started.
            int xZoom = Zoom.X;
            // Lines thin out below 100 percent zoom but never grow past 1: Zoom.Y 50 gives 0.5,
            // 200 gives 1.
            float lineWidth = Zoom.Y / 100.0f < 1 ? Zoom.Y / 100.0f : 1;

            int i = -1;
            int visibleCount = 0;

            float mUnitSize, x;
            float y;

            float areaWidth = AreaSize.Width;
            float areaHeight = AreaSize.Height;

            // Slot height arrives unscaled; 20 at Zoom.Y 150 becomes 30.
            float mTaskHeight = unscaledTaskHeight * Zoom.Y / 100.0f;

            bool IsBlank = true;
            var clipRect = new RectangleF(mPoint, AreaSize);


            mUnitSize = GanttUnit.GetStep(
                mTimescale, mFile.DatePattern,
                mTimescale.BottomTier.Units,
                mTimescale.Size,
                mTimescale.BottomTier.Count,
                mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units &&
                mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count, xZoom);

            // A zero minimum row height is replaced by 18 on the view itself, so every later
            // reader sees 18 as well.
            if (mView.MinRowHeight == 0)
            {
                mView.MinRowHeight = 18;
            }


            PseudoDrawing.Pen p = new PseudoDrawing.Pen(PseudoDrawing.Color.Transparent);
            // visibleRows counts the bar slots plus one line for each TextTop and TextBottom flag
            // on them; two bar rows with TextTop {1,0} and TextBottom {0,1} give 4.
            int visibleRows = mView.BarRows;
            for (int i1 = 0; i1 < mView.BarRows; i1++)
            {
                visibleRows += mView.TextTop[i1] + mView.TextBottom[i1];
            }

            int lastDrawRow = 0;
            // greenLineYPosition follows the slot-by-slot walk, which can stop early at the area
            // edge, while rowLinePosition adds each row's full height, so separators stay on full
            // row boundaries.
            float greenLineYPosition = mPoint.Y;
            float rowLinePosition = mPoint.Y;
            i = -1;
            if (taskItems)
            {
                foreach (Task t in AllTasks)
                {
                    i++;
                    // Only shown rows (Level 0) whose visible number is at or after the start row
                    // are laid out.
                    if (mCollapsed[i].Level == 0 && mCollapsed[i].Index - mStartTask >= 0)
                    {
                        int r = 0;
                        if (t.Styles.Contains(mView.Name))
                        {
                            r = ((Format)t.Styles[mView.Name]).Rows;
                        }
                        // A row's slot count is the larger of visibleRows and its per-view
                        // Format.Rows, or of visibleRows and the table's RowHeight when the task
                        // has no Format or it holds 0.
                        y = r == 0 ? Math.Max(visibleRows, mView.Table.RowHeight) : Math.Max(visibleRows, r);
                        int addit = 0;

                        // Stops once the walk is past the bottom of the area; rows already drawn
                        // keep their lines.
                        if ((greenLineYPosition - mPoint.Y) > areaHeight)
                        {
                            break;
                        }
                        visibleCount++;
                       
                        // Walks one row's slots: per bar row, a text line above it when TextTop is
                        // set, the bar, and a text line below when TextBottom is set, each one
                        // slot high; addit counts text lines so the loop ends at the row's slot
                        // count. With TextTop {1,0}, TextBottom {0,1} and 4 slots, bar row 0 adds
                        // its top line and bar, bar row 1 its bar and bottom line, and the loop
                        // ends. Only the first four bar rows are checked for text flags.
                        for (int ii = 0; ii + addit < y; ii++)
                        {

                            if (ii < 4 && mView.TextTop[ii] == 1)
                            {
                                greenLineYPosition += mTaskHeight;
                                addit++;
                                if (ii + addit >= y)
                                    break;
                            }

                            greenLineYPosition += mTaskHeight;
                            if (!t.IsNull)
                            {
                                if (greenLineYPosition > areaHeight + mPoint.Y + mTaskHeight)
                                {
                                    break;
                                }
                                x = (float)((t.Start.Ticks - mSDate.Ticks) / (864000000000.0 - t.Metrics.Start) * mUnitSize);
                                x += (float)mPoint.X;
                                PseudoDrawing.PointF xmPoint = new PseudoDrawing.PointF(x, (int)(greenLineYPosition - mTaskHeight + (mTaskHeight - mView.GLayout.BarHeight * Zoom.Y / 100f) / 2.0f));
                                if (IsBlank && !t.IsNull)
                                {
                                    Rectangle rect = new Rectangle(
                                    t.DrawStart + t.DrawOffset.X - t.LeftBarTextLength
                                    , xmPoint.Y, t.DrawFinish - t.DrawStart + t.LeftBarTextLength + t.RightBarTextLength
                                    , mTaskHeight);
                                    if (clipRect.IntersectsWith((RectangleF)rect))
                                    {
                                        IsBlank = false;
                                    }
                                }
                            }

                           
                           
                            if (ii < 4 && mView.TextBottom[ii] == 1)
                            {
                                greenLineYPosition += mTaskHeight;
                                addit++;
                                if (ii + addit >= y)
                                    break;
                            }
                        }
                        
                        lastDrawRow++;
                        // Full row height is the slot count times the slot height: 4 slots of 20
                        // give 80.
                        float tt = y * mTaskHeight;
                        rowLinePosition += tt;
                        
                        // Every SInterval-th row line uses the special colour and type, so with
                        // SInterval 3 rows 3, 6 and 9 do; an interval of 0 turns this off.
                        if (mView.GGridlines.GanttRows.SInterval > 0 && (lastDrawRow) % mView.GGridlines.GanttRows.SInterval == 0)
                        {
                            p = Common.DrawShape.ScreenGantt.GetPen(mView.GGridlines.GanttRows.SColor, mView.GGridlines.GanttRows.SType, mView.GGridlines.ColorRGB);
                        }
                        else
                        {
                            p = Common.DrawShape.ScreenGantt.GetPen(mView.GGridlines.GanttRows.Color, mView.GGridlines.GanttRows.Type, mView.GGridlines.ColorRGB);
                        }
                        p.Width = lineWidth;
                        // The line spans the clip width from the clip's left edge and is lifted by
                        // its own width so it stays inside the row.
                        g.DrawLine(p, (float)g.ClipBounds.X, rowLinePosition - lineWidth, areaWidth + g.ClipBounds.X, rowLinePosition - lineWidth);

                    }
                }
            }
            else if (resourceItems)
            {
                // Resource rows have one slot per rolled-up assignment row and no text lines; the
                // separator goes at the walked position.
                foreach (Resource r in AllTasks)
                {
                    i++;
                    if (mCollapsed[i].Index - mStartTask >= 0)
                    {
                        y = r.RollupAssignments.Rows;
                        int addit = 0;
                        if ((greenLineYPosition - mPoint.Y) > areaHeight)
                        {
                            break;
                        }
                        visibleCount++;
                        for (int ii = 0; ii + addit < y; ii++)
                        {
                            greenLineYPosition += mTaskHeight;
                            if (greenLineYPosition > areaHeight + mPoint.Y + mTaskHeight)
                            {
                                break;
                            }
                        }
                        lastDrawRow++;

                        if (mView.GGridlines.GanttRows.SInterval > 0 && (lastDrawRow) % mView.GGridlines.GanttRows.SInterval == 0)
                        {
                            p = Common.DrawShape.ScreenGantt.GetPen(mView.GGridlines.GanttRows.SColor, mView.GGridlines.GanttRows.SType, mView.GGridlines.ColorRGB);
                        }
                        else
                        {
                            p = Common.DrawShape.ScreenGantt.GetPen(mView.GGridlines.GanttRows.Color, mView.GGridlines.GanttRows.Type, mView.GGridlines.ColorRGB);
                        }
                        p.Width = lineWidth;
                        g.DrawLine(p, (float)g.ClipBounds.X, greenLineYPosition - lineWidth, areaWidth + g.ClipBounds.X, greenLineYPosition - lineWidth);
                        
                    }
                }
            }
            // mVisNow holds the row count started in this pass; the next layer called overwrites
            // it.
            mVisNow = visibleCount;
            return (int)greenLineYPosition;
        }
        
        /// <summary>
        /// Рисует бар разделители в диаграмме Ганта
        /// </summary>
        /// <param name="g">Графика</param>
        /// <param name="mPoint">Начальная точка рисования</param>
        /// <param name="mStartTask">Индекс задачи с которой рисовать</param>
        /// <param name="mSDate">Дата первой клетки области видимости</param>
        private int DrawBarRows(PseudoDrawing.Graphics g,
            PseudoDrawing.PointF mPoint,
            int mStartTask, DateTime mSDate, int Highlight,
            PseudoDrawing.Point Zoom,
            float mTaskHeight,
            bool isPrinting, PseudoDrawing.SizeF AreaSize)
        {
            // Draws the separators between bar rows inside each shown task row, then keeps drawing
            // them through the empty area below the last task so the pattern reaches the bottom.
            // mTaskHeight arrives already scaled. Only task lists walk rows; for other lists the
            // empty-area pattern starts at the area top.
            int xZoom = Zoom.X;

            float lineWidth = Zoom.Y / 100.0f < 1 ? Zoom.Y / 100.0f : 1;

            int i = -1;
            int visibleCount = 0;

            float mUnitSize, x;
            float y;

            // All separators here use the view's BarRows gridline colour and type, thinned below
            // 100 percent zoom.
            PseudoDrawing.Pen p = new PseudoDrawing.Pen(PseudoDrawing.Color.Transparent, lineWidth);
            float areaWidth = AreaSize.Width;
            float areaHeight = AreaSize.Height;


            p = Common.DrawShape.ScreenGantt.GetPen(mView.GGridlines.BarRows.Color, mView.GGridlines.BarRows.Type, mView.GGridlines.ColorRGB);

            p.Width = lineWidth;
            bool IsBlank = true;
            var clipRect = new RectangleF(mPoint, AreaSize);


            mUnitSize = GanttUnit.GetStep(
                mTimescale, mFile.DatePattern,
                mTimescale.BottomTier.Units,
                mTimescale.Size,
                mTimescale.BottomTier.Count,
                mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units &&
                mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count, xZoom);

            if (mView.MinRowHeight == 0)
            {
                mView.MinRowHeight = 18;
            }


            int visibleRows = mView.BarRows;
            for (int i1 = 0; i1 < mView.BarRows; i1++)
            {
                visibleRows += mView.TextTop[i1] + mView.TextBottom[i1];
            }
            
            float greenLineYPosition = mPoint.Y;
            
            i = -1;
            if (taskItems)
            {
                foreach (Task t in AllTasks)
                {
                    i++;
                    if (mCollapsed[i].Level == 0 && mCollapsed[i].Index - mStartTask >= 0)
                    {
                        int r = 0;
                        if (t.Styles.Contains(mView.Name))
                        {
                            r = ((Format)t.Styles[mView.Name]).Rows;
                        }
                        y = r == 0 ? Math.Max(visibleRows, mView.Table.RowHeight) : Math.Max(visibleRows, r);
                        int addit = 0;
                        // Rows past the bottom of the area end the walk.
                        if ((greenLineYPosition - mPoint.Y) > areaHeight)
                        {
                            break;
                        }
                        bool IsBlank1 = true;
                        visibleCount++;
                        for (int ii = 0; ii + addit < y; ii++)
                        {

                            if (ii < 4 && mView.TextTop[ii] == 1)
                            {
                                greenLineYPosition += mTaskHeight;
                                addit++;
                                if (ii + addit >= y)
                                    break;
                            }
                            greenLineYPosition += mTaskHeight;
                            if (!t.IsNull)
                            {
                                if (greenLineYPosition > areaHeight + mPoint.Y + mTaskHeight)
                                {
                                    break;
                                }
                                x = (float)((t.Start.Ticks - mSDate.Ticks) / (864000000000.0 - t.Metrics.Start) * mUnitSize);
                                x += (float)mPoint.X;
                                PseudoDrawing.PointF xmPoint = new PseudoDrawing.PointF(x, (int)(greenLineYPosition - mTaskHeight + (mTaskHeight - mView.GLayout.BarHeight * Zoom.Y / 100f) / 2.0f));
                                // A separator goes on top of each bar slot after the first: the
                                // bar top minus half the gap between slot and bar lands on the
                                // slot's top edge. With a 24-pixel slot and a 16-pixel bar the bar
                                // top is 4 below the slot top, and the line is drawn 4 above it.
                                if (IsBlank1)
                                {
                                    if (ii < visibleRows)
                                    {
                                        if (ii > 0)
                                        {
                                            g.DrawLine(p, (float)g.ClipBounds.X, xmPoint.Y - (mTaskHeight - mView.GLayout.BarHeight * Zoom.Y / 100f) / 2f, areaWidth + g.ClipBounds.X, xmPoint.Y - (mTaskHeight - mView.GLayout.BarHeight * Zoom.Y / 100f) / 2f);
                                        }                                            
                                    }
                                }
                                if (IsBlank && !t.IsNull)
                                {
                                    Rectangle rect = new Rectangle(
                                    t.DrawStart + t.DrawOffset.X - t.LeftBarTextLength
                                    , xmPoint.Y, t.DrawFinish - t.DrawStart + t.LeftBarTextLength + t.RightBarTextLength
                                    , mTaskHeight);
                                    if (clipRect.IntersectsWith((RectangleF)rect))
                                    {
                                        IsBlank = false;
                                    }
                                }
                            }

                            
                            
                            if (ii < 4 && mView.TextBottom[ii] == 1)
                            {
                                greenLineYPosition += mTaskHeight;
                                addit++;
                                if (ii + addit >= y)
                                    break;
                            }
                        }
                        
                    }
                }
            }


            // rr.Height is the step from one blank row to the next below the tasks.
            var rr = this.linkedGrid.TRowEmpty;
            float nextTimelineLine = greenLineYPosition;


            // Each blank row below the last task gets a line after bar rows 1 to BarRows-1, each
            // further down by that bar row's text lines plus one slot; with BarRows 2, TextTop[0]
            // 1 and 20-pixel slots the line is 40 below the blank row's top. Each pass advances by
            // rr.Height, which must be positive for the loop to end.
            while (nextTimelineLine - mPoint.Y <= areaHeight)
            {
                float rowStart = nextTimelineLine;
                for (int ii = 1; ii < mView.BarRows; ii++)
                {
                    nextTimelineLine += (mView.TextTop[ii-1] + mView.TextBottom[ii-1] + 1) * mTaskHeight;
                    g.DrawLine(p, 0, nextTimelineLine, areaWidth, nextTimelineLine);
                }
                nextTimelineLine = rowStart + rr.Height;
            }
                
            
            mVisNow = visibleCount;
            return (int)greenLineYPosition;
        }
        /// <summary>
        /// Overload for callers that do not need the blank flag.
        /// </summary>
        private int DrawTasks(PseudoDrawing.Graphics g,
            PseudoDrawing.PointF mPoint,
            int mStartTask, DateTime mSDate, int Highlight,
            PseudoDrawing.Point Zoom, int unscaledTaskHeight,
            bool isPrinting, PseudoDrawing.SizeF AreaSize)
        {
            bool IsBlank;
            return DrawTasks(g,mPoint,mStartTask,mSDate,Highlight,Zoom,unscaledTaskHeight,isPrinting,AreaSize,out IsBlank);
        }

        /// <summary>
        /// Records, for each shown task, the area rows it covers and the point where a progress
        /// line bends at it, then hands everything to DrawProgressLines.ProgressLinesDraw.
        /// mTaskHeight arrives scaled.
        /// </summary>
        private int DrawProgressLines(PseudoDrawing.Graphics g,
            PseudoDrawing.PointF mPoint,
            int mStartTask,DateTime mSDate,
            PseudoDrawing.Point Zoom,float mTaskHeight,
            PseudoDrawing.SizeF AreaSize)
        {
            int xZoom = Zoom.X;

            float mUnitSize, x;
            float y = mPoint.Y;

            float areaHeight = AreaSize.Height;

            mUnitSize = GanttUnit.GetStep(
                mTimescale, mFile.DatePattern,
                mTimescale.BottomTier.Units,
                mTimescale.Size,
                mTimescale.BottomTier.Count,
                mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units &&
                mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count, xZoom);

            if (mView.MinRowHeight == 0)
            {
                mView.MinRowHeight = 18;
            }

            float unitSize = Math.Min(mUnitSize, GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, xZoom, false, -1));
            int visibleRows = mView.BarRows;
            for (int i1 = 0; i1 < mView.BarRows; i1++)
            {
                visibleRows += mView.TextTop[i1] + mView.TextBottom[i1];
            }
            int i2;
            
            i2 = -1;
            // All tasks are first marked not visible, so rows hidden or scrolled out of the area
            // do not supply points from an earlier pass.
            foreach (Task t in AllTasks)
            {                
                t.ProgressLineStart.TaskVisible = false;
            }
            foreach (Task t in AllTasks)
            {
                i2++;
                if (mCollapsed[i2].Level == 0 && mCollapsed[i2].Index - mStartTask >= 0)
                {
                    int r = 0;
                    if (t.Styles.Contains(mView.Name))
                    {
                        r = ((Format)t.Styles[mView.Name]).Rows;
                    }
                    int rows = r == 0 ? Math.Max(visibleRows, mView.Table.RowHeight) : Math.Max(visibleRows, r);
                    int addit = 0;

                    if ((y - mPoint.Y) > areaHeight)
                    {
                        break;
                    }

                    
                    // Top and Bottom span the whole row: from y down by the slot count times the
                    // slot height.
                    t.ProgressLineStart.TaskVisible = true;
                    t.ProgressLineStart.Top = y;
                    t.ProgressLineStart.Bottom = y + mTaskHeight * rows;
                    
                    for (int i3 = 0; i3 + addit < rows; i3++)
                    {

                        if (i3 < 4 && mView.TextTop[i3] == 1)
                        {
                            y += mTaskHeight;
                            addit++;
                            if (i3 + addit >= rows)
                                break;
                        }
                        y += mTaskHeight;

                        if (!t.IsNull)
                        {
                            if (y > areaHeight + mPoint.Y + mTaskHeight)
                            {
                                break;
                            }
                            // Start date and metric offset are taken relative to the view's chosen
                            // progress-line reference; a NaN metric means this slot gives no
                            // point.
                            MPPDate psDate = t.ProgressLineStart.Start(mView.ProgressLines.ProgressLinesRelationTo.Value);
                            double gm = t.ProgressLineStart.MetricStart(mView.ProgressLines.ProgressLinesRelationTo.Value);
                            if (!Double.IsNaN(gm))
                            {
                                // x is days from mSDate minus the metric, times the step: 3.5
                                // days, a metric of 0.5 and a 20-pixel step give 60.
                                x = (float)(((psDate.Ticks - mSDate.Ticks) / 864000000000.0 - gm) * mUnitSize);
                                x += (float)mPoint.X;
                                float py = (y - mTaskHeight + (mTaskHeight - mView.GLayout.BarHeight * Zoom.Y / 100f) / 2.0f);
                                PseudoDrawing.PointF xmPoint = new PseudoDrawing.PointF(x, py);
                                PseudoDrawing.PointF middle;
                                // GetTaskStartPoint places the point from the bar's own shape; on
                                // success it is stored, so with several bar rows the last
                                // successful slot wins.
                                if (AlveTra.Common.DrawTask.GetTaskStartPoint(t, mFile, mView, mUnitSize, xmPoint, i3,
                                    unitSize, Zoom, out middle))
                                {

                                    t.ProgressLineStart.Middle = AlveTra.Common.ConvertMPP.MPPPointF(middle);
                                }
                            }

                        }
                        if (i3 < 4 && mView.TextBottom[i3] == 1)
                        {
                            y += mTaskHeight;
                            addit++;
                            if (i3 + addit >= rows)
                                break;
                        }
                    }
                    
                }
            }
            // The shared painter joins the recorded points using both the tier step and the
            // smaller unit size.
            Common.DrawProgressLines.ProgressLinesDraw(mView.ProgressLines,mFile,g,mView, AreaSize,
            mUnitSize,unitSize, Zoom);
            return (int)y;
        }


        /// <summary>
        /// Paints the bars of the shown rows from visible-row number mStartTask down to the area
        /// height in one of four layouts: InfoSheet timeline, task rows, resource rows or
        /// assignment rows. IsBlank comes back false once a drawn task span, widened by its left
        /// and right bar text, meets the area, and stays true otherwise. Returns the final y and
        /// sets mVisNow.
        /// </summary>
        private int DrawTasks(PseudoDrawing.Graphics g,
            PseudoDrawing.PointF mPoint,
            int mStartTask, DateTime mSDate, int Highlight,
            PseudoDrawing.Point Zoom, int unscaledTaskHeight,
            bool isPrinting, PseudoDrawing.SizeF AreaSize, out bool IsBlank)
        {
            int xZoom = Zoom.X;

            int i = -1;
            int visibleCount = 0;

            float mUnitSize, x;
            float y = mPoint.Y;
            // Format code 255 in the view means use the application's default date format.
            int mDateFormat = mView.GLayout.DateFormatType == 255 ? Global.app.OptionsViewDate.Default : mView.GLayout.DateFormatType;

            float areaWidth = AreaSize.Width;
            float areaHeight = AreaSize.Height;
            // Slot height scaled by Zoom.Y; 20 at 75 percent gives 15.
            float mTaskHeight = unscaledTaskHeight * Zoom.Y / 100.0f;
            IsBlank = true;
            var clipRect = new RectangleF(mPoint, AreaSize);
            PseudoDrawing.SolidBrush backBrush = new PseudoDrawing.SolidBrush(PseudoDrawing.XPTheme.SystemColors_CellBackground);


            mUnitSize = GanttUnit.GetStep(
                mTimescale, mFile.DatePattern,
                mTimescale.BottomTier.Units,
                mTimescale.Size,
                mTimescale.BottomTier.Count,
                mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units &&
                mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count, xZoom);
            // Step keeps this pass's tier step for later readers.
            Step = mUnitSize;
            if (mView.MinRowHeight == 0)
            {
                mView.MinRowHeight = 18;
            }

            // Bars get the smaller of the tier step and the unit size.
            float unitSize = Math.Min(mUnitSize, GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, xZoom, false, -1));
            // Geometry from the previous pass is zeroed first, so rows not drawn now read as not
            // laid out to DrawDrawings and the blank checks. The InfoSheet milestones panel skips
            // this reset and keeps the values from before.
            if (taskItems)
            {
                if(this.mView.ScreenType != ScreenTypes.InfoSheet || this.panelTasks.Name != "milestonesPanel")
                foreach (Task t in AllTasks)
                {
                    t.DrawStart = 0;
                    t.DrawFinish = 0;
                    t.DrawOffset = new MPPPoint(0, 0);
                    t.DrawHeight = 0;
                }
            }
            else if (resourceItems)
            {
                // For resource lists the reset covers every scheduled assignment of every resource
                // in the file, not only those in the list.
                foreach (Resource r in mFile.GetAllResources())
                {
                    foreach (ResourceAssignment ra in r.ResourceAssignments)
                    {
                        if (!ra.IsUnscheduled)
                        {
                            ra.DrawStart = 0;
                            ra.DrawFinish = 0;
                            ra.DrawOffset = new MPPPoint(0, 0);
                            ra.DrawHeight = 0;
                        }
                    }
                }
            }
            else
            {
                foreach (ResourceAssignment ra in AllTasks)
                {
                    if (!ra.IsUnscheduled)
                    {
                        ra.DrawStart = 0;
                        ra.DrawFinish = 0;
                        ra.DrawOffset = new MPPPoint(0, 0);
                        ra.DrawHeight = 0;
                    }
                }
            }

            int visibleRows1 = mView.BarRows;
            for (int i1 = 0; i1 < mView.BarRows; i1++)
            {
                visibleRows1 += mView.TextTop[i1] + mView.TextBottom[i1];
            }
            i = -1;
            if (taskItems)
            {
                var type = Screen.View.ScreenType;
                // InfoSheet rows are one slot each and are placed by TimelineRow, not stacked:
                // TimelineRow 3 with 30-pixel slots puts y 90 below the top.
                if (type == ScreenTypes.InfoSheet)
                {

                    foreach (Task t in AllTasks)
                    {
                        i++;
                        if (mCollapsed[i].Level == 0 && mCollapsed[i].Index - mStartTask >= 0)
                        {
                            int rows = 1;
                            
                            int addit = 0;
                            // Only the main panel stops at the area height.
                            if (panelTasks.Name == "mainPanel")
                            {
                                if (y - mPoint.Y > areaHeight)
                                {
                                    break;
                                }
                            }
                            bool IsBlank1 = true;
                            visibleCount++;
                            for (int ii = 0; ii + addit < rows; ii++)
                            {
                                y = mPoint.Y + t.TimelineRow * mTaskHeight;
                                if (!t.IsNull)
                                {
                                    if (y > areaHeight + mPoint.Y + mTaskHeight)
                                    {
                                        break;
                                    }

                                    PseudoDrawing.PointF xmPoint;
                                    var startTime = mSDate > t.Start ? mSDate : t.Start;
                                    // A task starting at or before mSDate is drawn from x 0.
                                    if (startTime.Ticks - mSDate.Ticks == 0)
                                    {
                                        x = 0;
                                    }
                                    else
                                    {
                                        var daySpan = (t.Start - mSDate).TotalDays;
                                        x = (int)(((startTime.Ticks - mSDate.Ticks) / 864000000000.0f - daySpan) * (float)mUnitSize);
                                    }
                                    x += (float)mPoint.X;
                                    

                                    xmPoint = new PseudoDrawing.PointF(x, (int)(y - mTaskHeight));
                                    if (IsBlank1 && mView.ScreenType == ScreenTypes.InfoSheet)
                                    {
                                        // Milestones move to the bottom edge in the main panel and
                                        // to the top edge in the milestones panel; each panel then
                                        // draws only its own kind, non-milestones in the main one.
                                        if (t.Milestone.Bool)
                                        {
                                            if (panelTasks.Name == "mainPanel")
                                            {
                                                xmPoint.Y = mPoint.Y + AreaSize.Height;
                                            }
                                            else if (panelTasks.Name == "milestonesPanel")
                                            {
                                                xmPoint.Y = mPoint.Y;
                                            }
                                        }
                                        if ((panelTasks.Name == "mainPanel" && !t.Milestone.Bool)
                                            || (panelTasks.Name == "milestonesPanel" && t.Milestone.Bool))
                                        {

                                            Common.DrawTask.DrawBar3D(t, g, mFile, isPrinting, mView, new PseudoDrawing.SizeF(mUnitSize, mTaskHeight * Zoom.Y / 100), xmPoint, mDateFormat,
                                                t.TimelineRow,
                                                true, unitSize,
                                                mCollapsed[i].Level == 0,
                                                Zoom);
                                        }
                                    }

                                }

                            }
                        }
                    }
                }
                else
                {
                    foreach (Task t in AllTasks)
                    {
                        i++;
                        if (mCollapsed[i].Level == 0 && mCollapsed[i].Index - mStartTask >= 0)
                        {
                            int r = 0;
                            if (t.Styles.Contains(mView.Name))
                            {
                                r = ((Format)t.Styles[mView.Name]).Rows;
                            }
                            int rows = r == 0 ? Math.Max(visibleRows1, mView.Table.RowHeight) : Math.Max(visibleRows1, r);
                            int addit = 0;
                            if ((y - mPoint.Y) > areaHeight)
                            {
                                break;
                            }
                            bool IsBlank1 = true;
                            // Highlight is a real row index; the fill covers the whole row and is
                            // skipped when the app setting is off or a cell print is in progress.
                            if (i == Highlight && Global.app.AppSettings.ShowHighlight && !GridControl.TCell.IsForPrint)
                            {
                                Rectangle highlightRect = new Rectangle(0, (int)y, areaWidth, mTaskHeight * rows);
                                g.FillRectangle(backBrush, highlightRect);
                            }
                            visibleCount++;
                            for (int ii = 0; ii + addit < rows; ii++)
                            {

                                if (ii < 4 && mView.TextTop[ii] == 1)
                                {
                                    y += mTaskHeight;
                                    addit++;
                                    if (ii + addit >= rows)
                                        break;
                                }

                                y += mTaskHeight;
                                if (!t.IsNull)
                                {
                                    if (y > areaHeight + mPoint.Y + mTaskHeight)
                                    {
                                        break;
                                    }
                                    // x is days from mSDate minus the task's start metric, times
                                    // the step: 2.25 days, a metric of 0.25 and a 24-pixel step
                                    // put the bar 48 right of mPoint.X.
                                    x = (float)((t.Start.Ticks - mSDate.Ticks) / 864000000000.0f - t.Metrics.Start) * (float)mUnitSize;
                                    x += (float)mPoint.X;
                                    // The bar is centred in its slot: a 24-pixel slot with a
                                    // 16-pixel bar starts 4 below the slot top.
                                    PseudoDrawing.PointF xmPoint = new PseudoDrawing.PointF(x, y - mTaskHeight + (mTaskHeight - mView.GLayout.BarHeight * Zoom.Y / 100f) / 2.0f);
                                    if (IsBlank1)
                                    {
                                        // Hidden bars draw nothing unless they roll up; the
                                        // continue also skips the rest of this slot.
                                        if ((bool) t.HideBar && !(bool) t.Rollup) continue;
                                        // The 3D setting picks DrawBar3D over DrawBar; Calendar
                                        // screens size bars by the team-planner bar height, others
                                        // by the Gantt bar height, both scaled by Zoom.Y.
                                        if (Global.app.AppSettings.is3D)
                                        {
                                            if (mView.ScreenType == ScreenTypes.Calendar)
                                            {

                                                Common.DrawTask.DrawBar3D(t, g, mFile, isPrinting, mView, new PseudoDrawing.SizeF(
                                                    mUnitSize,
                                                    mView.TPLayout.BarHeightTeamPlanner * Zoom.Y / 100f),
                                                    xmPoint, mDateFormat,
                                                    ii,
                                                    true, unitSize,
                                                    mCollapsed[i].Level == 0,
                                                    Zoom);
                                            }
                                            else
                                            {
                                                Common.DrawTask.DrawBar3D(t, g, mFile, isPrinting, mView, new PseudoDrawing.SizeF(mUnitSize, mView.GLayout.BarHeight * Zoom.Y / 100f), xmPoint, mDateFormat, ii,
                                                true, unitSize,
                                                mCollapsed[i].Level == 0,
                                                Zoom);
                                            }

                                        }
                                        else if (mView.ScreenType == ScreenTypes.Calendar)
                                        {
                                            Common.DrawTask.DrawBar(t, g, mFile, isPrinting, mView, new PseudoDrawing.SizeF(
                                                        mUnitSize,
                                                        mView.TPLayout.BarHeightTeamPlanner * Zoom.Y / 100f),
                                                        xmPoint, mDateFormat,
                                                        ii,
                                                        true, unitSize,
                                                        mCollapsed[i].Level == 0,
                                                        Zoom);
                                        }
                                        else
                                        {
                                            Common.DrawTask.DrawBar(t, g, mFile, isPrinting, mView, new PseudoDrawing.SizeF(mUnitSize, mView.GLayout.BarHeight * Zoom.Y / 100f), xmPoint, mDateFormat, ii,
                                                true, unitSize,
                                                mCollapsed[i].Level == 0,
                                                Zoom);
                                        }
                                    }
                                    // The blank test uses the geometry just left on the task: a
                                    // span from its drawn start, offset and left text to its drawn
                                    // finish plus right text, one slot high; values still zero
                                    // from the reset count too.
                                    if (IsBlank && !t.IsNull)
                                    {
                                        Rectangle rect = new Rectangle(
                                        t.DrawStart + t.DrawOffset.X - t.LeftBarTextLength
                                        , xmPoint.Y, t.DrawFinish - t.DrawStart + t.LeftBarTextLength + t.RightBarTextLength
                                        , mTaskHeight);
                                        if (clipRect.IntersectsWith((RectangleF)rect))
                                        {
                                            IsBlank = false;
                                        }
                                    }
                                }

                                
                                if (ii < 4 && mView.TextBottom[ii] == 1)
                                {
                                    y += mTaskHeight;
                                    addit++;
                                    if (ii + addit >= rows)
                                        break;
                                }
                            }
                            if (rows > 1)
                            {
                                y += (rows - 1) * (unscaledTaskHeight * Zoom.Y / 100.0f - mTaskHeight);
                            }
                        }
                    }
                }
            }
            else if (resourceItems)
            {
                // Resource rows are drawn only on Calendar screens, one call per rolled-up row.
                foreach (Resource t in AllTasks)
                {
                    i++;
                    if (mCollapsed[i].Index - mStartTask >= 0)
                    {
                        int rows = t.RollupAssignments.Rows;
                        int addit = 0;
                        if ((y - mPoint.Y) > areaHeight)
                        {
                            break;
                        }
                        bool IsBlank1 = true;
                        visibleCount++;
                        for (int ii = 0; ii + addit < rows; ii++)
                        {
                            y += mTaskHeight;
                            if (y > areaHeight + mPoint.Y + mTaskHeight)
                            {
                                break;
                            }
                            // x starts at the project's earliest start, taken at the start of that
                            // day.
                            x = (float)((t.ParentFile.EarliestStart.Date.Ticks - mSDate.Ticks) / 864000000000.0f * (float)mUnitSize);
                            x += (float)mPoint.X;
                            PseudoDrawing.PointF xmPoint = new PseudoDrawing.PointF(x, (int)(y - mTaskHeight));
                            if (IsBlank1 && mView.ScreenType == ScreenTypes.Calendar)
                            {
                                
                                Common.DrawResource.DrawBar(t, g, mFile, isPrinting, mView, new PseudoDrawing.SizeF(
                                    mUnitSize,
                                    mView.TPLayout.BarHeightTeamPlanner * Zoom.Y / 100f),
                                    xmPoint, mDateFormat, ii, true, unitSize,
                                    true,
                                    true, Zoom);
                            }
                        }
                    }
                }
            }
            else
            {
                // Each unscheduled assignment without a resource pushes the list down one slot
                // before the assignment rows begin.
                foreach (ResourceAssignment t in mFile.GetAllUnassigned())
                {
                    if(t.Resource == null && t.IsUnscheduled)
                        y += mTaskHeight;
                }

                // Assignment rows are one slot each and, like resources, are drawn only on
                // Calendar screens.
                foreach (ResourceAssignment t in AllTasks)
                {
                    i++;
                    if (mCollapsed[i].Index - mStartTask >= 0)
                    {
                        int rows = 1;
                        int addit = 0;
                        if ((y - mPoint.Y) > areaHeight)
                        {
                            break;
                        }
                        bool IsBlank1 = true;
                        visibleCount++;
                        for (int ii = 0; ii + addit < rows; ii++)
                        {
                            y += mTaskHeight;
                            if (y > areaHeight + mPoint.Y + mTaskHeight)
                            {
                                break;
                            }
                            x = (int)((t.ParentFile.EarliestStart.Date.Ticks - mSDate.Ticks) / 864000000000.0f * (float)mUnitSize);
                            x += (float)mPoint.X;
                            PseudoDrawing.PointF xmPoint = new PseudoDrawing.PointF(x, (int)(y - mTaskHeight));
                            if (IsBlank1 && mView.ScreenType == ScreenTypes.Calendar)
                            {

                                Common.DrawAssignment.DrawBar(t, g, mFile, isPrinting, mView, new PseudoDrawing.SizeF(
                                    mUnitSize,
                                    mView.TPLayout.BarHeightTeamPlanner * Zoom.Y / 100),
                                    xmPoint, mDateFormat, ii, true, unitSize,
                                    true,
                                    true, Zoom);
                            }
                        }
                    }
                }
            }
            // Number of rows started in this pass.
            mVisNow = visibleCount;
            return (int)y;
        }

        private void DrawSubtasks(Task xTask, PseudoDrawing.Graphics g,
            MPPFile mFile, bool isPrinting,
            ViewData mView, PseudoDrawing.SizeF mSize,
            PseudoDrawing.Point mOffset, string mDatePattern,
            int mRow, bool mShowDeadline,
            float mUnitSize)
        {
        }

        /// <summary>
        /// Maps a pixel y to the real row index, walking shown rows from the vScroll-th shown row.
        /// Heights here are unscaled. Returns -1 when y is below the rows that fit or beyond the
        /// list.
        /// </summary>
        public int RowIndexForYPosition(int y, int VisibleHeightPixels)
        {
            int unscaledTaskHeight = Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight);
            {
                int height = vScroll;
                int visibleRows = mView.BarRows;
                int i1;
                for (i1 = 0; i1 < mView.BarRows; i1++)
                {
                    visibleRows += mView.TextTop[i1] + mView.TextBottom[i1];
                }
                int current = 0;
                int i = 0;

                int index = -1;

                Task t;
                // The loop ends when the height added reaches VisibleHeightPixels or the list runs
                // out.
                for (; i < mCollapsed.Length && current < VisibleHeightPixels; i++)
                {
                    if (mCollapsed[i].Level == 0)
                    {
                        index++;
                        // Rows whose visible number is below vScroll are above the screen and add
                        // no height.
                        if (mCollapsed[i].Index >= height)
                        {
                            t = (Task)AllTasks[i];
                            int r = 0;
                            if (t.Styles.Contains(mView.Name))
                            {
                                r = ((Format)t.Styles[mView.Name]).Rows;
                            }
                            int rows = r == 0 ? Math.Max(visibleRows, mView.Table.RowHeight) : Math.Max(visibleRows, r);
                            int HeightPerLine = unscaledTaskHeight * rows;
                            // With 20-pixel slots, one slot per row and vScroll 2, y 45 falls in
                            // the third row shown, from 40 to 60, and that row's real index is
                            // returned.
                            if (y >= current && y < current + HeightPerLine)
                            {
                                return i;
                            }
                            current += HeightPerLine;
                        }
                    }
                }
                return -1;
            }
        }

        /// <summary>
        /// Draws dependency links between shown tasks with visible bars in two passes: first each
        /// row gets a link y and an on-screen order, then each successor relation gets a polyline
        /// and arrowhead. mRowHeight arrives scaled, and mStartVisibleTask is compared with the
        /// count of shown rows. Segments also go into each relation's RelRegion path, and every
        /// processed relation into allRelations.
        /// </summary>
        private void DrawLinks2(PseudoDrawing.Graphics g, PseudoDrawing.PointF mPoint,
            float mStartVisibleTask, float VisibleHeightPixels, DateTime mSDate,
            PseudoDrawing.Point Zoom, float mRowHeight)
        {
            float lineWidth = Zoom.Y / 100.0f < 1 ? Zoom.Y / 100.0f : 1;
            allRelations.Clear();
            int xZoom = Zoom.X;
            // A length mismatch between the list and the visibility array is reported in red on
            // the chart instead of drawing any link.
            if (AllTasks.Count != mCollapsed.Length)
            {
                g.DrawString("DrawLinks2: AllTasks.Count != mCollapsed.Length", new PseudoDrawing.Font("Arial", 10, PseudoDrawing.FontStyle.Bold), PseudoDrawing.Brushes.Red, mPoint);
                return;
            }
            // Вычисляем количество видимых строк в таблице
            int visibleRows = mView.BarRows;
            for (int i = 0; i < mView.BarRows; i++)
            {
                visibleRows += mView.TextTop[i] + mView.TextBottom[i];
            }

            int startVisibleTask = -1;
            int endVisibleTask = -1;

            // Создаем массив всех задач
            LinksStructure[] ll = new LinksStructure[mCollapsed.Length];
            // total is the real index, visibleTask the count of shown rows seen, yStart the count
            // of rows laid out in the area minus one, and current the height laid out so far.
            int total = -1;
            int visibleTask = -1;
            int yStart = -1;
            float current = 0;
            foreach (Task xTask in AllTasks)
            {
                total++;
                Collaps el = mCollapsed[total];
                if (el.Level == 0)
                {
                    visibleTask++;
                }


                float linkY = 0;
                // Default link y: just above the area while nothing is laid out yet, just below
                // once the layout has passed VisibleHeightPixels; a laid-out row overwrites it
                // below.
                if (current == 0)
                {
                    linkY = -mRowHeight;
                }
                if (current > VisibleHeightPixels)
                {
                    linkY = VisibleHeightPixels + mRowHeight;
                }


                // startVisibleTask becomes the real index at which the shown-row count first
                // equals mStartVisibleTask.
                if (startVisibleTask == -1 && visibleTask == mStartVisibleTask)
                {
                    startVisibleTask = total;
                }
                // Rows are laid out while the height so far is within the area; endVisibleTask
                // ends as the last such row.
                if (el.Level == 0 && startVisibleTask > -1 && current <= VisibleHeightPixels)
                {
                    yStart++;
                    endVisibleTask = total;
                    int r = 0;
                    if (xTask.Styles.Contains(mView.Name))
                    {
                        r = ((Format)xTask.Styles[mView.Name]).Rows;
                    }
                    int rows = r == 0 ? Math.Max(visibleRows, mView.Table.RowHeight) : Math.Max(visibleRows, r);
                    int addit = 0;
                    float de = 0;
                    for (int j = 0; j + addit < rows; j++)
                    {
                        if (j < 4 && mView.TextTop[j] == 1)
                        {
                            current += mRowHeight;
                            de += mRowHeight;
                            addit++;
                            if (j + addit >= rows)
                                break;
                        }


                        // The link attaches to the slot named by the task's LinkRow for this view,
                        // slot 0 by default. At 100 percent zoom linkY is the height above that
                        // slot; otherwise the text-line part of it, de, is rescaled by Zoom.Y.
                        if ((xTask.LinkRow.Contains(mView.Name) ? (int)xTask.LinkRow[mView.Name] : 0) == j)
                        {
                            linkY = current - de + de * Zoom.Y / 100;
                        }

                        current += mRowHeight;
                        if (j < 4 && mView.TextBottom[j] == 1)
                        {
                            current += mRowHeight;
                            de += mRowHeight;
                            addit++;
                            if (j + addit >= rows)
                                break;
                        }

                    }
                }
                LinksStructure s = new LinksStructure();
                s.mTask = xTask;
                s.IndexInScreen = yStart;
                s.Y = linkY;
                ll[total] = s;
            }



            // Это нужно, чтобы нормально представлять данные в отображаемой области
            PseudoDrawing.PointF[] triangle = new PseudoDrawing.PointF[3];
            // Area height in whole pixels for the on-screen tests below.
            int clientHeight = (int)VisibleHeightPixels;

            // Tier step for this zoom; mTimescale.Same stands in for the tier comparison the other
            // layers make.
            float mUnitSize = GanttUnit.GetStep(
                mTimescale, mFile.DatePattern,
                mTimescale.BottomTier.Units,
                mTimescale.Size,
                mTimescale.BottomTier.Count,
                mTimescale.Same, xZoom);

            PseudoDrawing.Color searchForRelation;
            total = -1;
            foreach (Task xTask in AllTasks)
            {
                total++;
                Collaps el = mCollapsed[total];
                // Predecessors hidden by a collapse or with hidden bars draw no links.
                if (el.Level != 0 || xTask.HideBar.Bool)
                    continue;
                if (!xTask.LinkColor.Contains(mView.Name))
                {
                    xTask.SetLinksColor(mFile, mView.Name);
                }

                // Tasks without successors have nothing to route.
                if (xTask.UniqueIDSuccessors == null)
                    continue;

                int startD = ll[total].IndexInScreen;
                foreach (MPPRelation xRelation in xTask.UniqueIDSuccessors)
                {
                    Task nTask = xRelation.RelTask;
                    if (xRelation.RelRegion == null)
                    {
                        // The hit path is created on first use through the ScreenGantt factory; if
                        // no factory is set it stays null.
                        xRelation.RelRegion = Common.DrawShape.ScreenGantt.CreateGraphicsPath?.Invoke();

                    }
                    // Successors without a link colour for this view are skipped.
                    if (!nTask.LinkColor.Contains(mView.Name)) continue;
                    if (xTask.LinkColor.Contains(mView.Name))
                    {

                        int pos = AllTasks.IndexOf(nTask);
                        if (pos < 0 || mCollapsed[pos].Level != 0 || nTask.HideBar.Bool)
                        {
                            continue;
                        }
                        int endD = ll[pos].IndexInScreen;

                        // Links with both ends above the first shown row, or both after the last
                        // laid-out row, are skipped; one end in view is enough to draw.
                        if (total < startVisibleTask && pos < startVisibleTask)
                            continue;

                        if (total > endVisibleTask && pos > endVisibleTask)
                            continue;

                        // Absolute y of each end, from the per-row anchors of the first pass.
                        var y1 = mPoint.Y + ll[total].Y;
                        var y2 = mPoint.Y + ll[pos].Y;

                        // Arrow and offset sizes scale with Zoom.Y: 10 and 6 pixels, and ew 2, at
                        // 100 percent.
                        var ew = 2 * Zoom.Y / 100.0f;
                        float mXEnd;
                        float mYStart;
                        float mArrowX = 10 * Zoom.Y / 100.0f;
                        float mArrowY = 6 * Zoom.Y / 100.0f;
                        float ArrowXLineF = 10 * Zoom.Y / 100.0f; //Число пикселей на которые уводится линия для стрелки
                        float ArrowYLineF = 6 * Zoom.Y / 100.0f; //Сдвиг по Y от центра для линии к стрелки
                        float ArrowXLine = 10 * Zoom.Y / 100.0f; //Число пикселей на которые уводится линия для стрелки
                        float ArrowYLine = 6 * Zoom.Y / 100.0f; //Сдвиг по Y от центра для линии к стрелки
                        int preshiftFirst = 0;
                        int preshiftSecond = 0;
                        int mSuccShiftStart = 0;
                        int mSuccShiftEnd = 0;
                        int mAmendLinkLine = 0;
                        // Shape metrics per view move the link ends off the bar shape: the start
                        // moves left by ShapeStart times 6 and the finish right by ShapeFinish
                        // times 6 at 100 percent, so ShapeStart 1 turns a start at 100 into 94.
                        searchForRelation = Common.ConvertMPP.Color((MPPColor)xTask.LinkColor[mView.Name]);
                        preshiftFirst = (int)xTask.Metrics.ShapeStart[mView.Name];
                        mSuccShiftStart = (int)xTask.Metrics.ShapeFinish[mView.Name];
                        mAmendLinkLine = (int)xTask.Metrics.ShapeMiddle[mView.Name];

                        preshiftSecond = (int)nTask.Metrics.ShapeStart[mView.Name];
                        mSuccShiftEnd = (int)nTask.Metrics.ShapeFinish[mView.Name];
                        int mAmendLinkLineR = (int)nTask.Metrics.ShapeMiddle[mView.Name];

                        // x of each end is days from mSDate times the step, before shifts and
                        // offset.
                        float mStartX = (((xTask.Start.Ticks - mSDate.Ticks) / (1.0f * 864000000000)) * mUnitSize);
                        float mEndX = (((xTask.Finish.Ticks - mSDate.Ticks) / (1.0f * 864000000000)) * mUnitSize);
                        float mStartX1 = (((nTask.Start.Ticks - mSDate.Ticks) / (1.0f * 864000000000)) * mUnitSize);
                        float mEndX1 = (((nTask.Finish.Ticks - mSDate.Ticks) / (1.0f * 864000000000)) * mUnitSize);

                        // mSearchF is the snapping grid: the smaller of the tier step and the unit
                        // size.
                        float mSearchF = Math.Min(mUnitSize, GanttUnit.GetUnitSize(mTimescale, mFile.DatePattern, xZoom));
                        // With round bars and a bottom tier at or below Days in the unit enum,
                        // ends snap to multiples of mSearchF: a start at the default start time
                        // rounds down, a finish at the default end time rounds up, and milestones
                        // or zero-width bars collapse to one snapped point. With mSearchF 20, 47
                        // rounds down to 40 and up to 60, while 40 stays 40 both ways.
                        if (mView.GLayout.RoundBars && mTimescale.BottomTier.Units <= (int)TimescaleUnits.Days)
                        {
                            if (mStartX == mEndX || xTask.Milestone.Bool)
                            {
                                if (xTask.Start.Date.Hour == mFile.DateTimeSettings.DefaultStartTimeAsDate.Hour &&
                                    xTask.Start.Date.Minute == mFile.DateTimeSettings.DefaultStartTimeAsDate.Minute)
                                {
                                    mStartX = (int)((mStartX) / mSearchF) * mSearchF;
                                    mEndX = mStartX;
                                }
                                else
                                {
                                    mEndX = ((int)(mEndX / mSearchF) + (((int)(mEndX / mSearchF) == mEndX / mSearchF) ? 0 : 1)) * mSearchF;
                                    mStartX = mEndX;
                                }

                            }
                            else
                            {
                                if (xTask.Finish.Date.Hour == mFile.DateTimeSettings.DefaultEndTimeAsDate.Hour &&
                                    xTask.Finish.Date.Minute == mFile.DateTimeSettings.DefaultEndTimeAsDate.Minute)
                                {
                                    mEndX = ((int)(mEndX / mSearchF) + (((int)(mEndX / mSearchF) == mEndX / mSearchF) ? 0 : 1)) * mSearchF;
                                }
                                if (xTask.Start.Date.Hour == mFile.DateTimeSettings.DefaultStartTimeAsDate.Hour &&
                                    xTask.Start.Date.Minute == mFile.DateTimeSettings.DefaultStartTimeAsDate.Minute)
                                {
                                    mStartX = (int)((mStartX) / mSearchF) * mSearchF;
                                }
                            }
                            if (mStartX1 == mEndX1 || nTask.Milestone.Bool)
                            {
                                if (nTask.Start.Date.Hour == mFile.DateTimeSettings.DefaultStartTimeAsDate.Hour &&
                                    nTask.Start.Date.Minute == mFile.DateTimeSettings.DefaultStartTimeAsDate.Minute)
                                {
                                    mStartX1 = (int)((mStartX1) / mSearchF) * mSearchF;
                                    mEndX1 = mStartX1;
                                }
                                else
                                {
                                    mEndX1 = ((int)(mEndX1 / mSearchF) + (((int)(mEndX1 / mSearchF) == mEndX1 / mSearchF) ? 0 : 1)) * mSearchF;
                                    mStartX1 = mEndX1;
                                }

                            }
                            else
                            {
                                if (nTask.Finish.Date.Hour == mFile.DateTimeSettings.DefaultEndTimeAsDate.Hour &&
                                    nTask.Finish.Date.Minute == mFile.DateTimeSettings.DefaultEndTimeAsDate.Minute)
                                {
                                    mEndX1 = ((int)(mEndX1 / mSearchF) + (((int)(mEndX1 / mSearchF) == mEndX1 / mSearchF) ? 0 : 1)) * mSearchF;
                                }
                                if (nTask.Start.Date.Hour == mFile.DateTimeSettings.DefaultStartTimeAsDate.Hour &&
                                    nTask.Start.Date.Minute == mFile.DateTimeSettings.DefaultStartTimeAsDate.Minute)
                                {
                                    mStartX1 = (int)((mStartX1) / mSearchF) * mSearchF;
                                }
                            }
                        }
                        
                        // When ShapeMiddle and ShapeFinish are both 0, the finish is placed one
                        // offset right of the start, 6 pixels at 100 percent.
                        if (mAmendLinkLine == 0 && mSuccShiftStart == 0)
                        {
                            mEndX = mStartX + 1 * ArrowYLine;
                        }
                        if (mAmendLinkLineR == 0 && mSuccShiftEnd == 0)
                        {
                            mEndX1 = mStartX1 + 1 * ArrowYLine;
                        }

                        // Shifts are applied before the area origin, so the shape offsets are in
                        // area-relative pixels.
                        mStartX += (float)(preshiftFirst * ArrowYLine * -1);
                        mEndX += (float)(mSuccShiftStart * ArrowYLine);
                        mStartX1 += (float)(preshiftSecond * ArrowYLine * -1);
                        mEndX1 += (float)(mSuccShiftEnd * ArrowYLine);

                        mStartX += (float)mPoint.X;
                        mEndX += (float)mPoint.X;
                        mStartX1 += (float)mPoint.X;
                        mEndX1 += (float)mPoint.X;

                        // Segments added to this path form the relation's hit area.
                        PseudoDrawing.GraphicsPath r = (PseudoDrawing.GraphicsPath)xRelation.RelRegion;

                        // Это случай FF, когда завершение предшественника соединяется с завершением преемника
                        switch (xRelation.Type)
                        {
                            // FF: out from the predecessor's finish to 10 past the later finish,
                            // vertical to the successor's mid-row, and back 10 with a
                            // left-pointing arrow. End segments are drawn only when that end is
                            // laid out and within the area; the vertical is always drawn and left
                            // to the clip.
                            case RelationEnum.FinishToFinish:
                                {
                                    // Вычисляем координаты вершин для рисования связей
                                    y1 += mRowHeight / 2;
                                    mXEnd = (mEndX1 > mEndX ? mEndX1 : mEndX) + ArrowXLine;
                                    if (startD >= 0 && y1 <= clientHeight + mPoint.Y)
                                    {
                                        r.AddLine(mEndX, y1, mXEnd, y1);
                                        g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mEndX, y1, mXEnd, y1);
                                    }
                                    mYStart = y2 + mRowHeight / 2;
                                    r.AddLine(mXEnd, y1, mXEnd, y1);
                                    g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mXEnd, y1, mXEnd, mYStart);
                                    if (endD >= 0 && y2 <= clientHeight + mPoint.Y)
                                    {
                                        r.AddLine(mXEnd, mYStart, mXEnd - ArrowXLine, mYStart);
                                        g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mXEnd, mYStart, mXEnd - ArrowXLine, mYStart);
                                        triangle[0].X = mXEnd - ArrowXLine + ArrowYLine;
                                        triangle[0].Y = mYStart - ArrowXLineF / 2;
                                        triangle[1].X = mXEnd - ArrowXLine + ArrowYLine;
                                        triangle[1].Y = mYStart + ArrowXLineF / 2;
                                        triangle[2].X = mXEnd - ArrowXLine;
                                        triangle[2].Y = mYStart;
                                        r.AddPolygon(triangle);
                                        g.FillPolygon(new PseudoDrawing.SolidBrush(searchForRelation), triangle);
                                    }
                                }
                                break;
                            // Это случай FS, когда завершение предшественника соединяется с началом преемника
                            case RelationEnum.FinishToStart:
                                {
                                    // With the LFName link type, a gap over twice the offset (12
                                    // at 100 percent) routes straight: across to 10 before the
                                    // successor, vertical, then into its start with a
                                    // right-pointing arrow. A smaller gap goes 5 past the later x,
                                    // half a row toward the successor, back to 10 before its
                                    // start, then down and in.
                                    if (mView.GLayout.LinkType == LinkTypeEnum.LFName)
                                    {
                                        if (mStartX1 - mEndX > ArrowYLineF * 2)
                                        {
                                            // Вычисляем координаты вершин для рисования связей
                                            y1 += mRowHeight / 2;
                                            mXEnd = (mStartX1 > mEndX ? mStartX1 : mEndX) - ArrowXLine;
                                            if (startD >= 0 && y1 <= clientHeight + mPoint.Y)
                                            {
                                                g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mEndX, y1, mXEnd, y1);
                                            }
                                            g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mStartX1 - ArrowXLine, y1, mStartX1 - ArrowXLine, y2 + mRowHeight / 2);
                                            if (endD >= 0 && y2 <= clientHeight + mPoint.Y)
                                            {
                                                g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mStartX1 - ArrowXLine, y2 + mRowHeight / 2, mStartX1, y2 + mRowHeight / 2);
                                                mXEnd = mStartX1;
                                                mYStart = y2 + mRowHeight / 2;
                                                triangle[0].X = mXEnd - mArrowY;
                                                triangle[0].Y = mYStart - mArrowX / 2;
                                                triangle[1].X = mXEnd - mArrowY;
                                                triangle[1].Y = mYStart + mArrowX / 2;
                                                triangle[2].X = mXEnd;
                                                triangle[2].Y = mYStart;
                                                g.FillPolygon(new PseudoDrawing.SolidBrush(searchForRelation), triangle);

                                            }
                                        }
                                        else
                                        {
                                            // Вычисляем координаты вершин для рисования связей
                                            y1 += mRowHeight / 2;
                                            mXEnd = (mStartX1 > mEndX ? mStartX1 : mEndX) + ArrowXLine / 2;
                                            // 1 when the successor is laid out below the
                                            // predecessor, -1 otherwise.
                                            int mUpOrDown = (startD < endD) ? 1 : -1;
                                            if (startD >= 0 && y1 <= clientHeight + mPoint.Y)
                                            {
                                                g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mEndX, y1, mXEnd, y1);
                                            }
                                            if (startD >= 0 && y1 <= clientHeight + mPoint.Y)
                                            {
                                                g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mXEnd, y1, mXEnd, y1 + mRowHeight / 2 * mUpOrDown);
                                                y1 += mRowHeight / 2 * mUpOrDown;
                                                g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mStartX1 - ArrowXLine, y1, mXEnd, y1);

                                            }
                                            g.DrawLine(new PseudoDrawing.Pen(searchForRelation), mStartX1 - ArrowXLine, y1, mStartX1 - ArrowXLine, y2 + mRowHeight / 2);
                                            if (endD >= 0 && y2 <= clientHeight + mPoint.Y)
                                            {
                                                g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mStartX1 - ArrowXLine, y2 + mRowHeight / 2, mStartX1, y2 + mRowHeight / 2);
                                                mXEnd = mStartX1;
                                                mYStart = y2 + mRowHeight / 2;
                                                triangle[0].X = mXEnd - mArrowY;
                                                triangle[0].Y = mYStart - mArrowX / 2;
                                                triangle[1].X = mXEnd - mArrowY;
                                                triangle[1].Y = mYStart + mArrowX / 2;
                                                triangle[2].X = mXEnd;
                                                triangle[2].Y = mYStart;
                                                g.FillPolygon(new PseudoDrawing.SolidBrush(searchForRelation), triangle);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Вычисляем координаты вершин для рисования связей
                                        y1 += mRowHeight / 2;

                                        // Other link types drop straight onto the successor bar
                                        // when it starts no more than 12 pixels before the
                                        // predecessor's finish at 100 percent: a vertical at 5
                                        // past the later x, ending at the successor row's top when
                                        // it lies below and its bottom when above, with an arrow
                                        // pointing into the bar.
                                        mXEnd = (mStartX1 > mEndX ? mStartX1 : mEndX) + ArrowXLine / 2;
                                        if (startD >= 0 && y1 <= clientHeight + mPoint.Y)
                                        {
                                            r.AddLine(mEndX, y1, mXEnd, y1);
                                            g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mEndX, y1, mXEnd, y1);
                                        }
                                        if (mStartX1 - mEndX > ArrowYLineF * -2)
                                        {
                                            float mUpOrDown = startD < endD ? 0 : mRowHeight;
                                            g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mXEnd, y1, mXEnd, y2 + mUpOrDown);
                                            if (endD >= 0 && y2 <= clientHeight + mPoint.Y)
                                            {
                                                int mUp = startD < endD ? 1 : -1;
                                                int mUp1 = startD < endD ? 0 : -1;
                                                triangle[0].X = mXEnd - ArrowXLine / 2;
                                                // Going down at 100 percent, the arrow's base sits 4
                                                // above the row top and its tip 2 below it; going
                                                // up, both mirror around the row bottom, shifted one
                                                // pixel up, so the base is 3 below it and the tip 3
                                                // above.
                                                triangle[0].Y = y2 + mUpOrDown + (ew - mArrowY) * mUp + mUp1;
                                                triangle[1].X = mXEnd + ArrowXLine / 2;
                                                triangle[1].Y = y2 + mUpOrDown + (ew - mArrowY) * mUp + mUp1;
                                                triangle[2].X = mXEnd;
                                                triangle[2].Y = y2 + mUpOrDown + ew * mUp + mUp1;
                                                r.AddPolygon(triangle);
                                                g.FillPolygon(new PseudoDrawing.SolidBrush(searchForRelation), triangle);
                                            }
                                        }
                                        else
                                        {
                                            // Otherwise the link detours: down 5 past the later x
                                            // by half a row toward the successor, back to 10
                                            // before its start, vertical to its mid-row, then in
                                            // with a right-pointing arrow.
                                            int mUpOrDown = startD < endD ? 1 : -1;
                                            if (startD >= 0 && y1 <= clientHeight + mPoint.Y)
                                            {
                                                r.AddLine(mXEnd, y1, mXEnd, y1 + mRowHeight / 2 * mUpOrDown);
                                                g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mXEnd, y1, mXEnd, y1 + mRowHeight / 2 * mUpOrDown);
                                                y1 += mRowHeight / 2 * mUpOrDown;
                                                r.AddLine(mStartX1 - ArrowXLine, y1, mXEnd, y1);
                                                g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mStartX1 - ArrowXLine, y1, mXEnd, y1);
                                            }
                                            r.AddLine(mStartX1 - ArrowXLine, y1, mStartX1 - ArrowXLine, y2 + mRowHeight / 2);
                                            g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mStartX1 - ArrowXLine, y1, mStartX1 - ArrowXLine, y2 + mRowHeight / 2);
                                            if (endD >= 0 && y2 <= clientHeight + mPoint.Y)
                                            {
                                                r.AddLine(mStartX1 - ArrowXLine, y2 + mRowHeight / 2, mStartX1, y2 + mRowHeight / 2);
                                                g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mStartX1 - ArrowXLine, y2 + mRowHeight / 2, mStartX1, y2 + mRowHeight / 2);
                                                mXEnd = mStartX1;
                                                mYStart = y2 + mRowHeight / 2;
                                                triangle[0].X = mXEnd - mArrowY;
                                                triangle[0].Y = mYStart - mArrowX / 2;
                                                triangle[1].X = mXEnd - mArrowY;
                                                triangle[1].Y = mYStart + mArrowX / 2;
                                                triangle[2].X = mXEnd;
                                                triangle[2].Y = mYStart;
                                                r.AddPolygon(triangle);
                                                g.FillPolygon(new PseudoDrawing.SolidBrush(searchForRelation), triangle);
                                            }
                                        }
                                    }
                                }
                                break;
                            // Случай SS, начало предшественника идет с началом преемника
                            case RelationEnum.StartToStart:
                                {
                                    // Вычисляем координаты вершин для рисования связей
                                    y1 += mRowHeight / 2;
                                    // SS: left 10 from the predecessor's start, half a row toward
                                    // the successor, across to 10 past the successor's finish,
                                    // vertical to its mid-row, and back 10 with a left-pointing
                                    // arrow.
                                    mXEnd = mStartX - ArrowXLine;
                                    if (startD >= 0 && y1 <= clientHeight + mPoint.Y)
                                    {
                                        g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mStartX, y1, mXEnd, y1);
                                        g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mXEnd, y1, mXEnd, startD < endD ? y1 + mRowHeight / 2 : y1 - mRowHeight / 2);
                                        g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mXEnd, startD < endD ? y1 + mRowHeight / 2 : y1 - mRowHeight / 2, mEndX1 + ArrowXLine, startD < endD ? y1 + mRowHeight / 2 : y1 - mRowHeight / 2);
                                    }
                                    y1 = startD < endD ? y1 + mRowHeight / 2 : y1 - mRowHeight / 2;
                                    mXEnd = mEndX1 + ArrowXLine;
                                    mYStart = y2 + mRowHeight / 2;
                                    g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mXEnd, y1, mXEnd, mYStart);
                                    if (endD >= 0 && y2 <= clientHeight + mPoint.Y)
                                    {
                                        g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mXEnd, mYStart, mXEnd - ArrowXLine, mYStart);
                                        triangle[0].X = mXEnd - ArrowXLine + ArrowYLine;
                                        triangle[0].Y = mYStart - ArrowXLineF / 2;
                                        triangle[1].X = mXEnd - ArrowXLine + ArrowYLine;
                                        triangle[1].Y = mYStart + ArrowXLineF / 2;
                                        triangle[2].X = mXEnd - ArrowXLine;
                                        triangle[2].Y = mYStart;
                                        g.FillPolygon(new PseudoDrawing.SolidBrush(searchForRelation), triangle);
                                    }
                                }
                                break;
                            // Случай SF, когда начало предшественника связано с преемником
                            case RelationEnum.StartToFinish:
                                {
                                    // Вычисляем координаты вершин для рисования связей
                                    y1 += mRowHeight / 2;
                                    // SF: left from the predecessor's start to 10 before the
                                    // earlier start, vertical to the successor's mid-row, then
                                    // right into the successor's start with a right-pointing
                                    // arrow.
                                    mXEnd = (mStartX1 < mStartX ? mStartX1 : mStartX) - ArrowXLine;
                                    if (startD >= 0 && y1 <= clientHeight + mPoint.Y)
                                    {
                                        g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mStartX, y1, mXEnd, y1);
                                    }
                                    mYStart = y2 + mRowHeight / 2;
                                    g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mXEnd, y1, mXEnd, mYStart);
                                    if (endD >= 0 && y2 <= clientHeight + mPoint.Y)
                                    {
                                        g.DrawLine(new PseudoDrawing.Pen(searchForRelation, lineWidth), mXEnd, mYStart, mStartX1, mYStart);
                                        mXEnd = mStartX1 - ArrowXLine;

                                        triangle[0].X = mXEnd + ArrowXLine - ArrowYLine;
                                        triangle[0].Y = mYStart - ArrowXLineF / 2;
                                        triangle[1].X = mXEnd + ArrowXLine - ArrowYLine;
                                        triangle[1].Y = mYStart + ArrowXLineF / 2;
                                        triangle[2].X = mXEnd + ArrowXLine;
                                        triangle[2].Y = mYStart;
                                        g.FillPolygon(new PseudoDrawing.SolidBrush(searchForRelation), triangle);
                                    }
                                }
                                break;
                        }
                        // Every relation that passed the filters is recorded, whether or not any
                        // of its segments fell inside the area.
                        allRelations.Add(xRelation);
                    }
                }
            }
        }

        /// <summary>
        /// Integer-pixel link painter over the real index range mRStart to mRFinish. For each pair
        /// it finds the link y by walking the shown rows from mStartTask, defaulting to a point
        /// above the area for rows before it and below the area otherwise, then routes FF, FS, SF
        /// and SS links with fixed 10 and 6 pixel arrows in the predecessor's link colour.
        /// </summary>
        private void DrawLinks(PseudoDrawing.Graphics g, PseudoDrawing.Point mPoint, int mStartTask, DateTime mSDate, int mRStart, int mRFinish, int xZoom, int mRowHeight)
        {
            Task X;
            PseudoDrawing.Point[] triangle = new PseudoDrawing.Point[3];
            int i = -1;
            int startD, endD, start, end, FirstK, FinishK, SecondK, endy, h;
            float mUnitSize;
            int shiftpan = 2;
            int i1, mXEnd, mYStart;
            int mArrowX = 10;
            int mArrowY = 6;
            int ArrowX = 10;
            int ArrowY = 6;
            // Area height comes from the graphics' visible clip rather than a parameter.
            int clientHeight = (int)g.VisibleClipBounds.Height;

            mUnitSize = GanttUnit.GetStep(
                mTimescale, mFile.DatePattern,
                mTimescale.BottomTier.Units,
                mTimescale.Size,
                mTimescale.BottomTier.Count,
                mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units &&
                mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count, xZoom);

            foreach (Task xTask in AllTasks)
            {
                i++;
                // Predecessors outside the index range, hidden, null, without a visible bar or
                // without a link colour are skipped.
                if (i < mRStart || i > mRFinish)
                    continue;
                if (mCollapsed[i].Level != 0)
                    continue;
                if (xTask.IsNull)
                    continue;
                if (xTask.HideBar.Bool)
                {
                    continue;
                }
                if (!xTask.LinkColor.Contains(mView.Name)) continue;

                if (xTask.UniqueIDSuccessors == null)
                    continue;

                // Negative startD means the predecessor lies above the first shown row.
                startD = mCollapsed[i].Index - mStartTask;
                foreach (MPPRelation xRelation in xTask.UniqueIDSuccessors)
                {
                    // The successor is fetched from the file by UniqueID and must pass the same
                    // filters.
                    X = mFile.getTaskByUniqueID(xRelation.RelTask.UniqueID);
                    if (!X.LinkColor.Contains(mView.Name)) continue;
                    int pos = AllTasks.IndexOf(X);
                    if (pos < mRStart || pos > mRFinish)
                    {
                        continue;
                    }
                    if (mCollapsed[pos].Level != 0)
                    {
                        continue;
                    }
                    if (X.IsNull)
                        continue;
                    if (X.HideBar.Bool)
                    {
                        continue;
                    }
                    endD = mCollapsed[pos].Index - mStartTask;

                    // Both ends above the first shown row means nothing to draw.
                    if ((startD < 0) && (endD < 0))
                    {
                        continue;
                    }
                    // Defaults before the row walk: one row above the area for rows before the
                    // start, one pixel below the area for the rest.
                    if (startD < 0)
                    {
                        SecondK = mPoint.Y - mRowHeight;
                    }
                    else
                    {
                        SecondK = mPoint.Y + clientHeight + 1;
                    }
                    if (endD < 0)
                    {
                        endy = mPoint.Y - mRowHeight;
                    }
                    else
                    {
                        endy = mPoint.Y + clientHeight + 1;
                    }
                    // Walks every shown row from the start row to find both y values; the walk
                    // stops adding once it reaches the area bottom, so ends further down keep
                    // their default.
                    i1 = -1;
                    int mHeight = mPoint.Y;
                    foreach (Task XXTask in AllTasks)
                    {
                        i1++;
                        if (mCollapsed[i1].Level == 0)
                        {
                            h = mCollapsed[i1].Index - mStartTask;
                            if (h < 0)
                            {
                                continue;
                            }
                            int r = 0;
                            int visibleRows1 = mView.BarRows;
                            for (int i3 = 0; i3 < mView.BarRows; i3++)
                            {
                                visibleRows1 += mView.TextTop[i3] + mView.TextBottom[i3];
                            }
                            if (XXTask.Styles.Contains(mView.Name))
                            {
                                r = ((Format)XXTask.Styles[mView.Name]).Rows;
                            }
                            int rows = r == 0 ? Math.Max(visibleRows1, mView.Table.RowHeight) : Math.Max(visibleRows1, r);
                            int GGreen = 0;
                            for (int j = 0; j + GGreen < rows; j++)
                            {
                                if (j < 4 && mView.TextTop[j] == 1)
                                {
                                    mHeight += mRowHeight;
                                    GGreen++;
                                    if (j + GGreen >= rows)
                                    {
                                        break;
                                    }
                                }
                                if (mHeight >= clientHeight + mPoint.Y)
                                {
                                    break;
                                }
                                if (startD == h && (((XXTask.LinkRow.Contains(mView.Name) ? (int)XXTask.LinkRow[mView.Name] : 0) == j)))
                                {
                                    SecondK = mHeight;
                                }
                                if (endD == h && (((XXTask.LinkRow.Contains(mView.Name) ? (int)XXTask.LinkRow[mView.Name] : 0) == j)))
                                {
                                    endy = mHeight;
                                }
                                mHeight += mRowHeight;
                                if (j < 4 && mView.TextBottom[j] == 1)
                                {
                                    mHeight += mRowHeight;
                                    GGreen++;
                                    if (j + GGreen >= rows)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    // Both ends below the area height means nothing to draw.
                    if ((SecondK > clientHeight) && (endy > clientHeight))
                    {
                        continue;
                    }

                    // Colour and shape shifts come from the predecessor's entries for this view;
                    // without an entry the link is black and unshifted.
                    int mSuccShiftStart = 0, preshiftFirst = 0, mAmendLinkLine = 0;
                    PseudoDrawing.Color mFC = PseudoDrawing.Color.Black;
                    if (xTask.LinkColor.Contains(mView.Name))
                    {
                        mFC = (PseudoDrawing.Color)xTask.LinkColor[mView.Name];
                        preshiftFirst = (int)xTask.Metrics.ShapeStart[mView.Name];
                        mSuccShiftStart = (int)xTask.Metrics.ShapeFinish[mView.Name];
                        mAmendLinkLine = (int)xTask.Metrics.ShapeMiddle[mView.Name];
                    }
                    // start and end are the predecessor's x, FirstK and FinishK the successor's,
                    // all truncated to whole pixels.
                    start = preshiftFirst * ArrowY * -1 + (int)((xTask.Start.Ticks - mSDate.Ticks) / 864000000000.0f * (float)mUnitSize);
                    end = mSuccShiftStart * ArrowY + (int)((xTask.Finish.Ticks - mSDate.Ticks) / 864000000000.0f * (float)mUnitSize);
                    FirstK = preshiftFirst * ArrowY * -1 + (int)((X.Start.Ticks - mSDate.Ticks) / 864000000000.0f * (float)mUnitSize);
                    FinishK = mSuccShiftStart * ArrowY + (int)((X.Finish.Ticks - mSDate.Ticks) / 864000000000.0f * (float)mUnitSize);
                    // With no middle or finish shift, each bar's end is placed 12 pixels right of
                    // its start.
                    if ((mAmendLinkLine == 0) && (mSuccShiftStart == 0))
                    {
                        end = start + 2 * ArrowY;
                    }
                    if ((mAmendLinkLine == 0) && (mSuccShiftStart == 0))
                    {
                        FinishK = FirstK + 2 * ArrowY;
                    }

                    start += mPoint.X;
                    end += mPoint.X;
                    FirstK += mPoint.X;
                    FinishK += mPoint.X;
                    // Это случай FF, когда завершение предшественника соединяется с завершением преемника
                    switch (xRelation.Type)
                    {
                        // FF follows the same route as in DrawLinks2 with 10-pixel reach and a
                        // 6-pixel-deep arrow.
                        case RelationEnum.FinishToFinish:
                            {
                                // Вычисляем координаты вершин для рисования связей
                                SecondK += mRowHeight / 2;
                                mXEnd = ((FinishK > end) ? FinishK : end) + ArrowX;
                                if ((startD >= 0) && (SecondK <= clientHeight + mPoint.Y))
                                {
                                    g.DrawLine(new PseudoDrawing.Pen(mFC), end, SecondK, mXEnd, SecondK);
                                }
                                mYStart = endy + mRowHeight / 2;
                                g.DrawLine(new PseudoDrawing.Pen(mFC), mXEnd, SecondK, mXEnd, mYStart);
                                if ((endD >= 0) && (endy <= clientHeight + mPoint.Y))
                                {
                                    g.DrawLine(new PseudoDrawing.Pen(mFC), mXEnd, mYStart, mXEnd - ArrowX, mYStart);
                                    triangle[0].X = mXEnd - ArrowX + ArrowY;
                                    triangle[0].Y = mYStart - mArrowX / 2;
                                    triangle[1].X = mXEnd - ArrowX + ArrowY;
                                    triangle[1].Y = mYStart + mArrowX / 2;
                                    triangle[2].X = mXEnd - ArrowX;
                                    triangle[2].Y = mYStart;
                                    g.FillPolygon(new PseudoDrawing.SolidBrush(mFC), triangle);
                                }
                            }
                            break;
                        case RelationEnum.FinishToStart:
                            {
                                // Вычисляем координаты вершин для рисования связей
                                SecondK += mRowHeight / 2;
                                mXEnd = ((FirstK > end) ? FirstK : end) + ArrowX / 2;
                                if ((startD >= 0) && (SecondK <= clientHeight + mPoint.Y))
                                {
                                    g.DrawLine(new PseudoDrawing.Pen(mFC), end, SecondK, mXEnd, SecondK);
                                }
                                // FS drops onto the successor when it starts no more than 12
                                // pixels before the predecessor's end, with the arrow offset by
                                // shiftpan 2; otherwise it detours half a row toward it.
                                if (FirstK - end > ArrowY * -2)
                                {
                                    g.DrawLine(new PseudoDrawing.Pen(mFC), mXEnd, SecondK, mXEnd, endy + ((startD < endD) ? 0 : mRowHeight));
                                    if ((endD >= 0) && (endy <= clientHeight + mPoint.Y))
                                    {
                                        int mup = (startD < endD) ? 1 : -1;
                                        int mup1 = (startD < endD) ? 0 : -1;
                                        triangle[0].X = mXEnd - ArrowX / 2;
                                        triangle[0].Y = endy + ((startD < endD) ? 0 : mRowHeight) + (shiftpan - mArrowY) * mup + mup1;
                                        triangle[1].X = mXEnd + ArrowX / 2;
                                        triangle[1].Y = endy + ((startD < endD) ? 0 : mRowHeight) + (shiftpan - mArrowY) * mup + mup1;
                                        triangle[2].X = mXEnd;
                                        triangle[2].Y = endy + ((startD < endD) ? 0 : mRowHeight) + shiftpan * mup + mup1;
                                        g.FillPolygon(new PseudoDrawing.SolidBrush(mFC), triangle);
                                    }
                                }
                                else
                                {
                                    int mup = (startD < endD) ? 1 : -1;
                                    if ((startD >= 0) && (SecondK <= clientHeight + mPoint.Y))
                                    {
                                        g.DrawLine(new PseudoDrawing.Pen(mFC), mXEnd, SecondK, mXEnd, SecondK + mRowHeight / 2 * mup);
                                        SecondK += mRowHeight / 2 * mup;
                                        g.DrawLine(new PseudoDrawing.Pen(mFC), FirstK - ArrowX, SecondK, mXEnd, SecondK);
                                    }
                                    g.DrawLine(new PseudoDrawing.Pen(mFC), FirstK - ArrowX, SecondK, FirstK - ArrowX, endy + mRowHeight / 2);
                                    if ((endD >= 0) && (endy <= clientHeight + mPoint.Y))
                                    {
                                        g.DrawLine(new PseudoDrawing.Pen(mFC), FirstK - ArrowX, endy + mRowHeight / 2, FirstK, endy + mRowHeight / 2);
                                        mXEnd = FirstK;
                                        mYStart = endy + mRowHeight / 2;
                                        triangle[0].X = mXEnd - mArrowY;
                                        triangle[0].Y = mYStart - mArrowX / 2;
                                        triangle[1].X = mXEnd - mArrowY;
                                        triangle[1].Y = mYStart + mArrowX / 2;
                                        triangle[2].X = mXEnd;
                                        triangle[2].Y = mYStart;
                                        g.FillPolygon(new PseudoDrawing.SolidBrush(mFC), triangle);
                                    }
                                }
                            }
                            break;
                        case RelationEnum.StartToFinish:
                            {
                                SecondK += mRowHeight / 2;
                                // SF turns at 10 before the earlier of the two starts.
                                mXEnd = ((FirstK < start) ? FirstK : start) - ArrowX;
                                if ((startD >= 0) && (SecondK <= clientHeight + mPoint.Y))
                                {
                                    g.DrawLine(new PseudoDrawing.Pen(mFC), start, SecondK, mXEnd, SecondK);
                                }
                                mYStart = endy + mRowHeight / 2;
                                g.DrawLine(new PseudoDrawing.Pen(mFC), mXEnd, SecondK, mXEnd, mYStart);
                                if ((endD >= 0) && (endy <= clientHeight + mPoint.Y))
                                {
                                    g.DrawLine(new PseudoDrawing.Pen(mFC), mXEnd, mYStart, FirstK, mYStart);
                                    mXEnd = FirstK - ArrowX;
                                    triangle[0].X = mXEnd + ArrowX - ArrowY;
                                    triangle[0].Y = mYStart - mArrowX / 2;
                                    triangle[1].X = mXEnd + ArrowX - ArrowY;
                                    triangle[1].Y = mYStart + mArrowX / 2;
                                    triangle[2].X = mXEnd + ArrowX;
                                    triangle[2].Y = mYStart;
                                    g.FillPolygon(new PseudoDrawing.SolidBrush(mFC), triangle);
                                }
                            }
                            break;
                        case RelationEnum.StartToStart:
                            {
                                SecondK += mRowHeight / 2;
                                // SS turns at 10 before the predecessor's start and runs to 10
                                // past the successor's finish.
                                mXEnd = start - ArrowX;
                                if ((startD >= 0) && (SecondK <= clientHeight + mPoint.Y))
                                {
                                    g.DrawLine(new PseudoDrawing.Pen(mFC), start, SecondK, mXEnd, SecondK);
                                    g.DrawLine(new PseudoDrawing.Pen(mFC), mXEnd, SecondK, mXEnd, startD < endD ? SecondK + mRowHeight / 2 : SecondK - mRowHeight / 2);
                                    g.DrawLine(new PseudoDrawing.Pen(mFC), mXEnd, startD < endD ? SecondK + mRowHeight / 2 : SecondK - mRowHeight / 2, FinishK + ArrowX, startD < endD ? SecondK + mRowHeight / 2 : SecondK - mRowHeight / 2);
                                }
                                SecondK = startD < endD ? SecondK + mRowHeight / 2 : SecondK - mRowHeight / 2;
                                mXEnd = FinishK + ArrowX;
                                mYStart = endy + mRowHeight / 2;
                                g.DrawLine(new PseudoDrawing.Pen(mFC), mXEnd, SecondK, mXEnd, mYStart);
                                if ((endD >= 0) && (endy <= clientHeight + mPoint.Y))
                                {
                                    g.DrawLine(new PseudoDrawing.Pen(mFC), mXEnd, mYStart, mXEnd - ArrowX, mYStart);
                                    triangle[0].X = mXEnd - ArrowX + ArrowY;
                                    triangle[0].Y = mYStart - mArrowX / 2;
                                    triangle[1].X = mXEnd - ArrowX + ArrowY;
                                    triangle[1].Y = mYStart + mArrowX / 2;
                                    triangle[2].X = mXEnd - ArrowX;
                                    triangle[2].Y = mYStart;
                                    g.FillPolygon(new PseudoDrawing.SolidBrush(mFC), triangle);
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Paints the view's free drawings whose ZOrder equals inFront; Draw and the first Print
        /// call it with 0 before the bars and 1 after. Timescale-attached drawings sit at a date
        /// and a vertical offset from the chart top; task-attached ones sit at the bar's drawn
        /// start or finish and are drawn only when the task has non-zero drawn geometry.
        /// </summary>
        private void DrawDrawings(PseudoDrawing.Graphics g, PseudoDrawing.PointF startPoint, PseudoDrawing.SizeF size,
            PseudoDrawing.Point Zoom, DateTime start, int startTask, int inFront)
        {
            if (mView.Drawings == null)
            {
                return;
            }

            float mUnitSize = GanttUnit.GetStep(mTimescale, mFile.DatePattern, mTimescale.BottomTier.Units,
                mTimescale.Size, mTimescale.BottomTier.Count,
                mTimescale.BottomTier.Units == mTimescale.MiddleTier.Units &&
                mTimescale.BottomTier.Count == mTimescale.MiddleTier.Count, Zoom.X);

            foreach (Drawing mDrawing in mView.Drawings)
            {
                // Each call handles one z layer; drawings of the other layer wait for the other
                // call.
                if (inFront == mDrawing.ZOrder)
                {
                    if (mDrawing.AttachedToTimescale)
                    {
                        PseudoDrawing.PointF pnt = new PseudoDrawing.PointF(0, 0);
                        
                            // x is days from start times the step, truncated: 2.5 days at 20
                            // pixels gives 50.
                            pnt.X = startPoint.X + (int)(((mDrawing.Pos_Date_Tml.Ticks - start.Ticks) /
                                8.64e11f - 0) * mUnitSize);
                        // current sums the scaled heights of shown rows whose real index is below
                        // startTask, so the drawing scrolls with the rows: three 20-pixel rows at
                        // 100 percent give 60, and a Pos_V_Tml of 100 lands 40 below the top.
                        int current = 0;
                        int i = -1;
                        foreach (Task t in AllTasks)
                        {
                            i++;
                            if (i == startTask)
                            {
                                break;
                            }
                            if (mCollapsed[i].Level == 0)
                            {
                                int unscaledTaskHeight = Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight);
                                int r = 0;
                                int visibleRows1 = mView.BarRows;
                                for (int i1 = 0; i1 < mView.BarRows; i1++)
                                {
                                    visibleRows1 += mView.TextTop[i1] + mView.TextBottom[i1];
                                }
                                if (t.Styles.Contains(mView.Name))
                                {
                                    r = ((Format)t.Styles[mView.Name]).Rows;
                                }
                                int rows = r == 0 ? Math.Max(visibleRows1, mView.Table.RowHeight) : Math.Max(visibleRows1, r);
                                int HeightPerLine = unscaledTaskHeight * rows;
                                current += HeightPerLine * Zoom.Y / 100;
                            }
                        }
                        pnt.Y = startPoint.Y + mDrawing.Pos_V_Tml - current;

                        Common.DrawDrawing.Draw(mDrawing, g, pnt, Zoom);

                    }
                    else
                    {
                        // The attached task is looked up by ID in the file; a missing task skips
                        // the drawing.
                        Task t = (Task)mFile.TasksIDs[mDrawing.Pos_ID_Task];
                        if (t != null)
                        {
                            PseudoDrawing.PointF pnt = new PseudoDrawing.PointF(0, 0);

                            int unscaledTaskHeight = Math.Max(mView.MinRowHeight, mView.GLayout.BarHeight);

                            pnt.X = t.DrawOffset.X;
                            pnt.Y = t.DrawOffset.Y;
                            // AttachmentPoint 1 anchors at the bar's drawn start, any other value
                            // at its drawn finish.
                            if (mDrawing.AttachmentPoint == 1)
                            {
                                pnt.X += t.DrawStart;
                            }
                            else
                            {
                                pnt.X += t.DrawFinish;
                            }
                            pnt.X += mDrawing.Pos_H_Task + startPoint.X;
                            pnt.Y += mDrawing.Pos_V_Task + startPoint.Y;
                            // All four geometry values zero means the task was not laid out in the
                            // latest DrawTasks pass, so the drawing is skipped.
                            if (t.DrawFinish != 0
                                || t.DrawOffset.X != 0
                                || t.DrawOffset.Y != 0
                                || t.DrawStart != 0)
                            {
                                Common.DrawDrawing.Draw(mDrawing, g, pnt, Zoom);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the array position of the first visibility slot whose Index equals the given
        /// visible-row number, or -1. After Expand or Collapse, hidden rows share the number of the
        /// shown row before them, so the first match is that shown row.
        /// </summary>
        public int RealIndexForCollapsedWithIndexField(int index)
        {
            int it = -1;
            foreach (Collaps col in mCollapsed)
            {
                it++;
                if (col.Index == index)
                {
                    return it;
                }
            }
            return -1;
        }

        /// <summary>
        /// Stores a new slot count for one row in its per-view Format, creating the Format when
        /// absent; the next layout pass picks it up. Non-task lists are ignored, and a length
        /// mismatch or an out-of-range index throws with the values in the message.
        /// </summary>
        public void NumberOfRowsForRowChanged(int RowRealIndex, int NewNumberOfRows)
        {
            if (!taskItems)
            {
                return;
            }
            // The real index is used against both AllTasks and mCollapsed, so their lengths must
            // match.
            if (AllTasks.Count != mCollapsed.Length)
            {
                throw new Exception("Gantt.NumberOfRowsForRowChanged: AllTasks.Count - mCollapsed.Length = "
                    + (AllTasks.Count - mCollapsed.Length));
            }
            if (!(0 <= RowRealIndex && RowRealIndex < mCollapsed.Length))
            {
                throw new Exception("Gantt.NumberOfRowsForRowChanged: RowRealIndex=" + RowRealIndex
                    + "  mCollapsed.Length=" + mCollapsed.Length);
            }
            {
                int index = RowRealIndex;
                if (!(0 <= index && index < AllTasks.Count))
                {
                    throw new Exception("Gantt.NumberOfRowsForRowChanged: index=" + index + "  mCollapsed.Length="
                        + mCollapsed.Length);
                }
                Task T = (Task)AllTasks[index];
                if (T.Styles.Contains(ViewName))
                {
                    ((Format)T.Styles[mView.Name]).Rows = NewNumberOfRows;
                }
                else
                {
                    // A task without a Format for this view gets a new one holding only the row
                    // count.
                    Format f = new Format();
                    {
                        f.Rows = NewNumberOfRows;
                    }
                    T.Styles[ViewName] = f;
                }
            }
        }

        /// <summary>
        /// Lowers the level of the count rows after position index plus mDStart, then renumbers
        /// every slot from mDStart: each shown row takes the next visible number and each hidden
        /// row repeats the last one. Levels [0,1,1,0] renumber to Index [0,0,0,1] and mVisibleCount
        /// 2.
        /// </summary>
        public void Expand(int index, int count)
        {
            try
            {
                // With mDStart 1, index 2 and count 3, positions 4, 5 and 6 change. A range past
                // the end throws inside the try: levels changed before it stay, renumbering is
                // skipped, and the exception is dropped.
                for (int i = 1; i <= count; i++)
                {
                    mCollapsed[index + mDStart + i].Level--;
                }
                int visibleIndex = -1;
                // Starting at mDStart leaves a hidden project summary at Index -1 and Level -1.
                for (int i = mDStart; i < mCollapsed.Length; i++)
                {
                    if (mCollapsed[i].Level == 0)
                    {
                        visibleIndex += 1;
                    }
                    mCollapsed[i].Index = visibleIndex;
                }
                mVisibleCount = visibleIndex + 1;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Mirror of Expand: raises the level of the count rows after position index plus mDStart
        /// and renumbers the same way, so visible numbers close up over the newly hidden rows.
        /// </summary>
        public void Collapse(int index, int count)
        {
            try
            {
                for (int i = 1; i <= count; i++)
                {
                    mCollapsed[index + mDStart + i].Level++;
                }
                int visibleIndex = -1;
                for (int i = mDStart; i < mCollapsed.Length; i++)
                {
                    if (mCollapsed[i].Level == 0)
                    {
                        visibleIndex += 1;
                    }
                    mCollapsed[i].Index = visibleIndex;
                }
                mVisibleCount = visibleIndex + 1;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the visibility array is released; any later layout call that indexes it throws,
        /// which Draw's catch swallows.
        /// </summary>
        public void Dispose()
        {
            mCollapsed = null;
        }
    }
}

/*
 * Draws the grid on screen, prints it page by page, and lets the user resize columns, resize row
 * heights, and move columns and rows. Draw keeps column 0 fixed and starts the other columns after
 * the horizontal scroll value. It starts rows at the vertical scroll value and falls back to empty
 * filler rows. The page events keep one PrintData object across pages, which tracks the next page
 * column and row band. The resize and move handlers share the fields pos, column, row, start and
 * end: a Start call records the target and sets pos to -1, each drag call redraws an inverted
 * marker line at pos, and the End call erases it and applies the change.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support.Collections;

using AlveTra.Common.DrawShape;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using AlveTra.Screens;

namespace AlveTra.GridControl
{
    #region delegate
        public partial class GridControl
        {
            /// <summary>
            /// Signature of the NumberOfRowsForRowChanged event: the index of the row in TRows and
            /// the number of text lines it now spans.
            /// </summary>
            public delegate void DelegateNumberOfRowsForRowChanged(int RowIndex, int NewNumberOfRows);
        }
    #endregion delegate

    public partial class GridControl : UserControl
    {
        /// <summary>
        /// Paints only what falls inside Clip. Column 0 is always drawn at x = 0, and the other
        /// columns begin at index hScrollBar.Value + 1 right after it. Rows begin at
        /// vScrollBar_Value and are stacked under the header until the clip bottom is passed.
        /// Indexes past TRows are taken from TRowsEmpty, and then from the TRowEmpty template.
        /// </summary>
        private void Draw(Graphics g, Rectangle Clip)
        {
            g.Clear(Color.White);

            // Nothing can be laid out without columns, or when the template row has no cells to
            // measure.
            if (TColumns.Count < 1 || TRowEmpty.Cells.Count < 1) return;


            int h = 0;
            int w = 0;
            // ih is the running top of the next row and starts under the header. iw is the running
            // left edge and starts after the fixed column 0.
            int ih = TColumns.Height;
            int iw = TColumns[0].Width;
            int useNameId = 0;

            int i, j;
            // Only in the ResourceInOut screen hosted in "panelGrid": the draw geometry of every
            // unscheduled assignment of every resource is reset to zero before painting.
            if (mView != null && mView.ScreenType == ScreenTypes.ResourceInOut && Parent.Name == "panelGrid")
            {
                foreach (object o in mFile.AllResources)
                {
                    foreach (ResourceAssignment ra in ((Resource)o).ResourceAssignments)
                    {
                        if (ra.IsUnscheduled)
                        {
                            ra.DrawStart = 0;
                            ra.DrawFinish = 0;
                            ra.DrawOffset = new MPPPoint(0, 0);
                            ra.DrawHeight = 0;
                        }
                    }
                }
            }

            // In "panelGridUnassigned" no header is drawn, so rows start at the top (ih = 0).
            if (mView != null && mView.ScreenType == ScreenTypes.ResourceInOut && Parent.Name == "panelGridUnassigned")
            {
                ih = 0;
            }
            else
            {
                // w is still 0 here, so this only checks whether column 0 reaches the clip's left
                // edge.
                if (iw + w >= Clip.X) TColumns[0].Draw(g, 0);

                // First pass over all columns. It hides right buttons on columns at index up to
                // hScrollBar.Value, which are scrolled out of view, and on columns whose running
                // width total passes the clip's right edge.
                for (i = 0; i < TColumns.Count; i++)
                {
                    w = TColumns[i].Width;
                    if (i < hScrollBar.Value + 1 && TColumns[i].RightButton != null && TColumns[i].RightButton.ButtonVisible)
                        TColumns[i].RightButton.ButtonVisible = false;
                    iw += w;
                    if (iw > Clip.X + Clip.Width && TColumns[i].RightButton != null && TColumns[i].RightButton.ButtonVisible)
                        TColumns[i].RightButton.ButtonVisible = false;
                }
                // Resets the running width so the real layout restarts right after column 0.
                w = 0;
                iw = TColumns[0].Width;
                // With hScrollBar.Value = 2, columns 3, 4, … are drawn from x = TColumns[0].Width.
                // Drawing stops at the first column whose right edge passes the clip.
                for (i = hScrollBar.Value + 1; i < TColumns.Count; i++)
                {
                    w = TColumns[i].Width;
                    if (iw + w >= Clip.X) TColumns[i].Draw(g, iw);
                    iw += w;
                    if (iw > Clip.X + Clip.Width) break;
                }
            }

            // A negative scroll value is clamped so indexing starts at row 0.
            i = vScrollBar_Value;
            if (i < 0) i = 0;
            TRow row;
            // Row lookup order: TRows, then TRowsEmpty, then the TRowEmpty template. With 10 rows
            // and 5 empty rows, index 12 gives TRowsEmpty[2] and index 15 gives TRowEmpty.
            row = i < TRows.Count ? TRows[i] : TRowEmpty;
            if (row == TRowEmpty && i < TRows.Count + TRowsEmpty.Count)
                row = TRowsEmpty[i - TRows.Count];

            h = row.Height;
            // Hidden rows take no vertical space, because ih grows only for visible rows, while i
            // advances on every pass.
            while (ih < Clip.Y + Clip.Height)
            {
                row = i < TRows.Count ? TRows[i] : TRowEmpty;
                if (row == TRowEmpty && i < TRows.Count + TRowsEmpty.Count)
                    row = TRowsEmpty[i - TRows.Count];

                if (row.Visible)
                {
                    h = row.Height;
                    // Rows above the clip are not painted but still push ih down.
                    if (ih + h > Clip.Y)
                    {
                        w = 0;
                        iw = TColumns[0].Width;

                        // The fixed first cell is painted in every screen type except
                        // ResourceInOut.
                        if (mView == null || mView.ScreenType != ScreenTypes.ResourceInOut)
                        {
                            if (iw + w >= Clip.X) ((TCell)row.Cells[0]).Draw(g, 0, ih);
                        }

                        for (j = hScrollBar.Value + 1; j < TColumns.Count; j++)
                        {
                            w = TColumns[j].Width;
                            // Light gray gridlines are the default; the Gantt screen replaces them
                            // with its configured pens.
                            Pen hPen = new Pen(Color.LightGray);
                            Pen vPen = new Pen(Color.LightGray);
                            Pen pbPen = null;
                            Pen titleHPen = null;
                            Pen titleVPen = null;

                            // When SInterval is nonzero, every SInterval-th row uses the S color
                            // and type. Rows are counted from 1: with an interval of 5, rows i =
                            // 4, 9, … qualify. An interval of 0 gives all rows the normal pen.
                            if (mView != null && mView.ScreenType == ScreenTypes.Gantt)
                            {
                                if (mView.GGridlines.SheetRows.SInterval != 0)
                                {
                                    if (((i + 1) % mView.GGridlines.SheetRows.SInterval) == 0)
                                        hPen = ScreenGantt.GetPen(mView.GGridlines.SheetRows.SColor, mView.GGridlines.SheetRows.SType, mView.GGridlines.ColorRGB);
                                    else
                                        hPen = ScreenGantt.GetPen(mView.GGridlines.SheetRows.Color, mView.GGridlines.SheetRows.Type, mView.GGridlines.ColorRGB);
                                }
                                else
                                    hPen = ScreenGantt.GetPen(mView.GGridlines.SheetRows.Color, mView.GGridlines.SheetRows.Type, mView.GGridlines.ColorRGB);

                                // A page-break pen is passed only for rows bound to a Task that
                                // has HasPageBreak set.
                                if ((row.Tag != null) && (row.Tag is Task) && ((Task)row.Tag).HasPageBreak)
                                    pbPen = ScreenGantt.GetPen(mView.GGridlines.PageBreaks.Color, mView.GGridlines.PageBreaks.Type, mView.GGridlines.ColorRGB);

                                titleHPen = ScreenGantt.GetPen(mView.GGridlines.TitleHorizontal.Color, mView.GGridlines.TitleHorizontal.Type, mView.GGridlines.ColorRGB);
                                titleVPen = ScreenGantt.GetPen(mView.GGridlines.TitleVertical.Color, mView.GGridlines.TitleVertical.Type, mView.GGridlines.ColorRGB);

                                // Columns are counted by raw index j, which includes column 0.
                                // With an interval of 3, columns 3, 6, … get the S pen.
                                if (mView.GGridlines.SheetColumns.SInterval != 0)
                                {
                                    if ((j % mView.GGridlines.SheetColumns.SInterval) == 0)
                                        vPen = ScreenGantt.GetPen(mView.GGridlines.SheetColumns.SColor, mView.GGridlines.SheetColumns.SType, mView.GGridlines.ColorRGB);
                                    else
                                        vPen = ScreenGantt.GetPen(mView.GGridlines.SheetColumns.Color, mView.GGridlines.SheetColumns.Type, mView.GGridlines.ColorRGB);
                                }
                                else
                                    vPen = ScreenGantt.GetPen(mView.GGridlines.SheetColumns.Color, mView.GGridlines.SheetColumns.Type, mView.GGridlines.ColorRGB);
                            }

                            // useNameId is set once per Draw call. So in this panel only column 2
                            // of the first row that reaches this point is painted.
                            if (mView != null && mView.ScreenType == ScreenTypes.ResourceInOut && Parent.Name == "panelGridUnassigned")
                            {
                                if (iw + w >= Clip.X &&
                                    j == 2 &&
                                    useNameId == 0)
                                {
                                    ((TCell)row.Cells[j]).Draw(g, iw, ih, vPen, hPen, useIdentation, usePlusMinus, null, null, null);
                                    useNameId++;
                                }
                            }
                            else
                            {
                                if (iw + w >= Clip.X)
                                    ((TCell)row.Cells[j]).Draw(g, iw, ih, vPen, hPen, useIdentation, usePlusMinus, titleHPen, titleVPen, pbPen);
                            }
                            // The next column starts at this column's right edge, and cells right
                            // of the clip are skipped.
                            iw += w;
                            if (iw > Clip.X + Clip.Width) break;
                        }
                    }
                    // The row's height is added only for visible rows, so hidden rows leave no
                    // gap.
                    ih += h;
                }
                i++;
            }
        }

        /// <param name="Zoom"> Zoom in %</param>
        public SizeF Print(Graphics g, PointF offset, Point Zoom, ArrayList RowIndexes, ArrayList ColumnIndexes)
        {
            // Zoom is in percent: a 20-pixel header at Zoom.Y = 150 takes 30 units. Cell rows
            // begin under it.
            float ih = (TColumns.Height * Zoom.Y) / 100f;

            float y = offset.Y + ih;
            float maxw = 0;


            //only draw at its real size if it's zoomed less than 100% larger
            //for screen, we need them at least 1 pixel
            float realsizeC = Zoom.Y / 100f < 1 ? Zoom.Y / 100f : 1;
            // RowIndexes index TRows directly, in the given order, with no visibility check. The
            // return value is the width from offset to the farthest right edge and the height
            // including the header.
            foreach (int rowIndex in RowIndexes)
            {

                TRow mrow = TRows[rowIndex];

                float x = offset.X;
                foreach (int colindex in ColumnIndexes)
                {
                    TCell cell = (TCell)mrow.Cells[colindex];

                    // realsizeC caps pen width at 1: at 50% zoom lines are 0.5 wide, and at 200%
                    // zoom they stay 1 wide.
                    Pen hPen = new Pen(Color.LightGray, realsizeC);
                    Pen vPen = new Pen(Color.LightGray, realsizeC);
                    Pen titleHorPen = new Pen(Color.LightGray, realsizeC);
                    Pen titleVerPen = new Pen(Color.LightGray, realsizeC);


                    if (mView != null && mView.ScreenType == ScreenTypes.Gantt)
                    {
                        if (mView.GGridlines.SheetRows.SInterval != 0)
                        {
                            // Same interval rule as on screen: the rowIndex + 1 multiple of
                            // SInterval uses the S pen.
                            if (((rowIndex + 1) % mView.GGridlines.SheetRows.SInterval) == 0)
                                hPen = ScreenGantt.GetPen(mView.GGridlines.SheetRows.SColor, mView.GGridlines.SheetRows.SType, mView.GGridlines.ColorRGB);
                            else
                                hPen = ScreenGantt.GetPen(mView.GGridlines.SheetRows.Color, mView.GGridlines.SheetRows.Type, mView.GGridlines.ColorRGB);
                        }
                        else
                            hPen = ScreenGantt.GetPen(mView.GGridlines.SheetRows.Color, mView.GGridlines.SheetRows.Type, mView.GGridlines.ColorRGB);

                        if (mView.GGridlines.SheetColumns.SInterval != 0)
                        {
                            if ((colindex % mView.GGridlines.SheetColumns.SInterval) == 0)
                                vPen = ScreenGantt.GetPen(mView.GGridlines.SheetColumns.SColor, mView.GGridlines.SheetColumns.SType, mView.GGridlines.ColorRGB);
                            else
                                vPen = ScreenGantt.GetPen(mView.GGridlines.SheetColumns.Color, mView.GGridlines.SheetColumns.Type, mView.GGridlines.ColorRGB);
                        }
                        else
                            vPen = ScreenGantt.GetPen(mView.GGridlines.SheetColumns.Color, mView.GGridlines.SheetColumns.Type, mView.GGridlines.ColorRGB);
                    }


                    // Title pens come from the view's settings whenever a view exists, not only in
                    // the Gantt screen.
                    if (mView != null)
                    {
                        titleHorPen = ScreenGantt.GetPen(mView.GGridlines.TitleHorizontal.Color, mView.GGridlines.TitleHorizontal.Type, mView.GGridlines.ColorRGB);
                        titleVerPen = ScreenGantt.GetPen(mView.GGridlines.TitleVertical.Color, mView.GGridlines.TitleVertical.Type, mView.GGridlines.ColorRGB);
                    }

                    // The column header is drawn above a cell only while y still equals the first
                    // row's top, that is, for the first printed row.
                    cell.Draw(g, x, y, true, Zoom.X, Zoom.Y, vPen, hPen, true, true, titleHorPen, titleVerPen, null);
                    //paint header of this cell
                    if (y == offset.Y + ih) cell.PColumn.Draw(g, x, y - ih, true, Zoom.X, Zoom.Y, titleHorPen, titleVerPen);

                    // x advances by the scaled column width; maxw keeps the rightmost edge
                    // reached.
                    x += (cell.PColumn.Width * Zoom.X) / 100f;
                    if (maxw < x) maxw = x;
                }
                // y advances by the scaled row height before the next row.
                y += (float)((mrow.Height * Zoom.Y) / 100f);
            }

            return new SizeF(maxw - offset.X, y - offset.Y);
        }

        #region Print Events

        public virtual void PrintStart(object sender, PrintEventArgs e, ScreenControl gridview)
        {
            // A fresh PrintData is made for every job, and again for each extra copy when Print
            // calls back into this method.
            PrintData = new ScreenControl.AditionalPrintData(gridview);
            if (TColumns.Count == 0 || TRows.Count == 0)
            {
                // An empty grid cancels the print job before any page is produced.
                e.Cancel = true;
                return;
            }

            // 30 units are reserved for the footer; the Fit scaling subtracts this from the
            // printable height.
            PrintData.FooterHeight = 30;

            // Rows are printed from the first of TRows, which holds no hidden project summary row.
            PrintData.InformationRowStart = 0;
            // -1 for both finish markers means nothing is printed yet. Print reads the -1 column
            // marker as the start of a new row band.
            PrintData.InformationRowFinish = -1;
            PrintData.InformationColumnFinish = -1;
        }

        /// <summary>
        /// Print End event
        /// </summary>
        public virtual void PrintEnd(object sender, PrintEventArgs e)
        {
        }


        /// <summary>
        /// Print event
        /// </summary>
        public virtual void Print(object sender, PrintPageEventArgs e)
        {
            // Each pass lays out one page. Under SomePages the loop repeats while
            // PrintData.TotalPages is below FromPage, and the next pass's Clear wipes the unwanted
            // page.
            do
            {
                e.Graphics.Clear(Color.White);
                PrintData.PrintDirection = PrintUtility.PrintDirection.Horizontal;
                // A -1 column marker means the previous band is finished, so the page moves down
                // (Vertical). Otherwise it continues across the same rows (Horizontal).
                if (PrintData.InformationColumnFinish == -1)
                {
                    PrintData.PrintDirection = PrintUtility.PrintDirection.Vertical;
                    PrintData.InformationColumnFinish = 0;
                }
                RectangleF Bounds;
                PrintData.StartNewPage(e, out Bounds);

                // Drawing is clipped to the page bounds, and the old clip is restored after the
                // page.
                Rectangle OldClip = e.Graphics.Clip;
                e.Graphics.SetClip(Bounds);
                e.HasMorePages = false;
                try
                {
                    float w = Bounds.Width;
    
                    TColumnsCollection Cols = TColumns;
    
                    // zooming
                    if (PrintData.TotalPages == 1)
                    {
                        switch (PrintData.View.PageSettings.Scaling)
                        {
                            case ScreenControl.ScalingType.Default: ZoomX = 100; ZoomY = 100; break;
                            case ScreenControl.ScalingType.Adjust: ZoomX = PrintData.View.PageSettings.AdjustTo; ZoomY = PrintData.View.PageSettings.AdjustTo; break;
                            case ScreenControl.ScalingType.Fit:
                                {
                                    // Fit measures against the margin area minus the legend,
                                    // header and footer heights.
                                    RectangleF b = new RectangleF(e.MarginBounds.Left, e.MarginBounds.Top, e.MarginBounds.Width, e.MarginBounds.Height - PrintData.LegendHeight - PrintData.HeaderHeight - PrintData.FooterHeight);
                                    ZoomX = 100;
                                    ZoomY = 100;
                                    // Steps of 2 from 100 stop once the page count fits or ZoomX
                                    // drops to 25 or below. The smallest value reached is 24.
                                    // ZoomY is then searched with the final ZoomX.
                                    while (ZoomX > 25 && PrintPagesOccupiedAtZoom(b.Size, ZoomX, ZoomY).X > PrintData.View.PageSettings.FitTo.Width)
                                        ZoomX -= 2;
    
                                    ZoomY = 100;
                                    while (ZoomY > 25 && PrintPagesOccupiedAtZoom(b.Size, ZoomX, ZoomY).Y > PrintData.View.PageSettings.FitTo.Height)
                                        ZoomY -= 2;
    
                                    // The smaller of the two zooms is written back into AdjustTo.
                                    PrintData.View.PageSettings.AdjustTo = Math.Min(ZoomX, ZoomY);
                                }
                                break;
                        }
                    }
    
                    // pw is the width used on the current page column and px is its number from 1.
                    // The column that overflows a page is not counted in that page's width. It
                    // opens the next page, and the px == PageColumn test below then places it.
                    // Example with a width of 500, four columns of 200 and PageColumn 2: columns 1
                    // and 2 fill page 1, column 3 starts page 2, and columns 3 and 4 are
                    // collected.
                    int pw = 0;
                    int px = 1;
    
                    ArrayList cols = new ArrayList();
    
                    bool Stop = false;
                    foreach (TColumn col in Cols)
                    {
                        int colw = (col.Width * ZoomX) / 100;
    
                        if (px < PrintData.PageColumn)
                        {
                            if (pw + colw <= w) pw += colw;
                            else
                            {
                                px++;
                                pw = 0;
                            }
                        }
    
                        if (px == PrintData.PageColumn)
                        {
                            if (pw + colw <= w)
                            {
                                pw += colw;
                                cols.Add(col);
                            }
                            else
                            {
                                // Stop records that columns remain to the right for another page
                                // in this same row band.
                                Stop = true;
                                break;
                            }
                        }
                    }
    
                    pw = 0;
                    // Every column walks the same rows from InformationRowStart, so all columns on
                    // the page end on the same LastRow. ph restarts at the top for each column.
                    foreach (TColumn col in cols)
                    {
                        int ph = 0;
                        col.Draw(e.Graphics, Bounds.Left + pw, Bounds.Top + ph, true, ZoomX, ZoomY, null, null);
                        ph += (col.Height * ZoomY) / 100;
    
    
                        int
                            r,
                            FirstRow = PrintData.InformationRowStart,
                            LastRow = FirstRow;
                        int VisibleFirst = -1;
                        for (r = FirstRow; r >= 0 && r < TRows.Count && ph < Bounds.Height; r++)
                        {
                            // The cell is found by the column's index in TColumns, because cols
                            // holds only this page's columns.
                            TCell cell = (TCell)TRows[r].Cells[TColumns.IndexOf(col)];
                            if (!cell.PRow.Visible) continue;
                            // A row is printed only if it fits completely in the remaining height.
                            if (ph + (cell.PRow.Height * ZoomY) / 100 > Bounds.Height) break;
    
                            if (VisibleFirst == -1)
                            {
                                // Records the visible index of the first printed row for this
                                // page.
                                PrintData.InformationRowVisibleStart = GetRowVisibleIndex(r);
                                VisibleFirst = r;
                            }
                            cell.Draw(e.Graphics, Bounds.Left + pw, Bounds.Top + ph, true, ZoomX, ZoomY);
                            ph += (cell.PRow.Height * ZoomY) / 100;
    
                            LastRow = r;
                        }
    
                        // Rewritten for each column; the value from the last column is the one
                        // that stays.
                        PrintData.InformationRowFinish = LastRow;
                        PrintData.InformationRowVisibleFinish = GetRowVisibleIndex(LastRow);
    
                        pw += (col.Width * ZoomX) / 100;
                    }
                    // By default another page follows: the next page column of the same band.
                    e.HasMorePages = true;
                    if (!Stop)
                    {
                        // After the last page column, the next band starts right after LastRow.
                        // More pages follow only if a visible row remains.
                        PrintData.InformationColumnFinish = -1;
                        PrintData.InformationRowStart = PrintData.InformationRowFinish + 1;
                        e.HasMorePages = false;
                        for (int i = PrintData.InformationRowFinish + 1; i < TRows.Count; i++)
                        {
                            if (TRows[i].Visible)
                            {
                                e.HasMorePages = true;
                                break;
                            }
                        }
                    }
                }
                catch (Exception) {/*do nothing*/}

                // Under SomePages the job ends once the page count reaches ToPage.
                if (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages
                    && PrintData.TotalPages >= e.PageSettings.PrinterSettings.ToPage) e.HasMorePages = false;
                e.Graphics.SetClip(OldClip, CombineMode.Replace);

            } while (e.PageSettings.PrinterSettings.PrintRange == PrintRange.SomePages && PrintData.TotalPages < e.PageSettings.PrinterSettings.FromPage);


            if (!e.HasMorePages)
            {
                // Copies is static and shared. Each finished pass lowers it, and while copies
                // remain, PrintStart resets PrintData and printing starts over.
                if (--ScreenControl.AditionalPrintData.Copies > 0)
                {
                    e.HasMorePages = true;
                    PrintStart(sender, new PrintEventArgs(), PrintData.View);
                }
            }
        }
        #endregion Print Events

        #region Resize
        /// <summary>
        /// Sets up a column-width drag. If the column right of the border is under 2 pixels wide,
        /// that column becomes the one being resized. Its left edge and the control width bound the
        /// drag.
        /// </summary>
        public void CStartResize(int x)
        {
            pos = -1;
            Resizing = true;
            column = GetColumnAtForResize(x);
            if (column + 1 < TColumns.Count && TColumns[column + 1].Width < 2) column++;
            start = GetColumnStart(column);
            end = Width;
        }

        public void CResize(int x)
        {
            // x is clamped to the range set in CStartResize, so the resulting width is never
            // negative.
            if (x < start) x = start;
            if (x > end) x = end;

            if (pos != x)
            {
                // Drawing a reversible line twice restores the screen. The old marker is erased
                // this way before the new one is drawn, and pos = -1 means there is no old marker.
                // The points are converted to screen coordinates, which DrawReversibleLine
                // expects.
                if (pos != -1) ControlPaint.DrawReversibleLine(PointToScreen(new Point(pos, 0)), PointToScreen(new Point(pos, Height)), SystemColors.Window);
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(x, 0)), PointToScreen(new Point(x, Height)), SystemColors.Window);
                pos = x;
            }
        }

        public void CEndResize()
        {
            Resizing = false;
            if (pos != -1)
            {
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(pos, 0)), PointToScreen(new Point(pos, Height)), SystemColors.Window);
                // The new width is the distance from the column's left edge: start 120 and pos 200
                // give 80.
                TColumns[column].Width = (pos - start);
                // Resizing the Task Name column can change text wrapping, so row line counts are
                // recomputed.
                if (TColumns[column].ColumnType == ClassType.Task &&
                    TColumns[column].GetColumnBase().FieldType == (int)MppTask.FieldType.Name)
                {
                    ResetNumberOfRowsForWrappedRows();
                }
                if (IsEditable())
                {
                    // In editable grids the edit placeholder is rebuilt in this order after the
                    // width changes.
                    RemovePlaceHolder();
                    CreatePlaceHolder();
                    SetAndAddPlaceHolder();
                }

                ScreenControlParent.Invalidate(true);
            }

            // In a split window the other view is repainted, even when no drag took place.
            if (Global.app.IsWindowSplit)
            {
                if (ScreenControlParent.IsLower)
                    Global.app.upperView.Invalidate(true);
                else
                    Global.app.lowerView.Invalidate(true);
            }
        }

        /// <summary>
        /// Only rows already spanning more than one line are recalculated. Each one raises the
        /// row-count event with its index, which repaints the screen and moves the placeholder.
        /// </summary>
        internal void ResetNumberOfRowsForWrappedRows()
        {
            foreach (TRow tr in TRows)
            {
                if (tr.Rows > 1)
                {
                    tr.SetRows(true);
                    RaiseNumberOfRowsForRowChanged(tr.ParentGrid.TRows.IndexOf(tr), tr.Rows, true);
                }
            }
        }
        #endregion Resize

        #region number of rows for row
        public event DelegateNumberOfRowsForRowChanged NumberOfRowsForRowChanged;
        /// <summary>
        /// Subscribers are told first. Repainting is optional, but the placeholder location is
        /// refreshed on every call.
        /// </summary>
        public void RaiseNumberOfRowsForRowChanged(int RowRealIndex, int NewNumberOfRows, bool Invalidate)
        {
            if (NumberOfRowsForRowChanged != null)
                NumberOfRowsForRowChanged(RowRealIndex, NewNumberOfRows);

            if (Invalidate)
                ScreenControlParent.Invalidate(true);

            RefreshPlaceHolderLocation();
        }
        #endregion number of rows for row

        #region Resize Rows
        /// <summary>
        /// Starts a row-height drag on the row index under y, which the row field keeps for
        /// REndResize.
        /// </summary>
        private void RStartResize(int y)
        {
            pos = -1;
            ResizingRows = true;
            row = GetRowAtForResize(y);
        }

        private void RResize(int y)
        {
            if (pos != y)
            {
                // The marker is drawn only above the horizontal scrollbar, when that scrollbar is
                // visible.
                if (y < Height - (hScrollBar.Visible ? hScrollBar.Height : 0))
                {
                    if (pos != -1) ControlPaint.DrawReversibleLine(PointToScreen(new Point(0, pos)), PointToScreen(new Point(Width, pos)), SystemColors.Window);
                    ControlPaint.DrawReversibleLine(PointToScreen(new Point(0, y)), PointToScreen(new Point(Width, y)), SystemColors.Window);
                    pos = y;
                }
            }
        }

        private void REndResize()
        {
            ResizingRows = false;
            if (pos != -1)
            {
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(0, pos)), PointToScreen(new Point(Width, pos)), SystemColors.Window);
                TRow row = TRows[this.row];

                // n is the smallest line count allowed. For a task row it is BarRows plus the
                // TextTop and TextBottom lines of each bar row. If the task's Styles do not
                // contain the view name, the table's RowHeight is also a lower bound.
                int n = 1;
                int start = GetRowStart(this.row);

                if (row.Tag != null && row.Tag is Task)
                {
                    Task t = (Task)row.Tag;
                    n = mView.BarRows;
                    for (int i = 0; i < mView.BarRows; i++) n += mView.TextTop[i] + mView.TextBottom[i];
                    if (!t.Styles.Contains(mView.Name)) n = Math.Max(mView.Table.RowHeight, n);

                }

                // Drag height is rounded to whole lines and clamped between n and 20. With
                // RowHeight 20, a row start of 100 and pos 165: (65 + 10) / 20 = 3 lines.
                row.Rows = Math.Min(20, Math.Max(n, (pos - start + row.RowHeight / 2) / row.RowHeight));
                RaiseNumberOfRowsForRowChanged(this.row, row.Rows, true);
                ScreenControlParent.Invalidate(true);
            }
        }
        #endregion Resize Rows

        #region Move
        /// <summary>
        /// Records the source column under x; no marker is drawn yet.
        /// </summary>
        public void CStartMove(int x)
        {
            MovingColumn = true;
            column = GetColumnAt(x);
            pos = -1;
        }

        /// <summary>
        /// The marker sits at the right edge of the column under the cursor, which is where the
        /// moved column will land. CalledFirstTime limits auto-scroll to one step per mouse event,
        /// because the recursive call passes false.
        /// </summary>
        public void CMove(int x, bool CalledFirstTime)
        {
            int Column = GetColumnAt(x);
            if (Column < 0 || Column >= TColumns.Count) return;

            int newLeft = GetColumnStart(Column) + TColumns[Column].Width;

            /* auto scroll bar */
            if (newLeft > Width && hScrollBar.Value < hScrollBar.Maximum && CalledFirstTime)
            {
                hScrollBar.RaiseEvents = true;
                hScrollBar.Value = Math.Min(hScrollBar.Maximum, hScrollBar.Value + 1);
                CMove(x, false);
                return;
            }
            // The cursor is over the fixed column 0 while scrolled, so the grid scrolls one column
            // back.
            if (Column == 0 && hScrollBar.Value > hScrollBar.Minimum && CalledFirstTime)
            {
                pos = -1;
                hScrollBar.RaiseEvents = true;
                hScrollBar.Value = Math.Max(hScrollBar.Minimum, hScrollBar.Value - 1);
                CMove(x, false);
                return;
            }
            /* end */

            x = newLeft;
            if (pos != x)
            {
                /* draw move marker */
                if (pos != -1) ControlPaint.DrawReversibleLine(PointToScreen(new Point(pos, 0)), PointToScreen(new Point(pos, Height - hScrollBar.Height)), SystemColors.Window);
                // The marker line stops above the horizontal scrollbar.
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(x, 0)), PointToScreen(new Point(x, Height - hScrollBar.Height)), SystemColors.Window);
                pos = x;
            }
        }

        public void CEndMove()
        {
            MovingColumn = false;
            if (pos != -1)
            {
                ControlPaint.DrawReversibleLine(PointToScreen(new Point(pos, 0)), PointToScreen(new Point(pos, Height - hScrollBar.Height)), SystemColors.Window);

                /* get target Column */
                Point p = PointToClient(MousePosition);

                // The drop target is read from the current mouse position, not from the last
                // marker.
                int Column = GetColumnAt(p.X);

                // Dropping on the fixed column while scrolled targets column hScrollBar.Value, the
                // one just before the first scrolled-in column.
                if (Column == 0 && hScrollBar.Value > hScrollBar.Minimum)
                {
                    hScrollBar.RaiseEvents = true;
                    Column = hScrollBar.Value;
                }
                if (Column < 0 || Column >= TColumns.Count) return;
                // If the target is the source, or the column just left of it, the marker is on the
                // source's own left or right edge. Nothing moves, and this return skips the
                // refresh steps below.
                if (this.column == Column || this.column == Column + 1) return;
                /* end */

                mFile.undoManager.RegisterAction(Velvario.MPPPCL.Mpp.UndoRedo.ActionType.MoveColumn, null, ClassType.Unknown, 65535, null);

                /* move column */
                TColumn col = TColumns[this.column];
                TColumns.Remove(col);
                // Insert index is the target when moving right, and the target + 1 when moving
                // left. Moving 2 onto 5 puts it after the old column 5; moving 6 onto 2 puts it at
                // 3.
                TColumns.Insert(Column + (this.column < Column ? 0 : 1), col);

                /* move column in mTable */
                Column column = col.GetColumnBase();
                // The table's column list gets the same remove and insert, so it stays aligned
                // with TColumns by index.
                mTable.Columns.Remove(column);
                mTable.Columns.Insert(Column + (this.column < Column ? 0 : 1), column);
                /* end */

                foreach (TRow row in TRows)
                {
                    // Every row's cells are reordered the same way, so cell j still belongs to
                    // column j.
                    Object obj = row.Cells[this.column];
                    row.Cells.Remove(obj);
                    row.Cells.Insert(Column + (this.column < Column ? 0 : 1), obj);
                }

                {
                    // Filler rows are reordered as well, so empty rows line up with the moved
                    // headers.
                    foreach (TRow row in TRowsEmpty)
                    {
                        Object obj = row.Cells[this.column];
                        row.Cells.Remove(obj);
                        row.Cells.Insert(Column + (this.column < Column ? 0 : 1), obj);
                    }
                }
                /* end */
                Global.app.changesWereMade = true;
            }
            // These refreshes run after a completed move and also when no drag marker was ever
            // drawn.
            RefreshPlaceHolderLocation();

            if (this.Parent != null) this.Parent.Invalidate(true); // invalidate all controls in the same area of this.
            this.Invalidate(true);
            ScreenControlParent.RefreshTable();
        }

        /// <summary>
        /// Begins a row drag. The row under the given coordinate is found, and all of its
        /// descendants are selected along with it.
        /// </summary>
        private void RStartMove(int x)
        {
            MovingRow = true;
            row = GetRowAt(x);

            TRow parentR = TRows[row];

            TRow r;
            bool SelectedChanged = false;

            List<TRow> childR = new List<TRow>();

            for (int i = row + 1; i < TRows.Count; i++)
            {
                r = TRows[i];

                // Walks each later row's parent chain up to the dragged row. The walk ends on a
                // null parent or on a row that is its own parent.
                TRow p = r.Parent;
                while (p != null)
                {
                    if (p == parentR)
                    {
                        childR.Add(r);
                        break;
                    }
                    p = (p.Parent != p) ? p.Parent : null;
                }
            }

            Task parentT = parentR.Tag is Task ? parentR.Tag as Task : null;

            // For a summary task that is not null, visible rows bound to the null subtasks
            // returned by the view are added too.
            if (parentT != null && !parentT.IsNull && parentT.Summary.Bool)
            {
                List<Task> NL = mView.GetNullSubTasks(parentT);
                childR.AddRange(
                    TRows
                        .Where(a => a.Visible && NL.Contains<object>(a.Tag))
                        .ToList<TRow>()
                    );
            }

            // Each collected row is marked selected and added to SelectedRows. The grid repaints
            // once afterwards if anything was added.
            foreach (TRow tr in childR)
            {
                tr.Selected = true;
                SelectedRows.Add(tr);
                SelectedChanged = true;
            }

            if (SelectedChanged) Invalidate(true);

            pos = -1;
        }
        #endregion Move

    }
}

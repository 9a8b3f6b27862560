/*
 * Represents one header column of the grid. It wraps a project-file Column record, works out the
 * column's title, font and colour, paints the header cell, and keeps a button at the header's
 * right edge. The constructor reads the text style from the parent grid's view, and SetTitle then
 * builds the title and string format. Draw paints the background, border and either the title or
 * the indicator image, then calls RightButton_Activate to create, swap or dispose that button.
 * Pixel width comes from the record's width times the static WidthMultiplier, which every column
 * shares. Selection is mirrored into the parent grid's SelectedCells list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Velvario;
using Velvario.MPPPCL;
using Velvario.MPPPCL.Mpp;
using Velvario.MPPPCL.Support;
using Velvario.MPPPCL.Support.Collections;
using Velvario.MPPPCL.Drawing;


using AlveTra.PseudoDrawing;
using Font = AlveTra.PseudoDrawing.Font;
using System.Threading.Tasks;

namespace AlveTra.GridControl
{
    public class TColumn : IDisposable
    {
        /// <summary>
        /// The static constructor loads these titles only when both Global.app and Global.lang
        /// exist. Otherwise the field stays null, yet SetTitle's fallback branches index into it.
        /// </summary>
        public static Velvario.MPPPCL.Mpp.ColumnTitles mColumnTitles = null;
        public GridControl ParentGrid;
        public Velvario.MPPPCL.Support.Collections.ArrayList Cells = new Velvario.MPPPCL.Support.Collections.ArrayList();
        public TColumnButtonBase RightButton;

        private Velvario.MPPPCL.Mpp.Column mColumn;
        public Velvario.MPPPCL.Mpp.CustomField Custom;
        private AlveTra.PseudoDrawing.Font mFont;
        private AlveTra.PseudoDrawing.Color mColor;
        private AlveTra.PseudoDrawing.StringFormat mFormat;
        /// <summary>
        /// Shared by every column. The constructor and Refresh reset it to 6.16, plus the font
        /// size's excess over 9.16, whenever the font is 9 pt or larger. A 10 pt font gives about
        /// 6.16 + 0.84 = 7.0. Smaller fonts leave whatever value the last column set, which starts
        /// at 6.3.
        /// </summary>
        public static double WidthMultiplier = 6.3;
        public bool Fixed = false;
        public string Title = "";
        /// <summary>
        /// Holds no cached value. The TextWidth getter resets and recomputes it on every read.
        /// </summary>
        private int _TextWidth;
        public int Height;

        public ClassType ColumnType;

        /// <summary>
        /// Writing this field directly skips the cell and SelectedCells updates that the Selected
        /// setter makes.
        /// </summary>
        public bool _Selected = false;

        public int BestFit = 0;

        public AlveTra.PseudoDrawing.ImageList imageList;

        /// <summary>
        /// SetTitle sets this for the indicators field of the column's own class type. Draw then
        /// shows the first shared column image instead of the title text.
        /// </summary>
        private bool HasImage = false;
        public static AlveTra.PseudoDrawing.ImageList ColumnImages;

        /// <summary>
        /// Returns null when the constructor found no custom field, for example when the grid had
        /// no file.
        /// </summary>
        public Velvario.MPPPCL.Mpp.GraphicalIndicators Indicators
        {
            get
            {
                if (Custom is Velvario.MPPPCL.Mpp.CustomField)
                {
                    return Custom.Indicators;
                }
                return null;
            }
        }

        /// <summary>
        /// Gathers the Text of each cell, in Cells order.
        /// </summary>
        public Velvario.MPPPCL.Support.Collections.ArrayList GetList()
        {
            Velvario.MPPPCL.Support.Collections.ArrayList list = new Velvario.MPPPCL.Support.Collections.ArrayList();
            foreach (TCell cell in Cells)
            {
                list.Add(cell.Text);
            }
            return list;
        }
        
        public int AlignTitle
        {
            get { return mColumn.AlignTitle; }
            set { mColumn.AlignTitle = value; }
        }

        public int AlignData
        {
            get { return mColumn.AlignData; }
            set { mColumn.AlignData = value; }
        }

        public int FieldType
        {
            get { return mColumn.FieldType; }
            set { mColumn.FieldType = value; }
        }

        /// <summary>
        /// Converts between record units and pixels. With a multiplier of 7, a record width of 10
        /// reads as 70. Setting 75 stores (int)(75 / 7) = 10, so it reads back as 70 because the
        /// division truncates.
        /// </summary>
        public int Width
        {
            get { return (int)Math.Ceiling(mColumn.Width * WidthMultiplier); }
            set { mColumn.Width = (int)(value / WidthMultiplier); }
        }

        /// <summary>
        /// Fits the widest visible cell, but never less than the title width and never more than
        /// 128 record units. Leading cells whose row is not in ParentGrid.TRows are skipped. Once
        /// one cell's row is found, later cells are not checked against TRows, only against row
        /// visibility. With a multiplier of 6.3 the cap is (int)806.4 = 806.
        /// </summary>
        public int TextWidth
        {
            get
            {
                _TextWidth = 0;
                bool b = true;
                foreach (TCell cell in Cells)
                {
                    if (b && ParentGrid.TRows.IndexOf(cell.PRow) == -1)
                    {
                        continue;
                    }
                    b = false;
                    if (cell.PRow.Visible
                           && _TextWidth < cell.TextWidth)
                    {
                        _TextWidth = cell.TextWidth;
                    }
                }
                // Measures the title with the column font through the shared measurement graphics
                // and adds 5 pixels of padding.
                int t = (int)(TCell.GraphicsForMeasurement.MeasureString(Title, this.mFont)).Width + 5;
                if (_TextWidth < t)
                {
                    _TextWidth = t;
                }
                if (_TextWidth > 128 * WidthMultiplier)
                {
                    _TextWidth = (int)(128 * WidthMultiplier);
                }
                return _TextWidth;
            }
        }

        public bool TextWrapping
        {
            get { return mColumn.TextWrapping; }
        }

        /// <summary>
        /// Pushes the flag to every cell and keeps ParentGrid.SelectedCells in step. Adding checks
        /// Contains first, so a cell is never listed twice. The whole grid is invalidated at the
        /// end.
        /// </summary>
        public bool Selected
        {
            get { return _Selected; }
            set
            {
                this._Selected = value;

                if(ParentGrid == null)
                {
                    //This utilizes ParentGrid so should always set this when there is a TColumn
                    throw new Exception("ParentGrid must not be null");
                }

                foreach (TCell cell in Cells)
                {
                    cell.Selected = value;
                    if (ParentGrid != null)
                    {
                        if (value)
                        {
                            if (!ParentGrid.SelectedCells.Contains(cell))
                            {
                                ParentGrid.SelectedCells.Add(cell);
                            }
                        }
                        else
                        {
                            ParentGrid.SelectedCells.Remove(cell);
                        }
                    }
                }
                ParentGrid.Invalidate(true);
            }
        }

        /// <summary>
        /// Runs once, on first use of the type, so column titles loaded later are not picked up
        /// here.
        /// </summary>
        static TColumn()
        {
            if (Global.app != null && Global.lang != null)
            {
                mColumnTitles = Global.Column_Titles;
            }
        }

        /// <summary>
        /// Custom is looked up by field type in the resource or task custom-field table, chosen by
        /// the owning table's ResourceFlag, and stays null when the grid has no file. SetTitle runs
        /// last because it needs mColumn, ParentGrid and ColumnType. Height is still 0 at that
        /// point when the collection builds columns, since it assigns Height afterwards.
        /// </summary>
        public TColumn(GridControl grid, Velvario.MPPPCL.Mpp.Column _Column, bool _Fixed)
        {
            ParentGrid = grid;
            TextStyle ts = TextStyles.GetStyle(this, ParentGrid.mView);

            this.Fixed = _Fixed;

            // This decides whether every later lookup uses the task tables or the resource tables.
            ColumnType = _Column.Parent.ResourceFlag ? ClassType.Resource : ClassType.Task;
            mColumn = _Column;
            if (grid.mFile != null)
            {
                Custom = (Velvario.MPPPCL.Mpp.CustomField)(mColumn.Parent.ResourceFlag ? grid.mFile.Resource_Custom_Fields[mColumn.FieldType] : grid.mFile.Task_Custom_Fields[mColumn.FieldType]);
            }
            if (mColumn == null)
            {
                throw new Exception("mColumn can't be null");
            }
            if (ParentGrid == null)
            {
                throw new Exception("ParentGrid can't be null");
            }

            mFont = AlveTra.Common.ConvertMPP.Font(ts.CellFont);
            mColor = AlveTra.Common.ConvertMPP.Color(ts.CellColor);
            if (mFont.Size >= 9)
            {
                WidthMultiplier = 6.16;
                WidthMultiplier += mFont.Size > 9.16 ? mFont.Size - 9.16 : 0;
            }

            SetTitle();
        }

        /// <summary>
        /// Reloads font and colour from the current style and updates WidthMultiplier. It does not
        /// call SetTitle, so the title and string format stay as they were.
        /// </summary>
        public void Refresh()
        {
            TextStyle ts = TextStyles.GetStyle(this, ParentGrid.mView);
            mFont = AlveTra.Common.ConvertMPP.Font(ts.CellFont);
            mColor = AlveTra.Common.ConvertMPP.Color(ts.CellColor);
            if (mFont.Size >= 9)
            {
                WidthMultiplier = 6.16;
                WidthMultiplier += mFont.Size > 9.16 ? mFont.Size - 9.16 : 0;
            }
        }

        /// <summary>
        /// Field type 65535 gives an empty title and a zero width, and Draw skips zero-width
        /// columns. Otherwise an explicit column title wins. Next comes the file's title map, which
        /// uses the custom name when set, then enterprise extra fields when IsExtra, then the
        /// static title tables. Indicator and ID columns without an explicit title keep their
        /// current Title.
        /// </summary>
        public void SetTitle()
        {
          if (FieldType != 65535)
          {
            HasImage = (FieldType == (int)MppTask.FieldType.Indicators && (ColumnType == ClassType.Task)) || (FieldType == (int)MppResource.FieldType.Indicators && (ColumnType == ClassType.Resource));
            bool IsInt = (FieldType == (int)MppTask.FieldType.ID && (ColumnType == ClassType.Task)) || (FieldType == (int)MppResource.FieldType.ID && (ColumnType == ClassType.Resource));
              if (mColumn.Title != null && mColumn.Title != String.Empty)
              {
                  Title = mColumn.Title;
              }
              else if (!HasImage && !IsInt)
              {
                  if (ParentGrid.mFile != null)
                  {
                      if (ColumnType == ClassType.Task ? ParentGrid.mFile.ColumnsTask.ContainsKey(mColumn.FieldType) : ParentGrid.mFile.ColumnsResource.ContainsKey(mColumn.FieldType))
                      {
                          Velvario.MPPPCL.Mpp.ColumnTitle t = ColumnType == ClassType.Task ? ParentGrid.mFile.ColumnsTask[mColumn.FieldType] : ParentGrid.mFile.ColumnsResource[mColumn.FieldType];
                          Title = t.HasCustom ? t.CustomName : t.Name;
                      }
                      else if (mColumn.IsExtra)
                      {
                          Title = (string)(ColumnType == ClassType.Task ? ParentGrid.mFile.Task_Enterprise_Extra_Fields[mColumn.FieldType] : ParentGrid.mFile.Resource_Enterprise_Extra_Fields[mColumn.FieldType]);
                      }
                      else
                      {
                          Title = ColumnType == ClassType.Task ? mColumnTitles.TASK_COLUMNS[mColumn.FieldType] : mColumnTitles.RESOURCE_COLUMNS[mColumn.FieldType];
                      }
                  }
                  else
                  {
                      Title = ColumnType == ClassType.Task ? mColumnTitles.TASK_COLUMNS[mColumn.FieldType] : mColumnTitles.RESOURCE_COLUMNS[mColumn.FieldType];
                  }
                  
              }
          }
          else
          {
              Title = "";
              // This goes through the Width setter, so the record's width becomes 0.
              Width = 0;
          }
          mFormat = new AlveTra.PseudoDrawing.StringFormat();
          // AlignTitle 1 maps to enum value 0, 2 to 1, and so on.
          mFormat.Alignment = (AlveTra.PseudoDrawing.StringAlignment)(AlignTitle - 1);
          // LineLimit is set only when the header is taller than 18 pixels at the time SetTitle
          // runs.
          if (Height > 18)
          {
              mFormat.FormatFlags = StringFormatFlags.LineLimit;
          }
          if (TextWrapping)
          {
              mFormat.Trimming = AlveTra.PseudoDrawing.StringTrimming.Word;
          }
      }

        public Velvario.MPPPCL.Mpp.Column GetColumnBase()
        {
            return mColumn;
        }

        /// <summary>
        /// Points imageList at the shared static ColumnImages and sets that shared list's
        /// transparent colour on each call.
        /// </summary>
        private void InitializeComponent()
        {
            imageList = AlveTra.GridControl.TColumn.ColumnImages;
            imageList.TransparentColor = AlveTra.PseudoDrawing.Color.Transparent;

        }

        /// <summary>
        /// Screen drawing at y = 0 and 100% zoom, with no custom pens.
        /// </summary>
        public void Draw(AlveTra.PseudoDrawing.Graphics g, float x)
        {
            Draw(g, x, 0, false, 100, 100);
        }

        /// <summary>
        /// Zoom percentages scale the rectangle, font and border. The border width is the smaller
        /// zoom divided by 100, capped at 1: zooms 75 and 50 give 0.5, while 150 and 120 give 1.
        /// The column font is swapped for a zoom-scaled copy while drawing and restored at the end.
        /// Afterwards the right button is placed or removed.
        /// </summary>
        public void Draw(AlveTra.PseudoDrawing.Graphics g, float x, float y, bool print, int xZoom, int yZoom, AlveTra.PseudoDrawing.Pen hPen = null, AlveTra.PseudoDrawing.Pen vPen = null)
        {

            SolidBrush mBrush;
            int zoomBorderWidth = Math.Min(xZoom, yZoom);
            float matchBorderWidth = (zoomBorderWidth / 100.0f) < 1.0f ? (zoomBorderWidth / 100.0f) : 1;
            if (Width > 0)
            {
                if (mFont == null)
                {
                    mFont = new Font("Arial", 7.9f);
                }
                if (mFormat == null)
                {
                    mFormat = new StringFormat();
                }
                Font f = mFont;
                // f keeps the unscaled font so it can be restored after drawing. An 8 pt font at
                // yZoom 150 draws at 12 pt.
                mFont = new Font(f.Name, f.Size * yZoom / 100.0f, f.Style);
                mBrush = new SolidBrush(print ? Color.White : Selected ? Color.FromArgb(231, 227, 231) : Color.White);
                RectangleF r = new RectangleF(x, y, this.Width * xZoom / 100.0f, this.Height * yZoom / 100.0f);

                g.FillRectangle(mBrush, r);
                // For printing, both pens together draw only the bottom and right edges, inset by
                // the border width. Otherwise a light-gray border is drawn, shifted left by one
                // border width. Screen drawing uses a raised 3D border instead.
                if (print)
                {
                    if (hPen == null || vPen == null)
                    {
                        AlveTra.PseudoDrawing.ControlPaint.DrawBorder(new Pen(Color.LightGray, matchBorderWidth), g, new Rectangle(r.Left - matchBorderWidth, r.Top, r.Width + matchBorderWidth, r.Height), Color.LightGray,
                          ButtonBorderStyle.Solid);
                    }
                    else
                    {
                        hPen.Width = matchBorderWidth;
                        vPen.Width = matchBorderWidth;
                        g.DrawLine(hPen, r.Left, r.Top + r.Height - matchBorderWidth, r.Left + r.Width, r.Top + r.Height - matchBorderWidth);
                        g.DrawLine(vPen, r.Left + r.Width - matchBorderWidth, r.Top, r.Left + r.Width - matchBorderWidth, r.Top + r.Height - matchBorderWidth);

                    }
                }
                else
                {
                    AlveTra.PseudoDrawing.ControlPaint.DrawBorder3D(g, new Rectangle(r.X, r.Y, r.Width, r.Height), Border3DStyle.RaisedInner);
                }

                // Without a screen-control parent the header counts as lower. Otherwise it is the
                // opposite of IsLower.
                bool HeaderLower = ParentGrid.ScreenControlParent != null ? !ParentGrid.ScreenControlParent.IsLower : true;

                if (HasImage)
                {
                    // InitializeComponent must run first because imageList is only assigned there.
                    InitializeComponent();
                    RectangleF scr = new RectangleF(x + 2 * xZoom / 100.0f, y + 3 * yZoom / 100.0f, imageList.Images[0].Width * xZoom / 100.0f, imageList.Images[0].Height * yZoom / 100.0f);
                    g.DrawImage(imageList.Images[0], scr);
                }
                else
                {
                    // The text area starts two border widths lower and loses four in height. At
                    // 100% a 20-pixel header gives a 16-pixel text box.
                    r.Y += 2 * matchBorderWidth;
                    // Increasing the width by 1p as when the ParentGrid scrolled won't be one pixel off causing ellipsis of text.
                    r.Width += 1 * matchBorderWidth;
                    r.Height -= 4 * matchBorderWidth;
                    // These changes persist in mFormat. Screen drawing clears all flags, including
                    // any LineLimit from SetTitle. Printing ORs NoWrap into whatever flags remain.
                    if (!print)
                    {
                        mFormat.FormatFlags = 0;
                    }
                    if (print)
                    {
                        mFormat.FormatFlags |= StringFormatFlags.NoWrap;
                    }

                    if (Title != null)
                    {
                        // Any exception while drawing the title is swallowed, so the font restore
                        // and button handling below still run.
                        try
                        {
                            if (Global.Platform == Platform.DROID || Global.Platform == Platform.IOS)//If Anroid/IOS use appropriate fonts
                            {
                                // The cut applies to the zoom-scaled copy, so 8 pt at 150% draws
                                // at 10 pt instead of 12.
                                if ((mFont.Name.ToLowerInvariant() == "calibri") && (mFont.Size >= 10F))
                                {
                                    mFont.Size = mFont.Size - 2F;//Caps it and addresses similar issues with line spaces from Arial -> Calibri fonts.
                                }
                            }

                            if (Global.app.upperView.View != null)
                            {
                                Velvario.MPPPCL.Mpp.ColumnAutoFilter col = Global.app.upperView.View.AutoFilter.Columns[this.FieldType] as Velvario.MPPPCL.Mpp.ColumnAutoFilter;
                                // The title turns blue only when this field's auto-filter is
                                // active, or the file's tree filter is on for it, and the header
                                // is lower.
                                if (col != null && (col.IsActive || ParentGrid.mFile.TreeFilterInstances.IsFilterOn(col.FieldType)) && HeaderLower)
                                {
                                    g.DrawString(Title, mFont, new AlveTra.PseudoDrawing.SolidBrush(AlveTra.PseudoDrawing.Color.Blue),
                                        r, mFormat);
                                }
                                else
                                {
                                    g.DrawString(Title, mFont, new AlveTra.PseudoDrawing.SolidBrush(mColor),
                                        r, mFormat);
                                }
                            }
                            else
                            {
                                g.DrawString(Title, mFont, new AlveTra.PseudoDrawing.SolidBrush(mColor),
                                       r, mFormat);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                // Disposes the scaled copy and puts back the original font.
                mFont.Dispose();
                mFont = f;

                // Auto-filter buttons need a file with AutoFilterActive and an upper view. In the
                // network-diagram screen, field type 144 never gets one.
                bool AutoFilterOn = ParentGrid.mFile != null ? ParentGrid.mFile.AutoFilterActive && Global.app.upperView.View != null : false;
                if (ParentGrid.mFile != null && ParentGrid.mFile.ActiveViewData != null && ParentGrid.mFile.ActiveViewData.ScreenType == ScreenTypes.Network_Diagram && FieldType == 144)
                {
                    AutoFilterOn = false;
                }

                // A button shows when auto-filter or the task-update configurator is on, and only
                // on a lower header. Inside the configurator the task-update button is used
                // instead of the auto-filter one.
                RightButton_Activate((AutoFilterOn || (ParentGrid.InTaskUpdateConfigurator)) && HeaderLower, (int)x, (int)y, !ParentGrid.InTaskUpdateConfigurator);
            }
        }

        /// <summary>
        /// Does nothing unless at least one builder delegate is set and the grid has a native grid.
        /// If the current button is the wrong kind for autoFilter, it is disposed and rebuilt. When
        /// active, the button is placed over the column's x, y, Width and Height.
        /// </summary>
        public void RightButton_Activate(bool Active, int x, int y, bool autoFilter = true)
        {
            if (AlveTra.Autofilter.TAutoFilterButton.BuildAutofilterButton == null && TaskUpdateEditableButton.BuildTaskUpdateEditableButton == null)
            {
                return;
            }
            if (ParentGrid.NativeGrid == null)
            {
                return;
            }

            if (Active && RightButton == null)
            {
                if (autoFilter && AlveTra.Autofilter.TAutoFilterButton.BuildAutofilterButton != null)
                {
                    RightButton = AlveTra.Autofilter.TAutoFilterButton.BuildAutofilterButton(ParentGrid, this);
                }
                else
                {
                    RightButton = TaskUpdateEditableButton.BuildTaskUpdateEditableButton(ParentGrid, this);
                }
            }

            // The kind swap runs even when Active is false, and the else branch below then
            // disposes the new button.
            if (autoFilter && RightButton is TaskUpdateEditableButton && AlveTra.Autofilter.TAutoFilterButton.BuildAutofilterButton != null) //Was Editable TU Button, now AF Button
            {
                RightButton.Dispose();
                RightButton = AlveTra.Autofilter.TAutoFilterButton.BuildAutofilterButton(ParentGrid, this);
            }
            else if (!autoFilter && RightButton is AlveTra.Autofilter.TAutoFilterButton) //Was AF button, now TU Button
            {
                RightButton.Dispose();
                RightButton = TaskUpdateEditableButton.BuildTaskUpdateEditableButton(ParentGrid, this);
            }

            if (Active)
            {
                int rightButtonX = x;
                int rightButtonY = y;
                int rightButtonWidth = this.Width;
                int rightButtonHeight = this.Height;

                RightButton.ButtonVisible = Active;
                RightButton.FieldType = this.FieldType;
                RightButton.SetNewPosition(rightButtonX, rightButtonY, rightButtonWidth, rightButtonHeight);
            }
            else
            {
                // The disposed button is dropped, so a later activation builds a new one.
                if (RightButton != null)
                {
                    RightButton.Dispose();
                    RightButton = null;
                }
            }
        }

        /// <summary>
        /// Commas become spaces, so "Cost, Fixed" gives "Cost  Fixed". A null title gives an empty
        /// string.
        /// </summary>
        public override string ToString()
        {
            if (Title == null)
            {
                return "";
            }

            return Title.Replace(",", " ");
        }

        /// <summary>
        /// Clears Cells without disposing the cells. The shared ColumnImages list is left alone.
        /// RightButton is not disposed here; TColumnsCollection.DisposeRightButtons handles it.
        /// </summary>
        public void Dispose()
        {
            Cells.Clear();

            if (this.imageList != null && this.imageList != ColumnImages)
            {
                this.imageList.Dispose();
            }
            if (this.mFont != null)
            {
                this.mFont.Dispose();
            }
        }
    }
}

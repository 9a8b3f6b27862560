/*
 * Holds one grid cell and does four jobs. It computes its text once and caches it, either from the
 * row's field or from a resource assignment on usage screens. It measures that text for width,
 * tooltips and row height, and draws it with a background, indent, plus/minus box or indicator
 * marks. It also writes edits back to the row's task or resource. Drawing scales every pixel
 * offset by the xZoom and yZoom percentages. GetEditControl makes the editor and UpdateField
 * applies it; RefreshText must run after the item changes, or the cached text stays stale.
 */
using System;
using AlveTra.PseudoDrawing;
using AlveTra.PseudoInteractions;
using Velvario.MPPPCL.Mpp;

namespace AlveTra.GridControl
{
    public delegate void ChangedEventHandler(object sender);

    /// <summary>
    /// One cell of the grid: the value of its column's field for its row's item, drawn with the
    /// column's alignment and the item's text style; in the Name column with the outline indent
    /// and +/- box, in the Indicators column with the item's note and hyperlink marks.
    /// </summary>
    public class TCell
    {
        /// <summary>
        /// UpdateField sets NewItemAdded only when it creates a task or resource locally for an
        /// empty row. It stays false on the shared-project path, where the server creates the task.
        /// </summary>
        public class UpdateFieldEventArgs : EventArgs
        {
            public bool NewItemAdded { get; set; }
        }

        /// <summary>
        /// Margin is the padding in pixels at 100% zoom on each side of the text. It is also the
        /// left edge of the hyperlink hit area.
        /// </summary>
        const int Margin = 2;
        const int PlusMinusSize = 9;
        /// <summary>
        /// IndicatorWidth is the horizontal step from the note mark to the hyperlink mark.
        /// OverHyperlink uses it as the hit width of each mark.
        /// </summary>
        const int IndicatorWidth = 14;
        /// <summary>
        /// Draw picks among these backgrounds in a fixed priority order; any other cell is white.
        /// </summary>
        static readonly Color SelectedColor = Color.FromArgb(204, 224, 248);
        static readonly Color HighlightColor = Color.FromArgb(232, 240, 250);
        static readonly Color FixedColor = Color.FromArgb(240, 240, 240);
        static readonly Color FixedSelectedColor = Color.FromArgb(214, 214, 214);
        static readonly Color HyperlinkColor = Color.FromArgb(0, 0, 204);

        /// <summary>
        /// When GraphicsForMeasurement is null, measuring falls back to Measurement.Graphics.
        /// </summary>
        public static Graphics GraphicsForMeasurement { get; set; }
        /// <summary>
        /// When IsForPrint is set, highlighted rows keep a white background, as in print.
        /// </summary>
        public static bool IsForPrint { get; set; }
        /// <summary>
        /// Set where a field edit is applied elsewhere and reported back; then the grid finishes
        /// the edit when UpdateField's callback runs.
        /// </summary>
        public static Action<Task, int, string> TaskSetField;

        /// <summary>
        /// The tag defaults to the row's Tag, or null when there is no row.
        /// </summary>
        public TCell(TColumn column, TRow row) : this(column, row, row != null ? row.Tag : null) { }

        public TCell(TColumn column, TRow row, object tag)
        {
            PColumn = column;
            PRow = row;
            Tag = tag;
        }

        public TRow PRow { get; set; }
        public TColumn PColumn { get; set; }
        public object Tag { get; set; }
        public bool Selected { get; set; }
        public bool Focused { get; set; }
        public bool Fixed { get; set; }
        public bool IsPlaceHolderShown { get; set; }
        public Color CollaborationColor { get; set; } = Color.Transparent;
        public bool ConcurentEditable { get; set; }
        public string TooltipInCollaborative { get; set; }
        public Control EditControl { get; set; }
        public object parametersForEditor { get; set; }

        /// <summary>
        /// Grid, and everything that uses it, needs PRow set, so a disposed cell can no longer
        /// reach its grid.
        /// </summary>
        GridControl Grid { get { return PRow.ParentGrid; } }
        int FieldType { get { return PColumn.FieldType; } }
        /// <summary>
        /// TaskTable decides whether field IDs are compared against the task or the resource field
        /// enumeration.
        /// </summary>
        bool TaskTable { get { return PColumn.ColumnType == ClassType.Task; } }

        bool IsNameColumn
        {
            get { return TaskTable ? FieldType == (int)MppTask.FieldType.Name : FieldType == (int)MppResource.FieldType.Name; }
        }

        public bool isIndicator
        {
            get { return TaskTable ? FieldType == (int)MppTask.FieldType.Indicators : FieldType == (int)MppResource.FieldType.Indicators; }
        }

        /// <summary>
        /// The column shows the Hyperlink field itself.
        /// </summary>
        public bool isHyperlink
        {
            // A Hyperlink column with empty text counts as plain text: it is drawn in black and is
            // never hit-tested.
            get { return (TaskTable ? FieldType == (int)MppTask.FieldType.Hyperlink : FieldType == (int)MppResource.FieldType.Hyperlink) && Text.Length > 0; }
        }

        /// <summary>
        /// An indicator cell of an item that has a hyperlink.
        /// </summary>
        public bool HasHyperlink { get { return isIndicator && Hyperlink.Length > 0; } }

        /// <summary>
        /// Hyperlink tries the tag as a task, then as a resource, and falls back to "", so callers
        /// can test Length without a null check.
        /// </summary>
        string Hyperlink { get { return (Tag as Task)?.HyperlinkHref ?? (Tag as Resource)?.HyperlinkHref ?? ""; } }

        string Notes { get { return (Tag as Task)?.Notes ?? (Tag as Resource)?.Notes ?? ""; } }

        /// <summary>
        /// Assignment rows carry a Tag2 and never show the outline box.
        /// </summary>
        public bool ShowPlusMinus { get { return IsNameColumn && PRow.Tag2 == null; } }

        /// <summary>
        /// Only task names are outlined by dragging.
        /// </summary>
        public bool DisableOutline { get { return !(IsNameColumn && Tag is Task && Grid.mView != null && Grid.mView.ItemsType == ClassType.Task); } }

        public int Indent
        {
            get
            {
                // Cells outside the Name column, and rows without an item, get no indent.
                if (!IsNameColumn || Tag == null)
                    return 0;
                // Without a file, or when the project header asks to indent names, the row's full
                // outline indent applies; otherwise only one indent step.
                return Grid.mFile == null || Grid.mFile.ProjectHeader.IndentName ? PRow.Indent : IndentStepOnly;
            }
        }

        int IndentStepOnly { get { return TRow.IndentStep; } }

        string text;

        /// <summary>
        /// The cell's text, kept until RefreshText or a null is set.
        /// </summary>
        public string Text
        {
            // The first read computes and stores the text; later reads reuse it until RefreshText
            // or a null assignment clears it.
            get { return text ?? (text = FieldText()); }
            set { text = value; }
        }

        string FieldText()
        {
            // A cell missing its row or column reads as empty.
            if (PRow == null || PColumn == null)
                return "";
            var assignment = PRow.Tag2 as ResourceAssignment;
            var view = Grid.mView;
            // In a resource view, except the assignment split screen, an assignment row shows the
            // field from the resource side.
            if (assignment != null && view != null && view.ItemsType == ClassType.Resource && Grid.ScreenType != ScreenTypes.AssignmentSplit)
                return assignment.GetAssignmentFieldText(FieldType, assignment, ClassType.Resource, Grid.DatePattern, Global.lang);
            // On the task usage screen an assignment row shows the field from the task side. The
            // resource check above runs first.
            if (assignment != null && Grid.ScreenType == ScreenTypes.TaskUsage)
                return assignment.GetAssignmentFieldText(FieldType, assignment, ClassType.Task, Grid.DatePattern, Global.lang);
            // Ordinary rows read the row's field, and the Fixed flag is passed along.
            return PRow.GetText(PRow.GetFieldID(FieldType), Fixed);
        }

        public override string ToString() { return Text; }

        TextStyleEx Style
        {
            get
            {
                var view = Grid.mView;
                // With no view or no item there is no style, so CellFont falls back to regular
                // type.
                return view != null && Tag != null ? view.GetItemTextStyle(Tag, FieldType) : null;
            }
        }

        Font CellFont(int yZoom)
        {
            var style = Style;
            var fontStyle = FontStyle.Regular;
            if (style != null)
            {
                if (style.Bold) fontStyle |= FontStyle.Bold;
                if (style.Italic) fontStyle |= FontStyle.Italic;
                if (style.Underline) fontStyle |= FontStyle.Underline;
            }
            var summary = Tag as Task;
            // In the Name column, summary tasks are bold whatever their style says.
            if (IsNameColumn && summary != null && summary.Summary.Bool)
                fontStyle |= FontStyle.Bold;
            // The size is 8 points scaled by yZoom; for example, yZoom 150 gives 12 points.
            return new Font("Arial", 8f * yZoom / 100f, fontStyle);
        }

        /// <summary>
        /// Width the text needs, with its indent and margins.
        /// </summary>
        public int TextWidth
        {
            get
            {
                var g = GraphicsForMeasurement ?? Measurement.Graphics;
                // The width is measured at 100% zoom, rounded up, plus the indent, two margins and
                // 2 pixels. For example, text 50.3 px wide with no indent gives 51 + 0 + 4 + 2 =
                // 57.
                return (int)Math.Ceiling(g.MeasureString(Text, CellFont(100)).Width) + Indent + 2 * Margin + 2;
            }
        }

        public bool ShowTooltip()
        {
            // Indicator cells show a tip only when the item has a note or a hyperlink.
            if (isIndicator)
                return Hyperlink.Length > 0 || Notes.Length > 0;
            // Other cells show a tip only when their text is wider than the column.
            return Text.Length > 0 && TextWidth > PColumn.Width;
        }

        public string Tooltip
        {
            get
            {
                if (!isIndicator)
                    return Text;
                // The tip is the note, then a line break, then the hyperlink; either part can be
                // absent.
                string tip = Notes;
                if (Hyperlink.Length > 0)
                    tip = (tip.Length > 0 ? tip + Environment.NewLine : "") + Hyperlink;
                return tip;
            }
        }

        /// <summary>
        /// Whether the point (relative to the cell) is over the hyperlink mark or text.
        /// </summary>
        public bool OverHyperlink(Point p)
        {
            // The hit area starts at Margin and is 14 px per mark. With a note the link mark sits
            // second, so the area runs from X 2 to 30.
            if (HasHyperlink)
                return p.X >= Margin && p.X <= Margin + IndicatorWidth * (Notes.Length > 0 ? 2 : 1) && p.Y >= 0 && p.Y <= PRow.Height;
            if (isHyperlink)
            {
                var g = GraphicsForMeasurement ?? Measurement.Graphics;
                // The link text is hit-tested from the left margin over its width measured at 100%
                // zoom.
                return p.X >= Margin && p.X <= Margin + g.MeasureString(Text, CellFont(100)).Width && p.Y >= 0 && p.Y <= PRow.Height;
            }
            return false;
        }

        public void RefreshText()
        {
            // Clearing the cache makes the next Text read recompute the field. The grid is
            // invalidated together with its children.
            text = null;
            Grid.Invalidate(true);
        }

        /// <summary>
        /// Makes the row tall enough for the cell's text at its font.
        /// </summary>
        public void EnlargeTheRowToFitLargeFonts(bool invalidate)
        {
            var g = GraphicsForMeasurement ?? Measurement.Graphics;
            // Rows needed is the measured height plus margins, divided by RowHeight and rounded
            // up. For example, 30 px over a 20 px row gives 2.
            float height = g.MeasureString(Text, CellFont(100)).Height + 2 * Margin;
            int rows = (int)Math.Ceiling(height / PRow.RowHeight);
            // Rows only ever grow here. The grid is told the new count and the row's index.
            if (rows > PRow.Rows)
            {
                PRow.Rows = rows;
                Grid.RaiseNumberOfRowsForRowChanged(Grid.TRows.IndexOf(PRow), rows, invalidate);
            }
        }

        public void Dispose()
        {
            // Dispose drops every reference, so the cell cannot be used afterwards.
            EditControl = null;
            PRow = null;
            PColumn = null;
            Tag = null;
        }

        #region Editing

        /// <summary>
        /// The editor of the cell, holding its text; none for a cell that cannot be edited.
        /// </summary>
        public Control GetEditControl()
        {
            // No editor is made for fixed cells, indicator cells, assignment rows, resources with
            // a negative UniqueID, or any field but Name of the task with UniqueID 0.
            if (Fixed || isIndicator || PRow.Tag2 != null || Tag is Resource && ((Resource)Tag).UniqueID < 0
                || Tag is Task && ((Task)Tag).UniqueID == 0 && FieldType != (int)MppTask.FieldType.Name)
                return null;
            // An empty row starts with empty editor text, so no field is read for it.
            EditControl = new Control { Name = "CellEditor", Text = Tag == null ? "" : Text };
            return EditControl;
        }

        public void RemoveEditControl()
        {
            EditControl = null;
            Grid.Invalidate(true);
        }

        /// <summary>
        /// Writes the editor's text into the field. A row with no item gets a new task or resource
        /// first (e.NewItemAdded); in a shared project the server makes the task. A text that does
        /// not read is refused with a message and the old value stays. done runs when the edit is
        /// over.
        /// </summary>
        public void UpdateField(Control editor, UpdateFieldEventArgs e, Action done)
        {
            try
            {
                string text = editor.Text ?? "";
                var grid = Grid;
                int field = PRow.GetFieldID(FieldType);
                if (Tag == null)
                {
                    // Blank text on an empty row creates nothing, though done still runs in
                    // finally.
                    if (text.Trim().Length == 0)
                        return;
                    // The row index is taken before any insert, and the new item goes at that
                    // position.
                    int index = grid.GetIndex(PRow);
                    // In a shared project the server inserts the task in the background and the
                    // method returns at once. done runs before the insert finishes, and the field
                    // is set only if the returned ID is not negative.
                    if (grid.IsCollaborative)
                    {
                        var manager = Collaborative_Gantt_Chart.CollaborationManager.Instance;
                        System.Threading.Tasks.Task.Run(async () =>
                        {
                            int uniqueID = await manager.InsertTaskOnEmptyRows(index);
                            if (uniqueID >= 0)
                                manager.SetField(uniqueID, field, text);
                        });
                        return;
                    }
                    if (grid.mView.ItemsType == ClassType.Task)
                    {
                        var task = grid.mView.InsertTask(index);
                        // When the file has a TaskSetFieldAction, that action applies the field.
                        // Otherwise SetOrRemove deletes the new task if the text does not read.
                        if (grid.mFile.TaskSetFieldAction != null)
                            grid.mFile.TaskSetFieldAction(task, field, text);
                        else
                            SetOrRemove(task, field, text);
                    }
                    else
                    {
                        var resource = grid.mView.InsertResource(index);
                        try
                        {
                            resource.SetField(field, text);
                        }
                        catch (FormatException)
                        {
                            // A resource that could not take the text is deleted before the error
                            // reaches the outer catch, which reports it.
                            grid.mView.DeleteResources(new Velvario.MPPPCL.Support.Collections.ArrayList { resource });
                            throw;
                        }
                    }
                    // changesWereMade is set only after the local insert and field write have
                    // succeeded.
                    e.NewItemAdded = true;
                    Global.app.changesWereMade = true;
                    return;
                }
                // Unchanged text writes nothing and leaves changesWereMade untouched.
                if (text == Text)
                    return;
                var item = Tag as Task;
                if (item != null)
                {
                    if (grid.mFile.TaskSetFieldAction != null)
                        grid.mFile.TaskSetFieldAction(item, field, text);
                    else
                        item.SetField(field, text);
                }
                var res = Tag as Resource;
                if (res != null)
                {
                    res.SetField(field, text);
                    // After a resource edit the whole view is filled again from the file.
                    grid.mView.Fill(grid.mFile, grid.mView.Name);
                }
                Global.app.changesWereMade = true;
            }
            catch (FormatException ex)
            {
                // Only FormatException is turned into a message box, and only if ShowMessageBox is
                // set. Other exceptions propagate after done runs.
                Grid.ShowMessageBox?.Invoke(ex.Message, Global.ProductName);
            }
            finally
            {
                // done runs on every exit: early returns, refused text, and the shared-project
                // path.
                done?.Invoke();
            }
        }

        /// <summary>
        /// Sets the field of a task just made for it; if the text does not read, the task goes.
        /// </summary>
        void SetOrRemove(Task task, int field, string text)
        {
            try
            {
                // This runs only for a task created for an empty row, so a text that does not read
                // leaves no empty task behind.
                task.SetField(field, text);
            }
            catch (FormatException)
            {
                Grid.mView.DeleteSubTask(task);
                throw;
            }
        }

        #endregion

        #region Drawing

        public void Draw(Graphics g, int x, int y)
        {
            // The short overloads use light gray grid lines, 100% zoom, and indent and plus/minus
            // drawing turned on.
            Draw(g, x, y, false, 100, 100, new Pen(Color.LightGray), new Pen(Color.LightGray), true, true, null, null, null);
        }

        public void Draw(Graphics g, int x, int y, Pen vPen, Pen hPen, bool useIndent, bool usePlusMinus, Pen titleHPen, Pen titleVPen, Pen pageBreakPen)
        {
            Draw(g, x, y, false, 100, 100, vPen, hPen, useIndent, usePlusMinus, titleHPen, titleVPen, pageBreakPen);
        }

        public void Draw(Graphics g, float x, float y, bool print, int xZoom, int yZoom)
        {
            Draw(g, x, y, print, xZoom, yZoom, new Pen(Color.LightGray), new Pen(Color.LightGray), true, true, null, null, null);
        }

        public void Draw(Graphics g, float x, float y, bool print, int xZoom, int yZoom, Pen vPen, Pen hPen, bool useIndent, bool usePlusMinus, Pen titleHPen, Pen titleVPen, Pen pageBreakPen)
        {
            // Sizes scale by zoom; for example, a column 120 px wide at xZoom 50 draws 60 px. A
            // zero-width column draws nothing.
            float w = PColumn.Width * xZoom / 100f;
            float h = PRow.Height * yZoom / 100f;
            if (w <= 0)
                return;
            var rect = new RectangleF(x, y, w, h);
            Color back = Color.White;
            // Fixed cells come first, darker when the cell or its row is selected on screen. Next
            // comes a selected cell that is not focused, then a highlighted row. In print, only
            // fixed cells are tinted.
            if (Fixed)
                back = !print && (Selected || PRow.Selected) ? FixedSelectedColor : FixedColor;
            else if (!print && Selected && !Focused)
                back = SelectedColor;
            else if (!print && PRow.Highlighted && !IsForPrint)
                back = HighlightColor;
            g.FillRectangle(new SolidBrush(back), rect);
            // A shared-project cell with a collaboration color gets a 2 px frame in that color on
            // screen.
            if (!print && CollaborationColor.A != 0)
                g.DrawRectangle(new Pen(CollaborationColor, 2), new Rectangle(x + 1, y + 1, w - 2, h - 2));

            float textX = x + Margin * xZoom / 100f;
            if (IsNameColumn && Tag != null)
            {
                int indent = useIndent ? Indent : IndentStepOnly;
                // The plus/minus box sits 11 px left of the indent; for example, indent 28 puts it
                // at x + 17 at 100% zoom.
                if (usePlusMinus && ShowPlusMinus && PRow.HasPlusMinus)
                    DrawPlusMinus(g, x + (indent - 14 + 3) * xZoom / 100f, y + 4 * yZoom / 100f, PlusMinusSize * yZoom / 100f, PRow.Expanded);
                textX = x + (indent + Margin) * xZoom / 100f;
            }
            if (isIndicator)
                DrawIndicators(g, textX, y, xZoom, yZoom);
            else
            {
                string text = Text;
                if (text.Length > 0)
                {
                    var format = new StringFormat { FormatFlags = StringFormatFlags.NoWrap, Trimming = StringTrimming.Character };
                    // Fixed cells use alignment 2. AlignData values 1 to 3 map to Near, Center and
                    // Far, and any other value draws as Near.
                    int align = Fixed ? 2 : PColumn.AlignData;
                    format.Alignment = align >= 1 && align <= 3 ? (StringAlignment)(align - 1) : StringAlignment.Near;
                    format.LineAlignment = StringAlignment.Center;
                    // The text band is one row high at most, so text in a row made taller stays
                    // centred in its first line.
                    var textRect = new RectangleF(textX, y, x + w - Margin * xZoom / 100f - textX, Math.Min(h, PRow.RowHeight * yZoom / 100f));
                    // A Hyperlink field is drawn blue and underlined, whatever the item's text
                    // style says.
                    var font = isHyperlink ? new Font("Arial", 8f * yZoom / 100f, FontStyle.Underline) : CellFont(yZoom);
                    g.DrawString(text, font, new SolidBrush(isHyperlink ? HyperlinkColor : Color.Black), textRect, format);
                }
            }

            // Grid lines run along the bottom and right edges. A page break line is drawn over the
            // bottom edge.
            if (hPen != null)
                g.DrawLine(hPen, x, y + h - 1, x + w, y + h - 1);
            if (vPen != null)
                g.DrawLine(vPen, x + w - 1, y, x + w - 1, y + h);
            if (pageBreakPen != null)
                g.DrawLine(pageBreakPen, x, y + h - 1, x + w, y + h - 1);
            // The focus frame appears on screen only, and never on fixed cells.
            if (Focused && !print && !Fixed)
                g.DrawRectangle(new Pen(Color.Black, 2), new Rectangle(x + 1, y + 1, w - 3, h - 3));
        }

        static void DrawPlusMinus(Graphics g, float x, float y, float size, bool expanded)
        {
            var pen = new Pen(Color.Gray);
            g.FillRectangle(new SolidBrush(Color.White), new RectangleF(x, y, size, size));
            g.DrawRectangle(pen, new Rectangle(x, y, size, size));
            var dark = new Pen(Color.Black);
            g.DrawLine(dark, x + 2, y + size / 2, x + size - 2, y + size / 2);
            // The horizontal bar is always drawn; a collapsed row adds the vertical bar, making a
            // plus.
            if (!expanded)
                g.DrawLine(dark, x + size / 2, y + 2, x + size / 2, y + size - 2);
        }

        /// <summary>
        /// A note mark and a hyperlink mark, side by side.
        /// </summary>
        void DrawIndicators(Graphics g, float x, float y, int xZoom, int yZoom)
        {
            // The marks are 10 px squares scaled by yZoom, placed 4 px below the top. The link
            // mark is two overlapping rectangles drawn after the note mark.
            float s = 10 * yZoom / 100f;
            float top = y + 4 * yZoom / 100f;
            if (Notes.Length > 0)
            {
                g.FillRectangle(new SolidBrush(Color.FromArgb(255, 240, 160)), new RectangleF(x, top, s, s));
                g.DrawRectangle(new Pen(Color.Gray), new Rectangle(x, top, s, s));
                g.DrawLine(new Pen(Color.Gray), x + 2, top + s / 3, x + s - 2, top + s / 3);
                g.DrawLine(new Pen(Color.Gray), x + 2, top + 2 * s / 3, x + s - 2, top + 2 * s / 3);
                x += IndicatorWidth * xZoom / 100f;
            }
            if (Hyperlink.Length > 0)
            {
                var pen = new Pen(HyperlinkColor, 1.5f);
                g.DrawRectangle(pen, new Rectangle(x, top + s / 3, s / 2 + 1, s / 3));
                g.DrawRectangle(pen, new Rectangle(x + s / 2 - 1, top + s / 3, s / 2 + 1, s / 3));
            }
        }

        #endregion
    }
}

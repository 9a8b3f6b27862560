using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AlveTra.Autofilter;
using Velvario.MPPPCL.Mpp;
using Grid = AlveTra.GridControl.GridControl;
using TColumn = AlveTra.GridControl.TColumn;

namespace AlveTra.Main
{
    /// <summary>
    /// A column's AutoFilter: a drop-down button on the column header (a child of the grid's
    /// native control) that lists "(All)" and the column's values; choosing one shows only the
    /// items that have it. Disposing hides it; it comes back when placed again.
    /// </summary>
    public class AutoFilterButton : TAutoFilterButton
    {
        public const string All = "(All)";
        const int Size = 16;

        readonly Grid grid;
        readonly Button button = new Button { Text = "▾", Width = Size, Height = Size, FlatStyle = FlatStyle.Flat, Padding = Padding.Empty, Font = new Font("Arial", 7f), Visible = false, TabStop = false };

        public AutoFilterButton(Grid grid, TColumn column)
        {
            this.grid = grid;
            FieldType = column.FieldType;
            button.Click += (s, e) => ShowValues();
        }

        Control Host { get { return grid.NativeGrid as Control; } }

        public override int FieldType { get; set; }

        bool visible;
        Point location;
        bool attached;

        /// <summary>
        /// The grid places its buttons while it paints; the native button follows after the paint.
        /// </summary>
        public override bool ButtonVisible
        {
            get { return visible; }
            set
            {
                if (visible == value)
                    return;
                visible = value;
                Apply();
            }
        }

        public override void SetNewPosition(int x, int y, int w, int h)
        {
            var at = new Point(x + w - Size - 2, y + h - Size - 2);
            if (at == location && attached)
                return;
            location = at;
            attached = true;
            Apply();
        }

        public override void Dispose()
        {
            visible = false;
            attached = false;
            Apply();
        }

        void Apply()
        {
            var host = Host;
            if (host == null || !host.IsHandleCreated)
                return;
            host.BeginInvoke(() =>
            {
                if (attached && button.Parent == null)
                    host.Controls.Add(button);
                else if (!attached && button.Parent != null)
                    host.Controls.Remove(button);
                button.Location = location;
                button.Visible = visible && attached;
            });
        }

        ColumnAutoFilter Filter
        {
            get
            {
                var view = Global.app.upperView.View;
                var filter = view.AutoFilter.Columns[FieldType] as ColumnAutoFilter;
                if (filter == null)
                {
                    filter = new ColumnAutoFilter(grid.mFile, AutoFilterListItemGenericTag.GenericInformationTypes.Generic, FieldType, view.ItemsType, view.ScreenType);
                    view.AutoFilter.AddColumn(FieldType, filter);
                }
                return filter;
            }
        }

        /// <summary>
        /// "(All)" and the values the column has for the file's items.
        /// </summary>
        public static string[] Values(MPPFile file, ColumnAutoFilter filter)
        {
            var items = filter.ClassType == ClassType.Task
                ? file.AllTasks.Cast<Task>().Where(t => t.UniqueID != 0 && !t.IsNull).Cast<object>()
                : file.AllResources.Cast<object>();
            return new[] { All }.Concat(items.Select(filter.TextOf).Where(t => t != null).Distinct().OrderBy(t => t, StringComparer.CurrentCultureIgnoreCase)).ToArray();
        }

        /// <summary>
        /// Shows only the items whose field has the value; "(All)" shows every item.
        /// </summary>
        public static void Choose(ColumnAutoFilter filter, string value)
        {
            filter.SelectedValue = value == All ? null : value;
            var screen = Global.app.upperView;
            screen.View.Fill(screen.File, screen.View.Name);
            screen.RefreshScreen(true);
            screen.ScrollVTo(0);
        }

        /// <summary>
        /// Turns the AutoFilter of the screen's file on or off; off, every item shows again.
        /// </summary>
        public static void SetActive(AlveTra.Screens.ScreenControl screen, bool on)
        {
            screen.File.AutoFilterActive = on;
            if (!on)
                foreach (ColumnAutoFilter filter in screen.View.AutoFilter.Columns.Values)
                    filter.SelectedValue = null;
            screen.View.Fill(screen.File, screen.View.Name);
            screen.RefreshScreen(true);
            screen.ScrollVTo(0);
        }

        void ShowValues()
        {
            var filter = Filter;
            var menu = new ContextMenuStrip();
            foreach (string value in Values(grid.mFile, filter))
            {
                var item = new ToolStripMenuItem(value) { Checked = value == (filter.SelectedValue ?? All) };
                item.Click += (s, e) => Choose(filter, value);
                menu.Items.Add(item);
            }
            menu.Show(button, new Point(0, button.Height));
        }
    }
}

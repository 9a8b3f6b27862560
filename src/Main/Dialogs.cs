/*
 * Builds read-only information dialogs for a task, a resource or a resource assignment. Each
 * factory picks a fixed list of fields and turns each one into a pair of a column title and the
 * item's text. It hands the pairs to one form, which lays them out as rows of a label and a
 * read-only text box above an OK button. Titles come from the program's task or resource column
 * titles, and fall back to the field's number.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Velvario.MPPPCL.Mpp;
using Task = Velvario.MPPPCL.Mpp.Task;

namespace AlveTra.Main
{
    /// <summary>
    /// Shows an item's fields, one line each.
    /// </summary>
    public class InfoDialog : Form
    {
        /// <summary>
        /// The fields are enumerated once, here. An empty sequence leaves only the OK row.
        /// </summary>
        public InfoDialog(string title, IEnumerable<KeyValuePair<string, string>> fields)
        {
            Text = title;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            StartPosition = FormStartPosition.CenterParent;
            MinimizeBox = MaximizeBox = false;
            // Both columns have fixed widths, 110 for labels and 280 for values, while AutoSize
            // lets the table and the form grow with the number of rows.
            var table = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, AutoSize = true, Padding = new Padding(8) };
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 110));
            table.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 280));
            foreach (var f in fields)
            {
                // With two columns, each pair of added controls forms one row: the label on the
                // left and its value box on the right.
                table.Controls.Add(new Label { Text = f.Key + ":", AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 3, 3) });
                table.Controls.Add(new TextBox { Text = f.Value, ReadOnly = true, Width = 270 });
            }
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Anchor = AnchorStyles.Right };
            // An empty label fills the left cell, so OK lands in the right column of the last row.
            table.Controls.Add(new Label());
            table.Controls.Add(ok);
            // Enter and Escape both close the dialog with OK.
            AcceptButton = CancelButton = ok;
            Controls.Add(table);
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
        }

        /// <summary>
        /// Looks up the field number in the task or the resource title table. A number missing from
        /// it, such as 42, shows as "42".
        /// </summary>
        static string Title(int field, bool task)
        {
            var titles = task ? Global.Column_Titles.TASK_COLUMNS : Global.Column_Titles.RESOURCE_COLUMNS;
            return titles.ContainsKey(field) ? titles[field] : field.ToString();
        }

        public static InfoDialog ForTask(Task t)
        {
            // This is the project's default date format, passed to every field text so that dates
            // look as they do elsewhere in the file.
            int format = t.ParentFile.OptionsViewDate.Default;
            var fields = new[] { MppTask.FieldType.ID, MppTask.FieldType.Name, MppTask.FieldType.Duration, MppTask.FieldType.Start, MppTask.FieldType.Finish,
                MppTask.FieldType.PercentComplete, MppTask.FieldType.Predecessors, MppTask.FieldType.ResourceNames, MppTask.FieldType.Work,
                MppTask.FieldType.Notes, MppTask.FieldType.Hyperlink };
            // Select is lazy, so field texts are computed only when the constructor's loop reads
            // them.
            return new InfoDialog(Global.lang.ValueForKey("kHyperlink_TaskInformation"),
                fields.Select(f => new KeyValuePair<string, string>(Title((int)f, true), t.GetTaskFieldText((int)f, format, Global.lang))));
        }

        public static InfoDialog ForResource(Resource r)
        {
            var fields = new[] { MppResource.FieldType.ID, MppResource.FieldType.Name, MppResource.FieldType.Initials, MppResource.FieldType.Group,
                MppResource.FieldType.MaxUnits, MppResource.FieldType.Work, MppResource.FieldType.Notes, MppResource.FieldType.Hyperlink };
            return new InfoDialog(Global.lang.ValueForKey("kHyperlink_ResourceInformation"),
                fields.Select(f => new KeyValuePair<string, string>(Title((int)f, false), r.GetResourceFieldText((int)f, 0, Global.lang))));
        }

        public static InfoDialog ForAssignment(ResourceAssignment a)
        {
            // The assignment's values are formatted here from its own Work, Start and Finish, with
            // titles borrowed from the task and resource columns. A missing resource shows as an
            // empty name.
            var file = a.ParentFile;
            int format = file.OptionsViewDate.Default;
            return new InfoDialog(Global.lang.ValueForKey("kAssignment_Information"), new[]
            {
                new KeyValuePair<string, string>(Title((int)MppTask.FieldType.Name, true), a.Task.Name),
                new KeyValuePair<string, string>(Title((int)MppResource.FieldType.Name, false), a.Resource != null ? a.Resource.Name : ""),
                new KeyValuePair<string, string>(Title((int)MppResource.FieldType.Work, false), MPPField.FormatWork(a.Work)),
                new KeyValuePair<string, string>(Title((int)MppTask.FieldType.Start, true), file.DatePattern.Format(a.Start, format)),
                new KeyValuePair<string, string>(Title((int)MppTask.FieldType.Finish, true), file.DatePattern.Format(a.Finish, format))
            });
        }
    }
}

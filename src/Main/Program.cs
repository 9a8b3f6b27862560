using System;
using System.Windows.Forms;
using Velvario.MPPPCL.Mpp;

namespace AlveTra.Main
{
    static class Program
    {
        /// <summary>
        /// Opens the main window on a new project, or with "--collaborate fileId userName" on a
        /// shared project of the collaboration server.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            var form = new MainForm();
            int at = Array.IndexOf(args, "--collaborate");
            if (at >= 0 && at + 2 < args.Length)
                form.Load += (s, e) => form.Collaborate(args[at + 1], args[at + 2]);
            else
                form.Open(new MPPFile());
            Application.Run(form);
        }
    }
}

using System;
using System.Windows.Forms;
using Velvario.MPPPCL.Mpp;

namespace AlveTra.Main
{
    static class Program
    {
        /// <summary>
        /// Opens the main window on a new project.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            var form = new MainForm();
            form.Open(new MPPFile());
            Application.Run(form);
        }
    }
}

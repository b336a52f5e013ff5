using System;
using System.Windows.Forms;

namespace PhotoDistorter
{
    static class Program
    {
        /// <summary>
        /// Starts the main window; a first argument is a project (.dist) to open.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.Run(args.Length > 0 ? new MainForm(args) : new MainForm());
        }
    }
}

using System;
using System.Windows.Forms;

namespace SQLPermissionsExtractor
{
    /// <summary>
    /// Entry point class. STAThread on Main is required because Windows Forms controls, dialogs and
    /// the clipboard rely on a single-threaded COM apartment.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        private static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, because Windows Forms throws once the first
            // window exists. It therefore stays ahead of Application.Run.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MDIParent1());
        }
    }
}

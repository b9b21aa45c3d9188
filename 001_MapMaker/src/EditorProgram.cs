using System;
using System.Windows.Forms;

namespace MapMaker
{
    /// <summary>
    /// The tile map editor's start. sysSystem holds the chip width and the main form that the
    /// forms and controllers read.
    /// </summary>
    static class Program
    {
        public static SystemMain sysSystem;

        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            // The chip width matches the sheet that the settings point at (32-pixel chips).
            sysSystem = new SystemMain(32, 25, 25);
            sysSystem.frmMapMainInstance = new frmMapMain();
            Application.Run(sysSystem.frmMapMainInstance);
        }
    }
}

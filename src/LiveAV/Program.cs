using System;
using System.Windows.Forms;

namespace LiveAV
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            // Must run before any window is created. Application.Run then blocks until the main
            // form closes.
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new LiveAntiVirus());
        }
    }
}

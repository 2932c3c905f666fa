/*
 * Runs the window that Base.Instance.Initialize builds from the command-line arguments, or exits
 * at once when it returns none.
 */
[assembly: System.Runtime.InteropServices.Guid("5b0f3c1e-8d2a-4e67-9a41-3c7d2e9f1a08")]

namespace jlock_win32
{
    using System;
    using System.Windows.Forms;

    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Form form = Base.Instance.Initialize(args);
            if (form == null)
                return;

            Application.Run(form);
            // Application.Run returns only after the window closes.
            Base.Instance.Deinitialize();
        }
    }
}

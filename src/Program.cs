/*
 * Runs an App window as the process's main form on a single-threaded apartment thread.
 */
using System;
using System.Windows.Forms;

namespace GHUpdater
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new App());
        }
    }
}

/*
 * Entry point that enables visual styles and runs the main window on a single-threaded apartment.
 */
using System;
using System.Windows.Forms;

namespace QQGameRecord
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new FormMain());
        }
    }
}

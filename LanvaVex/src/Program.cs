/*
 * Entry point: initialises Lang before any window text is looked up, then runs the main window.
 */
using System;
using System.Windows.Forms;

namespace LanvaVex
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Lang.Init();
            Application.EnableVisualStyles();
            Application.Run(new MainForm());
        }
    }
}

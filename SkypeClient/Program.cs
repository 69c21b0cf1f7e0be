/*
 * Runs Form1 as the message loop but keeps its window out of sight: a 1x1 fixed tool window at
 * -6000,-6000, not shown in the taskbar.
 */
using System;
using System.Windows.Forms;

namespace SkypeClient
{
    static class Program
    {
        /// 
        /// The main entry point for the application.
        /// 
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            Form mainWindow = new Form1();
            mainWindow.FormBorderStyle = FormBorderStyle.FixedToolWindow;
            mainWindow.ShowInTaskbar = false;
            // Manual start position makes the form use the Location set below.
            mainWindow.StartPosition = FormStartPosition.Manual;
            mainWindow.Location = new System.Drawing.Point(-6000, -6000);
            mainWindow.Size = new System.Drawing.Size(1, 1);
            Application.Run(mainWindow);
        }
    }
}

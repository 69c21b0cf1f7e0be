/*
 * Starts the application with Form1 as its main form, one pixel square, placed far off-screen and
 * kept out of the taskbar. The form's load and event handlers still run while the window stays out
 * of view.
 */
using System;
using System.Windows.Forms;

namespace LYNCClient
{
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            
            Form dummy = new Form1()
            {

                FormBorderStyle = FormBorderStyle.FixedToolWindow,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                Location = new System.Drawing.Point(-6000, -6000),
                Size = new System.Drawing.Size(1, 1)
            };

            Application.Run(dummy);
        }
    }
}

/*
 * Entry point: turns on visual styles and default text rendering, then runs a HawkDepthView window
 * until it closes.
 */
using System;
using System.Windows.Forms;
using valrodor;

namespace HawkDepthView_WinForm
{
    static class Program
    {
        /// <summary>
        /// 应用程序的主入口点。
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new HawkDepthView());
        }
    }
}

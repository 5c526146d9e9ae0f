/*
 * Entry point: runs the xcUtility form as the application's main window.
 */
using System;
using System.Windows.Forms;

namespace xcUtilities
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new xcUtility());
        }
    }
}

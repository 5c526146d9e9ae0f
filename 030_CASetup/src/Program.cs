/*
 * Starts the setup application by running its form on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace CASetup
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new frmCASetup());
        }
    }
}

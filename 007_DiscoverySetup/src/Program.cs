/*
 * Runs the setup form as the application's main window until it is closed.
 */
using System;
using System.Windows.Forms;

namespace DiscoverySetup
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new DiscoverySetupForm1());
        }
    }
}

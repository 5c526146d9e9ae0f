using System;
using System.Windows.Forms;

namespace CASetup
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new frmCASetup());
        }
    }
}

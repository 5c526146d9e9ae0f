/*
 * Code-behind for the progress window; the constructor only loads its XAML content.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace UpdateInstallerUI
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}

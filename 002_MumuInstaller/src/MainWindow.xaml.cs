/*
 * Window whose constructor only loads the layout defined in its XAML.
 */
using System.Windows;

namespace MumuInstaller
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}

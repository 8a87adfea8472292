/*
 * Window whose code only loads its XAML layout; it has no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppStore.WinPage
{
    /// <summary>
    /// DemoWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DemoWindow : Window
    {
        public DemoWindow()
        {
            InitializeComponent();
        }
    }
}

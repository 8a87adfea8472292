/*
 * Window whose code-behind only loads its XAML layout and adds no behaviour of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppStore.WinPage
{
    /// <summary>
    /// DownloadCardWindow.xaml 的交互逻辑
    /// </summary>
    public partial class DownloadCardWindow : System.Windows.Window
    {
        public DownloadCardWindow()
        {
            InitializeComponent();
        }
    }
}

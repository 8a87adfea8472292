using System;
using System.Windows.Controls;

namespace AppStore.Pages
{
    /// <summary>
    /// PageProcess.xaml 的交互逻辑: the small CPU panel at the top right, opened from the PC helper
    /// page's header image and fed every second by its CPU loop through MainWindow.SetTheCpuPro.
    /// </summary>
    public partial class PageProcess : UserControl
    {
        public PageProcess()
        {
            InitializeComponent();
        }

        public void SetProPecent(int pecent)
        {
            pecent = Math.Max(0, Math.Min(100, pecent));
            PecentLabel.Text = pecent + "%";
            PecentBar.Value = pecent;
        }
    }
}

using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace AppStore.Control
{
    /// <summary>
    /// PecentLine.xaml 的交互逻辑: the used share of the shown disk on the PC helper page.
    /// </summary>
    public partial class PecentLine : UserControl
    {
        private static readonly SolidColorBrush NormalBrush = new SolidColorBrush(Color.FromRgb(13, 104, 253));
        private static readonly SolidColorBrush FullBrush = new SolidColorBrush(Color.FromRgb(255, 119, 117));

        public PecentLine()
        {
            InitializeComponent();
        }

        public void SetThePecent(int pecent)
        {
            pecent = Math.Max(0, Math.Min(100, pecent));
            PecentBar.Value = pecent;
            // A nearly full disk shows in the same red as a battery warning.
            PecentBar.Foreground = pecent >= 90 ? FullBrush : NormalBrush;
            PecentLabel.Text = "已使用 " + pecent + "%";
        }
    }
}

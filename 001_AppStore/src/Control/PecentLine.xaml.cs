using System;
using System.Windows.Controls;

namespace AppStore.Control
{
    /// <summary>
    /// PecentLine.xaml 的交互逻辑: the used share of the shown disk on the PC helper page.
    /// </summary>
    public partial class PecentLine : UserControl
    {
        public PecentLine()
        {
            InitializeComponent();
        }

        public void SetThePecent(int pecent)
        {
            pecent = Math.Max(0, Math.Min(100, pecent));
            PecentBar.Value = pecent;
            PecentLabel.Text = "已使用 " + pecent + "%";
        }
    }
}

using System;
using System.Windows;
using System.Windows.Controls;

namespace AppStore.Control
{
    /// <summary>
    /// PecentRing.xaml 的交互逻辑: the memory usage ring on the PC helper page.
    /// </summary>
    public partial class PecentRing : UserControl
    {
        public PecentRing()
        {
            InitializeComponent();
        }

        public void SetThePecent(int pecent)
        {
            pecent = Math.Max(0, Math.Min(100, pecent));
            PecentLabel.Text = pecent + "%";
            // The arc starts at the top (45,4) on a circle of radius 41 centred at (45,45); a full
            // circle cannot be one arc, so 100% stops just short of the start.
            double angle = Math.Min(pecent, 99.9) * 3.6 * Math.PI / 180;
            RingArc.Point = new Point(45 + 41 * Math.Sin(angle), 45 - 41 * Math.Cos(angle));
            RingArc.IsLargeArc = pecent > 50;
            RingPath.Visibility = pecent == 0 ? Visibility.Hidden : Visibility.Visible;
        }
    }
}

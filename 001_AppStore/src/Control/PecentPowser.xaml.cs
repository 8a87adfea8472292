using System;
using System.Windows.Controls;
using System.Windows.Media;

namespace AppStore.Control
{
    /// <summary>
    /// PecentPowser.xaml 的交互逻辑: the battery gauge on the PC helper page.
    /// </summary>
    public partial class PecentPowser : UserControl
    {
        private static readonly SolidColorBrush NormalBrush = new SolidColorBrush(Color.FromRgb(60, 200, 100));
        private static readonly SolidColorBrush LowBrush = new SolidColorBrush(Color.FromRgb(255, 119, 117));

        public PecentPowser()
        {
            InitializeComponent();
        }

        public void SetThePecent(int pecent)
        {
            pecent = Math.Max(0, Math.Min(100, pecent));
            // The inner width of the battery body is 110 (120 less border and padding).
            PowerFill.Width = 110.0 * pecent / 100;
            PowerFill.Fill = pecent <= 20 ? LowBrush : NormalBrush;
            PecentLabel.Text = pecent + "%";
        }
    }
}

using System;
using System.Windows.Controls;

namespace AppStore.Control
{
    /// <summary>
    /// PecentPowser.xaml 的交互逻辑: the battery gauge on the PC helper page.
    /// </summary>
    public partial class PecentPowser : UserControl
    {
        public PecentPowser()
        {
            InitializeComponent();
        }

        public void SetThePecent(int pecent)
        {
            pecent = Math.Max(0, Math.Min(100, pecent));
            // The inner width of the battery body is 110 (120 less border and padding).
            PowerFill.Width = 110.0 * pecent / 100;
            PecentLabel.Text = pecent + "%";
        }
    }
}

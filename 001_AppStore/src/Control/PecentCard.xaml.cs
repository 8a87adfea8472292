using System;
using System.Windows.Controls;

namespace AppStore.Control
{
    /// <summary>
    /// PecentCard.xaml 的交互逻辑: the CPU usage card on the PC helper page, fed once a second.
    /// </summary>
    public partial class PecentCard : UserControl
    {
        public PecentCard()
        {
            InitializeComponent();
        }

        public void SetThePecent(int pecent)
        {
            pecent = Math.Max(0, Math.Min(100, pecent));
            PecentLabel.Text = pecent.ToString();
            // The bar grows from the bottom up to the card's inner height (74 at 100%).
            PecentBar.Height = 74.0 * pecent / 100;
        }
    }
}

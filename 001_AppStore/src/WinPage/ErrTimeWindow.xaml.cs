/*
 * Confirm/cancel dialog: Confirm sets DialogResult to true and Cancel sets it to false before
 * closing, so a caller using ShowDialog gets back true or false depending on the button that was
 * pressed.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppStore.WinPage
{
    /// <summary>
    /// ErrTimeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ErrTimeWindow : System.Windows.Window
    {
        public ErrTimeWindow()
        {
            InitializeComponent();
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
            this.Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }
    }
}

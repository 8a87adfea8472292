/*
 * Dialog with a public MessageInfo field. Confirm sets DialogResult to true, while Cancel closes
 * without setting it, so ShowDialog returns false in that case.
 */
using System.Windows;

namespace AppStore.WinPage
{
    /// <summary>
    /// ErrorInWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ErrorInWindow : System.Windows.Window
    {
        public string MessageInfo;

        public ErrorInWindow()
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
            this.Close();
        }
    }
}

/*
 * Shows the failed network migration page and tears down the transfer while it is built: the
 * constructor resizes the shared window, binds the shared display info, closes the TCP client and
 * aborts the migration helper before the XAML loads.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace PCMigrater
{
    public partial class Page_in_network_fail : Page
    {
        public Page_in_network_fail(string storeLocation)
        {
            MainWindow._window.Height = 474;
            this.DataContext = MainWindow.displayInfo;
            MainWindow.tcpClient.Close();
            Helpers.MigrationExecHelper.DoAbort();
            InitializeComponent();
        }

        public void Button_Click_Mini(object sender, RoutedEventArgs e) 
        {
            MainWindow._window.WindowState = WindowState.Minimized;
        }

        public void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            MainWindow._window.Close();
        }

        public void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                MainWindow._window.DragMove();
        }
    }
}

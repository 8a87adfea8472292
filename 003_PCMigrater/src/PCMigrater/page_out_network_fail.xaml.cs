using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PCMigrater.Helpers;

namespace PCMigrater
{
	/// <summary>
	/// Page_out_network_fail.xaml 的交互逻辑
	/// </summary>
	public partial class Page_out_network_fail : Page
	{
        /// <summary>
        /// storeLocation is accepted but not used here; tcpServer is the server of the run that failed.
        /// </summary>
        public Page_out_network_fail(string storeLocation, ioChannel.TcpServer tcpServer)
        {
            this.DataContext = MainWindow.displayInfo;

            // Stops the server and aborts the export before the view is built, so the failure page
            // always leaves no transfer running.
            tcpServer.StopServer();
            MigrationExecHelper.DoAbort();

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

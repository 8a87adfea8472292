/*
 * Constructing this page aborts a network send. It first stops the shared MainWindow.tcpServer,
 * then calls DoAbort and clears the store at the given location, all before the view loads. The
 * title-bar handlers minimise, close or drag the shared main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PCMigrater
{
    /// <summary>
    /// page_out_network_abort.xaml 的交互逻辑
    /// </summary>
    public partial class Page_out_network_abort : Page
    {
        public Page_out_network_abort(string storeLocation)
        {
            DataContext = MainWindow.displayInfo;
            MainWindow.tcpServer.StopServer();
            Helpers.MigrationExecHelper.DoAbort();
            Helpers.MigrationExecHelper.DoClearStore(storeLocation);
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
            // DragMove is called only while the left button is pressed, as it requires.
            if (e.LeftButton == MouseButtonState.Pressed)
                MainWindow._window.DragMove();
        }
    }
}

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PCMigrater
{
    /// <summary>
    /// The borderless window hosting the pages; its own content asks which side this PC is.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Where the new PC gets this program: the app store's download page.
        /// </summary>
        private const string StoreDownloadLink = "https://portal.vendor.example/dorsalin/web/pc/dist/index.html#/";

        public static MainWindow _window;
        public static MigrateDisplayInfo displayInfo = new MigrateDisplayInfo();
        public static ioChannel.TcpClient tcpClient;
        public static ioChannel.TcpServer tcpServer;

        private MigrateInfo info = new MigrateInfo();

        public MainWindow()
        {
            _window = this;
            displayInfo.StoreLink = StoreDownloadLink;
            InitializeComponent();
        }

        /// <summary>
        /// The old PC answers the new PC's search, so only this side runs the UDP responder.
        /// </summary>
        private void Button_Click_Out(object sender, RoutedEventArgs e)
        {
            UdpScaner.UdpScanServer();
            Content = new Frame { Content = new Page_out_network_wait(info) };
        }

        private void Button_Click_In(object sender, RoutedEventArgs e)
        {
            Content = new Frame { Content = new Page_in_network_wait(info) };
        }

        private void Button_Click_Mini(object sender, RoutedEventArgs e)
        {
            WindowState = WindowState.Minimized;
        }

        private void Button_Click_Close(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void TitleBar_MouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
                DragMove();
        }
    }
}

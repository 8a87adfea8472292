/*
 * Wizard step where the old PC picks folders: the view model wraps info.dirInfo, and this page is
 * passed to it. Back depends on the channel, Next leads to the program page, and every step
 * receives the same MigrateInfo so the choices made so far survive moving back and forth. The
 * window buttons act on MainWindow._window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignDemo.Domain;

namespace PCMigrater
{
    /// <summary>
    /// Page_out_diretory.xaml 的交互逻辑: the old PC picks the folders to migrate.
    /// </summary>
    public partial class Page_out_diretory : Page
    {
        private MigrateInfo info;

        public Page_out_diretory(MigrateInfo info)
        {
            this.info = info;
            // Set before InitializeComponent so that XAML bindings already find the view model.
            this.DataContext = new DirecotryGridsViewModel(info.dirInfo, this);
            InitializeComponent();
        }

        private void Button_Click_Back(object sender, RoutedEventArgs e)
        {
            // Back to the page this one was reached from: connected for the network, the drive for the disk.
            Page page;
            if (info.channel == MigrateChannel.NETWORK)
                page = new Page_out_network_connected(info);
            else
                page = new Page_out_disk(info);
            this.Content = new Frame { Content = page };
        }

        private void Button_Click_Next(object sender, RoutedEventArgs e)
        {
            Page page = new Page_out_application(info);
            // The new page is placed in a Frame that replaces this page's content, so this page
            // stays beneath it instead of being removed.
            this.Content = new Frame { Content = page };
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

using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using MaterialDesignDemo.Domain;

namespace PCMigrater
{
    /// <summary>
    /// Page_out_sysconfig.xaml 的交互逻辑: the old PC picks the Windows settings to migrate, then starts the migration.
    /// </summary>
    public partial class Page_out_sysconfig : Page
    {
        private MigrateInfo info;

        public Page_out_sysconfig(MigrateInfo info)
        {
            this.info = info;
            this.DataContext = new SettingsGridsViewModle(info.settingInfo, this);
            InitializeComponent();
        }

        private void Button_Click_Back(object sender, RoutedEventArgs e)
        {
            Page page = new Page_out_application(info);
            this.Content = new Frame { Content = page };
        }

        private void Button_Click_Next(object sender, RoutedEventArgs e)
        {
            // The migration starts by the way chosen: sending to the new PC, or backing up to the disk.
            Page page;
            if (info.channel == MigrateChannel.NETWORK)
                page = new Page_out_network_migrating(info);
            else
                page = new Page_out_disk_migrating(info);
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

/*
 * Shows the disk-migration failure screen bound to the shared displayInfo, with title-bar handlers
 * that minimise, close or drag the shared main window; it does no migration work itself.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PCMigrater
{
    /// <summary>
    /// page_out_disk_fail.xaml 的交互逻辑
    /// </summary>
    public partial class Page_out_disk_fail : Page
    {
        public Page_out_disk_fail()
        {
            DataContext = MainWindow.displayInfo;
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

/*
 * Constructing this page performs a disk-migration abort: DoAbort runs first, then DoClearStore
 * empties the store at info.MigrateDataPath, both on the UI thread before the view loads. The
 * title-bar handlers minimise, close or drag the shared main window.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PCMigrater
{
    /// <summary>
    /// page_out_disk_abort.xaml 的交互逻辑
    /// </summary>
    public partial class Page_out_disk_abort : Page
    {
        public Page_out_disk_abort(MigrateInfo info)
        {
            DataContext = MainWindow.displayInfo;
            Helpers.MigrationExecHelper.DoAbort();
            Helpers.MigrationExecHelper.DoClearStore(info.MigrateDataPath);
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
            // DragMove requires the left button to be held.
            if (e.LeftButton == MouseButtonState.Pressed)
                MainWindow._window.DragMove();
        }
    }
}

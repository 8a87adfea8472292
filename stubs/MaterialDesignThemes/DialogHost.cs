// Stand-in for MaterialDesignThemes.Wpf (not served): DialogHost.Show shows the content modally in a
// window over the main window and calls the closing handler when it closes.
using System.Threading.Tasks;
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    public delegate void DialogClosingEventHandler(object sender, DialogClosingEventArgs eventArgs);

    public class DialogClosingEventArgs : RoutedEventArgs
    {
    }

    public static class DialogHost
    {
        /// <summary>
        /// Shows content in a modal window titled by dialogIdentifier; the program reads no result.
        /// </summary>
        public static Task<object> Show(object content, object dialogIdentifier, DialogClosingEventHandler closingEventHandler)
        {
            Window window = new Window
            {
                Content = content,
                Title = dialogIdentifier == null ? "" : dialogIdentifier.ToString(),
                SizeToContent = SizeToContent.WidthAndHeight,
                ShowInTaskbar = false
            };
            Window owner = Application.Current == null ? null : Application.Current.MainWindow;
            if (owner != null && owner.IsVisible)
            {
                window.Owner = owner;
                window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            window.Closing += (sender, e) =>
            {
                if (closingEventHandler != null)
                    closingEventHandler(window, new DialogClosingEventArgs());
            };
            window.ShowDialog();
            return Task.FromResult<object>(null);
        }
    }
}

using System;
using System.Windows;

namespace AppStore.WinPage
{
    /// <summary>
    /// Feedback. Placeholder: the window lands with issue #9.
    /// </summary>
    public partial class QsWindow : Window
    {
        public QsWindow()
        {
            throw new NotImplementedException("QsWindow: issue #9");
        }
    }
}

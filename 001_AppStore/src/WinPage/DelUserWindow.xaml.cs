using System;
using System.Windows;

namespace AppStore.WinPage
{
    /// <summary>
    /// Deletes the account. Placeholder: the window lands with issue #9.
    /// </summary>
    public partial class DelUserWindow : Window
    {
        public DelUserWindow()
        {
            throw new NotImplementedException("DelUserWindow: issue #9");
        }
    }
}

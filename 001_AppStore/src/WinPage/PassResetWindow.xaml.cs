using System;
using System.Windows;

namespace AppStore.WinPage
{
    /// <summary>
    /// Password reset. Placeholder: the window lands with issue #9.
    /// </summary>
    public partial class PassResetWindow : Window
    {
        public PassResetWindow()
        {
            throw new NotImplementedException("PassResetWindow: issue #9");
        }
    }
}

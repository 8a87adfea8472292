using System;
using System.Windows;

namespace AppStore.WinPage
{
    /// <summary>
    /// Lists the ignored updates and lets the user un-ignore them. Placeholder: the window lands with issue #7.
    /// </summary>
    public partial class IgnoAppWindow : Window
    {
        public IgnoAppWindow()
        {
            throw new NotImplementedException("IgnoAppWindow: issue #7");
        }
    }
}

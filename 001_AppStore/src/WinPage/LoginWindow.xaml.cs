using System;
using System.Windows;

namespace AppStore.WinPage
{
    /// <summary>
    /// Sign-in by password, SMS code or other accounts. Placeholder: the window lands with issue #9.
    /// </summary>
    public partial class LoginWindow : Window
    {
        public bool LoginByOut;

        public void ShowToast(string info)
        {
            throw new NotImplementedException("LoginWindow.ShowToast: issue #9");
        }

        public LoginWindow()
        {
            throw new NotImplementedException("LoginWindow: issue #9");
        }
    }
}

namespace AppStore.WinPage
{
    /// <summary>
    /// The forgotten-password flow, opened from LoginWindow: RegisterWindow in its pass mode
    /// (mobile, SMS code, new password twice; UserNet.ForgetPwd, then MainWindow.ResetPasswordSuc).
    /// MainWindow closes it before it opens a login window.
    /// </summary>
    public class PassResetWindow : RegisterWindow
    {
        public PassResetWindow()
        {
            SetThePassMode();
        }
    }
}

using System.Windows;

namespace PCMigrater
{
    public partial class App : Application
    {
        /// <summary>
        /// Opens the main window from code: a relative StartupUri would be looked up from the
        /// assembly's root, not from this folder.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            new MainWindow().Show();
        }
    }
}

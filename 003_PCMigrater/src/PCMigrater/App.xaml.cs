using System.Windows;

namespace PCMigrater
{
    public partial class App : Application
    {
    }
}

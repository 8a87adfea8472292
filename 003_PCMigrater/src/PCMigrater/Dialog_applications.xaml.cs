/*
 * Code-behind for a user control whose constructor only loads its XAML-defined layout.
 */
using System.Windows.Controls;

namespace PCMigrater
{
    /// <summary>
    /// Dialog_applications.xaml 的交互逻辑
    /// </summary>
    public partial class Dialog_applications : UserControl
    {
        public Dialog_applications()
        {
            InitializeComponent();
        }
    }
}

using System.Windows.Controls;

namespace AppStore.Pages
{
    /// <summary>
    /// PageHS.xaml 的交互逻辑: the "电脑助手" tab (PHS). It hosts PageState, whose polling follows
    /// this page's visibility.
    /// </summary>
    public partial class PageHS : UserControl
    {
        public PageHS()
        {
            InitializeComponent();
        }
    }
}

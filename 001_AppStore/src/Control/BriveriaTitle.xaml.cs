/*
 * Title control whose XAML layout is built only when PubDef.THESET is not 2; otherwise it stays
 * empty.
 */
using System.Windows;
using System.Windows.Controls;

namespace AppStore.Control
{
    /// <summary>
    /// BriveriaTitle.xaml 的交互逻辑
    /// </summary>
    public partial class BriveriaTitle : UserControl
    {
        public BriveriaTitle()
        {
            if (PubDef.THESET != 2)
            {
                InitializeComponent();
            }
           
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

    }
}

using System.Windows;
using System.Windows.Controls;
using XamlAnimatedGif;

namespace AppStore.Control
{
    public partial class DorsalinTitle : UserControl
    {
        /// <summary>
        /// The layout is built only when THESET is 2, the opposite condition to BriveriaTitle.
        /// </summary>
        public DorsalinTitle()
        {
            if (PubDef.THESET == 2)
            {
                InitializeComponent();
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

    }
}

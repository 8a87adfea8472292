using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using XamlAnimatedGif;

namespace AppStore.Control
{
    /// <summary>
    /// StoreBtn.xaml 的交互逻辑: the store (or AI) image button under the tabs. MainWindow gives it a
    /// new StoreButtonViewModel each time the tabs are reset; a size of 0 keeps the image's own.
    /// </summary>
    public partial class StoreBtn : UserControl
    {
        public StoreBtn()
        {
            InitializeComponent();
        }

        private void ShowImage(Uri source)
        {
            if (source == null)
            {
                return;
            }
            // The AI button is a gif and plays; the store button is a still png.
            if (source.AbsolutePath.EndsWith(".gif", StringComparison.OrdinalIgnoreCase))
            {
                AnimationBehavior.SetRepeatBehavior(BtnImage, RepeatBehavior.Forever);
                AnimationBehavior.SetSourceUri(BtnImage, source);
            }
            else
            {
                AnimationBehavior.SetSourceUri(BtnImage, null);
                BtnImage.Source = new BitmapImage(source);
            }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!(e.NewValue is StoreButtonViewModel vm))
            {
                return;
            }
            BtnImage.Width = vm.Width > 0 ? vm.Width : double.NaN;
            BtnImage.Height = vm.Height > 0 ? vm.Height : double.NaN;
            BtnImage.Margin = vm.Margin;
            BtnText.Text = vm.Text;
            BtnText.Visibility = vm.Textv;
            ShowImage(vm.BtnSource);
        }

        private void UserControl_MouseEnter(object sender, MouseEventArgs e)
        {
            ShowImage((DataContext as StoreButtonViewModel)?.BtnHoverSource);
        }

        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            ShowImage((DataContext as StoreButtonViewModel)?.BtnSource);
        }
    }
}

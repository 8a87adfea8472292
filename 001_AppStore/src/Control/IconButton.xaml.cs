/*
 * Shows one image normally, and a second image over a coloured background while the mouse is over
 * the control. NormalName and OverName each hold a resource name; their change callbacks turn it
 * into a pack URI under /Resource/ with ".png" added and cache the bitmaps in NormalBmp and
 * OverBmp. EnterColor is turned into OverColorBrush only when Loaded fires, so hovering before
 * then applies a null background. MouseEnter applies the brush and OverBmp, and MouseLeave clears
 * the background and restores NormalBmp.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AppStore.Control
{
    /// <summary>
    /// IconButton.xaml 的交互逻辑
    /// </summary>
    public partial class IconButton : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Defaults to "Transparent"; Loaded parses it with ColorConverter.
        /// </summary>
        public static readonly DependencyProperty EnterColorProperty = DependencyProperty.Register("EnterColor", typeof(string), typeof(IconButton), new PropertyMetadata("Transparent"));

        /// <summary>
        /// Setting OverName only loads its bitmap; nothing changes on screen until the mouse
        /// enters.
        /// </summary>
        public static readonly DependencyProperty OverNameProperty = DependencyProperty.Register("OverName", typeof(string), typeof(IconButton), new PropertyMetadata(OverNameChangedCallback));

        public static readonly DependencyProperty NormalNameProperty = DependencyProperty.Register("NormalName", typeof(string), typeof(IconButton), new PropertyMetadata(NormalNameChangedCallback));

        /// <summary>
        /// Stays null until UserControl_Loaded parses EnterColor.
        /// </summary>
        SolidColorBrush OverColorBrush = null;

        BitmapImage OverBmp = null;

        BitmapImage NormalBmp = null;

        public string NormalName
        {
            set { SetValue(NormalNameProperty, value); }

            get { return (string)GetValue(NormalNameProperty); }
        }


        public string OverName
        {
            set { SetValue(OverNameProperty, value); }

            get { return (string)GetValue(OverNameProperty); }
        }

        public string EnterColor
        {
            set { SetValue(EnterColorProperty, value); }

            get { return (string)GetValue(EnterColorProperty); }
        }

        /// <summary>
        /// 绑定OverName
        /// </summary>
        /// <param name="sender">DependencyObject类型 对应的依赖属性Name</param>
        /// <param name="arg">DependencyPropertyChangedEventArgs对象的参数Value</param>
        public static void OverNameChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            if (null != sender && sender is IconButton
                && null != arg.NewValue && arg.NewValue is string
                && ((string)arg.NewValue).Length > 0)
            {
                (sender as IconButton).OverBmp =
                    new BitmapImage(new Uri("pack://application:,,,/Resource/" +
                    (string)arg.NewValue + ".png"));
            }
        }

        /// <summary>
        /// 绑定NormalName
        /// </summary>
        /// <param name="sender">DependencyObject类型 对应的依赖属性NormalName</param>
        /// <param name="arg">DependencyPropertyChangedEventArgs对象的参数Value</param>
        public static void NormalNameChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            if (null != sender && sender is IconButton
                && null != arg.NewValue && arg.NewValue is string
                && ((string)arg.NewValue).Length > 0)
            {
                IconButton button = sender as IconButton;

                button.NormalBmp =
                            new BitmapImage(new Uri("pack://application:,,,/Resource/" +
                            (string)arg.NewValue + ".png"));


                // Unlike OverName, the normal image is shown as soon as it is loaded.
                button.Image.Source = button.NormalBmp;
            }
        }

        public IconButton()
        {
            InitializeComponent();
        }

        private void UserControl_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Grid.Background = OverColorBrush;

            // If OverName was never set, OverBmp is null and the image goes blank while the mouse
            // is over the control.
            this.Image.Source = OverBmp;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Throws when EnterColor is not a recognised colour such as "#FF3366" or "Red".
            object color = System.Windows.Media.ColorConverter.ConvertFromString(this.EnterColor);

            // ConvertFromString returns a boxed Color, which is unboxed here to build the brush.
            this.OverColorBrush = new SolidColorBrush((System.Windows.Media.Color)color);
        }

        private void UserControl_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The background is cleared rather than restored, so any background set before
            // hovering is lost.
            this.Grid.Background = null;

            this.Image.Source = this.NormalBmp;
        }
    }
}

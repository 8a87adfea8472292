/*
 * A window whose title-bar icon is chosen at construction from PubDef.THESET.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AppStore.NetWork;
using AppStore.Utils;

namespace AppStore.Dialog
{
    /// <summary>
    /// PopWindow.xaml 的交互逻辑
    /// </summary>
    public partial class PopWindow : Window
    {
        public PopWindow()
        {
            InitializeComponent();
            // The icon is set after InitializeComponent, so it overrides any XAML value; for
            // values other than 1 and 3 the icon from XAML, or the default, stays.
            if (PubDef.THESET == 1)
            {
                Icon = new BitmapImage(new Uri(@"pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
            }
            else if (PubDef.THESET == 3)
            {
                Icon = new BitmapImage(new Uri(@"pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
            }
        }
    }
}

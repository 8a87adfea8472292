/*
 * A modal message box. Callers set the public string fields and OkBtnIsCancel before ShowDialog,
 * Window_Loaded copies them into the controls, and each button sets DialogResult and closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using AppStore.Utils;

namespace AppStore.Dialog
{
    /// <summary>
    /// TipWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TipWindow : Window
    {
        public string TitleStr = "";
        public string TipStr = "";
        public string InfoStr = "";
        public string OkStr = "";
        public string CancelStr = "";
        /// <summary>
        /// When true, the confirm button returns false and the cancel button returns true, so the
        /// button in the confirm position becomes the one that declines.
        /// </summary>
        public bool OkBtnIsCancel = false;
        public TipWindow()
        {
            InitializeComponent();
            if(PubDef.THESET == 1)
            {
                Icon = new BitmapImage(new Uri(@"pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
            }
            else if (PubDef.THESET == 3)
            {
                Icon = new BitmapImage(new Uri(@"pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
            }            
        }

        private void ConfirmBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = !OkBtnIsCancel;
            Close();
        }

        private void CancelBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = OkBtnIsCancel;
            Close();
        }

        /// <summary>
        /// The close button gives false whatever OkBtnIsCancel holds.
        /// </summary>
        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // With no cancel text, the cancel button is collapsed and the confirm button widens
            // from 162 to 262, since it is the only button.
            if(string.IsNullOrEmpty(CancelStr))
            {
                ConfirmBtn.Width = 262;
            }
            else
            {
                ConfirmBtn.Width = 162;
            }
            TipLabel.Text = TipStr;
            TitleLabel.Text = TitleStr;
            // The title, info and cancel elements collapse when their text is null or empty, so
            // unset fields leave no blank space.
            TitleLabel.Visibility = string.IsNullOrEmpty(TitleStr) ? Visibility.Collapsed : Visibility.Visible;
            InfoLabel.Text = InfoStr;
            ConfirmBtn.Content = OkStr;
            CancelBtn.Content = CancelStr;
            InfoLabel.Visibility = string.IsNullOrEmpty(InfoStr) ? Visibility.Collapsed : Visibility.Visible;
            CancelBtn.Visibility = string.IsNullOrEmpty(CancelStr) ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}

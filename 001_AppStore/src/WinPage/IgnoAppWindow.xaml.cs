/*
 * Shows the ignored-update list and lets the user take entries back out. Each removal is saved to
 * disk and the list is shown again. The icon follows PubDef.THESET.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using AppStore.NetWork;
using AppStore.Utils;

namespace AppStore.WinPage
{
    /// <summary>
    /// Lists the ignored updates (AppInsUtils.TheAppInfoIgonList); taking one back saves the list.
    /// The My apps page refreshes when the window closes.
    /// </summary>
    public partial class IgnoAppWindow : Window
    {
        public IgnoAppWindow()
        {
            InitializeComponent();
            if (PubDef.THESET == 1)
            {
                Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/briveria.ico"));
            }
            else if (PubDef.THESET == 3)
            {
                Icon = new System.Windows.Media.Imaging.BitmapImage(new Uri("pack://application:,,,/MelvoTo;component/Resource/rog.ico"));
            }
            ShowTheList();
        }

        private void ShowTheList()
        {
            // A new List instance is assigned each time. The shared list does not notify the
            // ListBox of removals, and a new source makes it rebind.
            IgnoAppListBox.ItemsSource = new List<AppInfoIgno>(AppInsUtils.TheAppInfoIgonList);
            CountLabel.Text = "已忽略 " + AppInsUtils.TheAppInfoIgonList.Count + " 个更新";
            NoneLabel.Visibility = AppInsUtils.TheAppInfoIgonList.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }

        private void UnIgnoBtn_Click(object sender, RoutedEventArgs e)
        {
            // The button's Tag holds the list entry it was drawn for.
            AppInsUtils.TheAppInfoIgonList.Remove((AppInfoIgno)((Button)sender).Tag);
            try
            {
                // When saving fails, the toast shows the error, but the entry stays removed in
                // memory.
                Files.SaveTheIgnoreAppList(AppInsUtils.TheAppInfoIgonList);
            }
            catch (Exception ex)
            {
                MessageUtils.ShowToast(ex.Message, false);
            }
            ShowTheList();
        }

        private void CloseBtn_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}

/*
 * Drop-down list made from a text display (CurSel), a Popup and a ListBox. Setting Items fills the
 * ListBox and ListItems and shows the first entry in CurSel, while SetItems replaces the list but
 * leaves CurSel alone. Clicking the DockPanel toggles the popup. Picking an entry closes the
 * popup, copies the entry into CurSel and raises the bubbling ComboxSel routed event with the old
 * and new text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace AppStore.Control
{
    /// <summary>
    /// MineCombox.xaml 的交互逻辑
    /// </summary>
    public partial class MineCombox : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty ItemsProperty =
            DependencyProperty.Register("Items", typeof(List<string>),
                typeof(MineCombox), new FrameworkPropertyMetadata(ItemsChangedCallback));

        /// <summary>
        /// Mirrors the ListBox source so that SelectedIndex can be mapped back to a string.
        /// </summary>
        List<string> ListItems = null;

        public static readonly RoutedEvent ComboxSelEvent =
            EventManager.RegisterRoutedEvent("ComboxSel", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(MineCombox));

        [Description("获取或设置选项组")]
        [Category("Common Properties")]
        public List<string> Items
        {
            get
            {
                return (List<string>)GetValue(ItemsProperty);
            }
            set
            {
                SetValue(ItemsProperty, value);
            }
        }

        public static void ItemsChangedCallback(DependencyObject sender, DependencyPropertyChangedEventArgs arg)
        {
            if (null != sender && sender is MineCombox)
            {
                var comboBox = sender as MineCombox;

                // A null value empties the list but keeps whatever text CurSel already shows.
                comboBox.ListItems = (List<string>)arg.NewValue;

                comboBox.ListBox.ItemsSource = comboBox.ListItems;

                if (comboBox.ListItems != null && comboBox.ListItems.Count > 0)
                {
                    // The first entry becomes the shown default, e.g. ["A","B"] displays "A".
                    comboBox.CurSel.Text = comboBox.ListItems[0];
                }
            }
        }

        public event RoutedPropertyChangedEventHandler<object> ComboxSel
        {
            add { this.AddHandler(ComboxSelEvent, value); }
            remove { this.RemoveHandler(ComboxSelEvent, value); }
        }

        public MineCombox()
        {
            InitializeComponent();
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int index = (sender as ListBox).SelectedIndex;

            // The popup closes before the guard, so even a cleared selection (-1) hides it.
            Popup.IsOpen = false;

            // Guards against -1 and against an index past ListItems.
            if (index < 0 || ListItems == null || index >= ListItems.Count)
            {
                return;
            }

            // The old text is captured before CurSel is overwritten on the next step; moving from
            // "A" to "B" gives OldValue "A" and NewValue "B".
            RoutedPropertyChangedEventArgs<object> args = 
                new RoutedPropertyChangedEventArgs<object>(this.CurSel.Text, ListItems[index], MineCombox.ComboxSelEvent);

            CurSel.Text = ListItems[index];

            // The event bubbles up to ancestors that subscribed through ComboxSel.
            this.RaiseEvent(args);
        }

        private void DockPanel_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Popup.IsOpen = !Popup.IsOpen;
        }

        /// <summary>
        /// Replaces the visible list and ListItems, so a selection is read against the items shown;
        /// CurSel is left untouched.
        /// </summary>
        public void SetItems(List<string> items)
        {
            this.ListBox.ItemsSource = ListItems = items;
        }
    }
}

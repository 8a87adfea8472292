using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace AppStore.Control
{
    /// <summary>
    /// WordList.xaml 的交互逻辑: the hot words under the search box. Hotword is the typed text,
    /// shown highlighted in each word; choosing a word raises WordListSelected with the word as
    /// NewValue.
    /// </summary>
    public partial class WordList : ListBox
    {
        public static readonly RoutedEvent WordListSelectedEvent =
            EventManager.RegisterRoutedEvent("WordListSelected", RoutingStrategy.Bubble,
            typeof(RoutedPropertyChangedEventHandler<object>), typeof(WordList));

        private static readonly SolidColorBrush HotBrush = new SolidColorBrush(Color.FromRgb(13, 104, 253));

        public string Hotword { get; set; } = "";

        public event RoutedPropertyChangedEventHandler<object> WordListSelected
        {
            add { this.AddHandler(WordListSelectedEvent, value); }
            remove { this.RemoveHandler(WordListSelectedEvent, value); }
        }

        public WordList()
        {
            InitializeComponent();
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            string word = item as string ?? "";
            TextBlock text = new TextBlock { TextTrimming = TextTrimming.CharacterEllipsis };
            int at = string.IsNullOrEmpty(Hotword) ? -1 : word.IndexOf(Hotword, StringComparison.OrdinalIgnoreCase);
            if (at < 0)
            {
                text.Text = word;
            }
            else
            {
                text.Inlines.Add(new Run(word.Substring(0, at)));
                text.Inlines.Add(new Run(word.Substring(at, Hotword.Length)) { Foreground = HotBrush });
                text.Inlines.Add(new Run(word.Substring(at + Hotword.Length)));
            }
            ((ListBoxItem)element).Content = text;
        }

        private void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection is cleared right after, so the same word can be chosen again; that
            // second change has no item and raises nothing.
            if (SelectedItem is string word)
            {
                SelectedIndex = -1;
                Visibility = Visibility.Hidden;
                RaiseEvent(new RoutedPropertyChangedEventArgs<object>(null, word, WordListSelectedEvent));
            }
        }
    }
}

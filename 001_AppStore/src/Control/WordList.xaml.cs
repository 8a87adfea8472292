using System;
using System.Windows;
using System.Windows.Controls;

namespace AppStore.Control
{
    /// <summary>
    /// Hot-word suggestions under the search box. Placeholder: lands with issue #9.
    /// </summary>
    public partial class WordList : ListBox
    {
        public event RoutedPropertyChangedEventHandler<object> WordListSelected;

        public string Hotword
        {
            get { throw new NotImplementedException("WordList.Hotword: issue #9"); }
            set { throw new NotImplementedException("WordList.Hotword: issue #9"); }
        }
    }
}

using System;
using System.Windows;

namespace AppStore.Control
{
    /// <summary>
    /// What StoreBtn shows: images, size, margin and an optional caption. A new one is given for each tab reset, so it needs no change notice.
    /// </summary>
    public class StoreButtonViewModel
    {
        public Uri BtnSource { get; set; }

        public Uri BtnHoverSource { get; set; }

        public double Width { get; set; }

        public double Height { get; set; }

        public Thickness Margin { get; set; }

        public Visibility Textv { get; set; }

        public string Text { get; set; }
    }
}

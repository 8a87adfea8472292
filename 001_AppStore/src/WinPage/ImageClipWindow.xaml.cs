using System;
using System.Windows;

namespace AppStore.WinPage
{
    /// <summary>
    /// Crops the chosen avatar image and hands it to its owner. Placeholder: the window lands with issue #9.
    /// </summary>
    public partial class ImageClipWindow : Window
    {
        public string ImageUrl { get; set; }

        public ImageClipWindow()
        {
            throw new NotImplementedException("ImageClipWindow: issue #9");
        }
    }
}

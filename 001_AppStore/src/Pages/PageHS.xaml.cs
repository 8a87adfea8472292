using System;
using System.Windows.Controls;

namespace AppStore.Pages
{
    /// <summary>
    /// The PC helper page (THESET 2), host of PageState. Placeholder: lands with issue #9.
    /// </summary>
    public partial class PageHS : UserControl
    {
    }
}

using System;
using System.Windows.Controls;

namespace AppStore.Control
{
    /// <summary>
    /// The store / AI image button bound to a StoreButtonViewModel. Placeholder: lands with issue #9.
    /// </summary>
    public partial class StoreBtn : UserControl
    {
    }
}

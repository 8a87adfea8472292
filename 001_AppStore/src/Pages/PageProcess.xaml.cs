using System;
using System.Windows.Controls;

namespace AppStore.Pages
{
    /// <summary>
    /// Small CPU usage panel at the top right. Placeholder: lands with issue #9.
    /// </summary>
    public partial class PageProcess : UserControl
    {
        public void SetProPecent(int pecent)
        {
            throw new NotImplementedException("PageProcess.SetProPecent: issue #9");
        }
    }
}

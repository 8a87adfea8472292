using System;
using System.Windows.Controls;

namespace AppStore.Control
{
    /// <summary>
    /// Disk usage bar. Placeholder: lands with issue #9.
    /// </summary>
    public partial class PecentLine : UserControl
    {
        public void SetThePecent(int pecent)
        {
            throw new NotImplementedException("PecentLine.SetThePecent: issue #9");
        }
    }
}

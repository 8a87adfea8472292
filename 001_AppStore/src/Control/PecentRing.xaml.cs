using System;
using System.Windows.Controls;

namespace AppStore.Control
{
    /// <summary>
    /// Memory usage ring. Placeholder: lands with issue #9.
    /// </summary>
    public partial class PecentRing : UserControl
    {
        public void SetThePecent(int pecent)
        {
            throw new NotImplementedException("PecentRing.SetThePecent: issue #9");
        }
    }
}

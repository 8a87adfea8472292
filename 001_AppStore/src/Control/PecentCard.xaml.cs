using System;
using System.Windows.Controls;

namespace AppStore.Control
{
    /// <summary>
    /// CPU usage card. Placeholder: lands with issue #9.
    /// </summary>
    public partial class PecentCard : UserControl
    {
        public void SetThePecent(int pecent)
        {
            throw new NotImplementedException("PecentCard.SetThePecent: issue #9");
        }
    }
}

using System;
using System.Windows.Controls;

namespace AppStore.Control
{
    /// <summary>
    /// Battery gauge. Placeholder: lands with issue #9.
    /// </summary>
    public partial class PecentPowser : UserControl
    {
        public void SetThePecent(int pecent)
        {
            throw new NotImplementedException("PecentPowser.SetThePecent: issue #9");
        }
    }
}

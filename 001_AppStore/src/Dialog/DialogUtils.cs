/*
 * Builds a TipWindow from the arguments, shows it modally over owner and returns true only when
 * ShowDialog returns true. swiftBtns sets OkBtnIsCancel, which swaps the button that gives true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AppStore.Dialog
{
    class DialogUtils
    {
        public static bool ShowTipDialog(Window owner, string title, string tip = "提示",
            string okStr = "确定", string cancelStr = "", string info = "", bool swiftBtns = false)
        {
            return new TipWindow() {
                Owner = owner, TitleStr = title, TipStr = tip, InfoStr = info, OkStr = okStr, CancelStr = cancelStr, OkBtnIsCancel = swiftBtns
            }.ShowDialog() == true;
        }
                
    }
}

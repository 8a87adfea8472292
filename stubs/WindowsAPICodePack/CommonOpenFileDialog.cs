// Stand-in for Microsoft.WindowsAPICodePack.Dialogs (not served): the folder picker the AppStore's
// settings page calls (always as a folder picker), doing the real work with WPF's own folder dialog.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog
    {
        public object InitialDirectoryShellContainer { get; set; }

        public string InitialDirectory { get; set; }

        public bool IsFolderPicker { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            var dialog = new OpenFolderDialog { InitialDirectory = InitialDirectory };
            bool? ok = dialog.ShowDialog();
            FileName = dialog.FolderName;
            return ok == true ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }
    }
}

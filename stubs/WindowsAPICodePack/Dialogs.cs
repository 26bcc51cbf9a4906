// Stand-in for the Windows API Code Pack common file dialog (Microsoft.WindowsAPICodePack.Dialogs):
// a folder or file picker over the Windows Forms dialogs, which Mono provides. Written from
// ConfigPlus's callers (its folder selection).
using System;
using System.Windows.Forms;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        None = 0,
        Ok = 1,
        Cancel = 2
    }

    /// <summary>
    /// Picks a folder (IsFolderPicker) or an existing file.
    /// </summary>
    public class CommonOpenFileDialog : IDisposable
    {
        public CommonOpenFileDialog()
        {
        }

        public CommonOpenFileDialog(string title)
        {
            Title = title;
        }

        public string Title { get; set; }

        public string InitialDirectory { get; set; }

        public bool IsFolderPicker { get; set; }

        public bool EnsurePathExists { get; set; }

        public string FileName { get; private set; }

        public CommonFileDialogResult ShowDialog()
        {
            return ShowDialog(null);
        }

        public CommonFileDialogResult ShowDialog(IWin32Window owner)
        {
            DialogResult result;
            if (IsFolderPicker)
            {
                using (var dialog = new FolderBrowserDialog { Description = Title, SelectedPath = InitialDirectory ?? string.Empty })
                {
                    result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
                    if (result == DialogResult.OK)
                        FileName = dialog.SelectedPath;
                }
            }
            else
            {
                using (var dialog = new OpenFileDialog { Title = Title, InitialDirectory = InitialDirectory ?? string.Empty, CheckPathExists = EnsurePathExists })
                {
                    result = owner == null ? dialog.ShowDialog() : dialog.ShowDialog(owner);
                    if (result == DialogResult.OK)
                        FileName = dialog.FileName;
                }
            }
            return result == DialogResult.OK ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }

        public void Dispose()
        {
        }
    }
}

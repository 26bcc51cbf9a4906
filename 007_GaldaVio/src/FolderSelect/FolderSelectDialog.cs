using System;
using System.Windows.Forms;
using Microsoft.WindowsAPICodePack.Dialogs;

namespace FolderSelect
{
    /// <summary>
    /// Lets the user pick a folder.
    /// </summary>
    public class FolderSelectDialog
    {
        public string Title { get; set; } = "Select a folder";

        public string InitialDirectory { get; set; }

        /// <summary>
        /// The chosen folder.
        /// </summary>
        public string FileName { get; private set; } = string.Empty;

        public bool ShowDialog()
        {
            return ShowDialog(IntPtr.Zero);
        }

        /// <summary>
        /// A zero handle shows the dialog without an owner window. Returns false on cancel.
        /// </summary>
        public bool ShowDialog(IntPtr hWndOwner)
        {
            using (var dialog = new CommonOpenFileDialog(Title) { IsFolderPicker = true, InitialDirectory = InitialDirectory })
            {
                var owner = hWndOwner == IntPtr.Zero ? null : new WindowWrapper(hWndOwner);
                if (dialog.ShowDialog(owner) != CommonFileDialogResult.Ok)
                    return false;
                // FileName changes only on OK, so after a cancel it still holds the previous
                // choice.
                FileName = dialog.FileName;
                return true;
            }
        }
    }
}

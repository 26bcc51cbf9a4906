/*
 * Shows a modal message box with an optional check box by building a MsgBoxExForm, setting it up
 * through an object initializer and returning its dialog result. One overload also reports the
 * check box state after the dialog closes.
 */
using System.Windows.Forms;

namespace GaldaVio
{
    public static class MsgBoxEx
    {
        public static DialogResult Show(IWin32Window owner, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1, bool showCheckBox = false, string checkBoxText = "")
        {
            var msgBoxForm = new MsgBoxExForm(text, caption, buttons, icon, defaultButton)
            {
                ShowCheckBox = showCheckBox,
                CheckBoxText = checkBoxText
            };
            // ShowDialog blocks until the form closes, and the box stays modal to the given owner
            // window.
            return msgBoxForm.ShowDialog(owner);
        }

        public static DialogResult Show(IWin32Window owner, out bool checkBoxChecked, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon = MessageBoxIcon.None, MessageBoxDefaultButton defaultButton = MessageBoxDefaultButton.Button1, bool showCheckBox = false, string checkBoxText = "")
        {
            var msgBoxForm = new MsgBoxExForm(text, caption, buttons, icon, defaultButton)
            {
                ShowCheckBox = showCheckBox,
                CheckBoxText = checkBoxText
            };
            var result = msgBoxForm.ShowDialog (owner);
            // The out value is read after ShowDialog returns, so it holds the check box state as
            // the user left it.
            checkBoxChecked = msgBoxForm.CheckBoxChecked;
            return result;
        }

        /// <summary>
        /// These are static, so one value is shared by every caller in the process.
        /// </summary>
        public static string ButtonTextAbort { get; set; }
        public static string ButtonTextOk { get; set; }
        public static string ButtonTextCancel { get; set; }
        public static string ButtonTextRetry { get; set; }
        public static string ButtonTextYes { get; set; }
        public static string ButtonTextNo { get; set; }
        public static string ButtonTextIgnore { get; set; }
    }
}

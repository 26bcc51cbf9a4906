namespace GaldaVio.ConfigPlus
{
    partial class FormMain : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Panel pnlUsbDriverWarning;
        private System.Windows.Forms.Label lblUsbDriverWarningMessage;
    }
}

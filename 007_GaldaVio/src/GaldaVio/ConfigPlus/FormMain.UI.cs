/*
 * Warns the user when the USB driver is missing or outdated, and opens vendor web pages. The
 * awaited scan result decides whether the warning panel appears and which localized message it
 * shows. The menu item and the panel's link both open the same product page.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace GaldaVio.ConfigPlus
{
    public partial class FormMain
    {
        #region USB driver awareness

        private void MnuDownloadUsbDriver_Click(object sender, EventArgs e)
        {
            OpenUsbDriverProductPage();
        }

        private void OpenUsbDriverProductPage()
        {
            GaldaVio.Common.Helper.ShellExecuteEx("https://www.vendor.example/products/usb-driver", "");
        }

        private async Task StartUsbDriverScanAsync()
        {
            var status = await UsbDriverScanner.ScanAsync();
            // Stops if the form was disposed while the scan ran, so its controls are not touched.
            // A null or UpToDate status leaves the panel hidden.
            if (IsDisposed || status is null || status == UsbDriverStatus.UpToDate) return;

            // Only NotInstalled gets the install text. Every other status that reaches here gets
            // the update text.
            lblUsbDriverWarningMessage.Text = status == UsbDriverStatus.NotInstalled
                ? Program.Localization.LoadStringResource("FormMain", "lblUsbDriverWarningMessageNotInstalled", "The GaldaVio USB driver is not installed. Please install and then restart Config+.")
                : Program.Localization.LoadStringResource("FormMain", "lblUsbDriverWarningMessageOutdated", "An older version of the GaldaVio USB driver is installed. Please update and then restart Config+.");
            // The panel is made visible only after its message is set.
            pnlUsbDriverWarning.Visible = true;
        }

        private void lnkLblUsbDriverWarningDownload_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            OpenUsbDriverProductPage();
        }

        private void mnuShowHelp_Click(object sender, EventArgs e)
        {
            GaldaVio.Common.Helper.ShellExecuteEx("https://docs.vendor.example/user-guide/en/config.html", "");
        }

        #endregion
    }
}

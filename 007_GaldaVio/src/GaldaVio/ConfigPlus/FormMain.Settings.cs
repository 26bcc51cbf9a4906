/*
 * Menu handler that, after a Yes answer, switches the device log from a manual path back to
 * protocol.csv in the log folder under Program.AppDataPath, then applies the settings to file,
 * saves them and calls the settings-changed handler.
 */
using System;
using System.IO;
using System.Resources;
using System.Windows.Forms;
using GaldaVio.Common;
using YAXLib;

namespace GaldaVio.ConfigPlus
{
  public partial class FormMain : Form
  {
    private void mnuUseDefaultLog_Click(object sender, EventArgs e)
    {
      //Restore default
      if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgDefaultLogLocation", "Do you want to revert to the default log file location?"),
        Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.No) return;
      Program.Settings.DeviceLogManualPath = false;
      Program.Settings.DeviceLogFilePath = System.IO.Path.Combine(System.IO.Path.Combine(Program.AppDataPath, "log"), "protocol.csv");

      _applySettingsToFile();
      Program.SaveSettings();
      _settingsChanged(sender, e);
    }
  }
}

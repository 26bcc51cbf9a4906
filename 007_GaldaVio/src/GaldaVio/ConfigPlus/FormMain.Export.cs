/*
 * Export handlers that write device or card memory as text hex dumps. Each builds a default file
 * name in the last export folder, or in Documents when none is stored, and writes a header line
 * naming the source with the current date and time. It then appends the output of
 * _getHexDumpString and passes the text to _exportRawDataToFile. The system and backup exports
 * read Program.SiComm.Device and describe the connection in the header, while the card export
 * dumps each memory block of the card selected in the read-cards list.
 */
using System;
using System.IO;
using System.Text;
using System.Windows.Forms;
using GaldaVio.Common;
using GaldaVio.Communication;

namespace GaldaVio.ConfigPlus
{
  public partial class FormMain : Form
  {
    /// <summary>Export raw memory (system memory).</summary>
    private void mnuConfigExportRaw_Click(object sender, EventArgs e)
    {
      // Both device exports need a communication object and a read device; without them nothing is
      // written.
      if (Program.SiComm == null || Program.SiComm.Device == null)
      {
        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."),
          Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }

      string serial = (Program.SiComm.Device != null) ? Program.SiComm.Device.SerialNumber : string.Empty;
      string firmware = (Program.SiComm.Device != null) ? Program.SiComm.Device.FirmwareVersion : string.Empty;

      string fileSystem = GaldaVio.Common.KnownFolders.GetPath(KnownFolder.Documents, false);
      if (!string.IsNullOrEmpty(Program.Settings.ExportLastPath))
        fileSystem = Program.Settings.ExportLastPath;
      // Example: serial 123 gives systemmemory_123.raw in that folder.
      fileSystem = Path.Combine(fileSystem, "systemmemory_" + serial + ".raw");

      StringBuilder sb = new StringBuilder();

      string deviceType = string.Empty;
      // With a device family the header reads "Family #Serial - Name"; without one it is the
      // description, or nothing, followed by " - Name". Example: no family, description USB and
      // name COM3 give "USB - COM3".
      if (!string.IsNullOrEmpty(Program.SiComm.DeviceConnection.DeviceFamily))
        deviceType = Program.SiComm.DeviceConnection.DeviceFamily + " #" + Program.SiComm.DeviceConnection.DeviceSerial +
        " - " + Program.SiComm.DeviceConnection.DeviceName;
      else deviceType = (!string.IsNullOrEmpty(Program.SiComm.DeviceConnection.DeviceFamily)) ? Program.SiComm.DeviceConnection.DeviceFamily : (
        (!string.IsNullOrEmpty(Program.SiComm.DeviceConnection.DeviceDescription)) ? Program.SiComm.DeviceConnection.DeviceDescription : string.Empty) +
        " - " + Program.SiComm.DeviceConnection.DeviceName;

      // {3:d} and {3:T} print the short date and long time of DateTime.Now in the current culture.
      sb.AppendLine(string.Format("System memory dump of {0}, S/N {1}, FW {2} at {3:d} {3:T}", deviceType, serial, firmware, DateTime.Now));
      sb.AppendLine();
      if (Program.SiComm.Device != null)
      {
        sb.AppendLine(_getHexDumpString(Program.SiComm.Device.CurrentSystemData, 16));
      }
      _exportRawDataToFile(fileSystem, sb.ToString());
    }

    /// <summary>Export raw memory (backup memory).</summary>
    private void btnMemoryExportRaw_Click(object sender, EventArgs e)
    {
      if (Program.SiComm == null || Program.SiComm.Device == null)
      {
        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errSelectDeviceConnection", "Please select a device connection."),
          Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }

      // The guard above ensures Device is set, so serial and firmware are read without a null
      // check.
      string serial = Program.SiComm.Device.SerialNumber;
      string firmware = Program.SiComm.Device.FirmwareVersion;

      string fileBackup = GaldaVio.Common.KnownFolders.GetPath(KnownFolder.Documents, false);
      if (!string.IsNullOrEmpty(Program.Settings.ExportLastPath))
        fileBackup = Program.Settings.ExportLastPath;
      // The default name differs from the system export only in its backupmemory_ prefix.
      fileBackup = Path.Combine(fileBackup, "backupmemory_" + serial + ".raw");

      StringBuilder sb = new StringBuilder();

      string deviceType = string.Empty;
      if (!string.IsNullOrEmpty(Program.SiComm.DeviceConnection.DeviceFamily))
        deviceType = Program.SiComm.DeviceConnection.DeviceFamily + " #" + Program.SiComm.DeviceConnection.DeviceSerial +
        " - " + Program.SiComm.DeviceConnection.DeviceName;
      else deviceType = (!string.IsNullOrEmpty(Program.SiComm.DeviceConnection.DeviceFamily)) ? Program.SiComm.DeviceConnection.DeviceFamily : (
        (!string.IsNullOrEmpty(Program.SiComm.DeviceConnection.DeviceDescription)) ? Program.SiComm.DeviceConnection.DeviceDescription : string.Empty) +
        " - " + Program.SiComm.DeviceConnection.DeviceName;

      sb.AppendLine(string.Format("Backup memory dump of {0}, S/N {1}, FW {2} at {3:d} {3:T}", deviceType, serial, firmware, DateTime.Now));
      sb.AppendLine();
      if (Program.SiComm.Device != null)
      {
        sb.AppendLine(_getHexDumpString(Program.SiComm.Device.CurrentBackupMemory, 16));
      }
      _exportRawDataToFile(fileBackup, sb.ToString());
    }

    private void mnuConfigCardReadExportCurrentRaw_Click(object sender, EventArgs e)
    {
      // A SelectedIndex below 0 means no card is selected.
      if (lstVwConfigReadCards.SelectedIndex < 0)
      {
        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgPleaseSelectCard", "Please select a card."),
          Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }
      int index = lstVwConfigReadCards.SelectedIndex;
      // An index past the end of _readCards or a null entry ends the export without a message.
      if (_readCards == null || _readCards.Count <= index || _readCards[index] == null) return;
      var card = _readCards[index];
      if (card == null)
      {
        MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgPleaseSelectCard", "Please select a card."),
                  Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
        return;
      }
      string serial = card.Siid;

      string file = GaldaVio.Common.KnownFolders.GetPath(KnownFolder.Documents, false);
      if (!string.IsNullOrEmpty(Program.Settings.ExportLastPath))
        file = Program.Settings.ExportLastPath;
      file = Path.Combine(file, "cardmemory_" + serial + ".raw");

      StringBuilder sb = new StringBuilder();

      sb.AppendLine(string.Format("Card memory dump of SIID {0} at {1:d} {1:T}", serial, DateTime.Now));
      sb.AppendLine();
      // A card without blocks gets a single placeholder line instead of a dump.
      if (card.BlockData == null || card.BlockData.Length == 0)
      {
        sb.AppendLine("(no data available)");
      }
      else
      {
        for (int i = 0; i < card.BlockData.Length; i++)
        {
          byte[] data = card.BlockData[i];
          // Each block is labelled "Block n", counted from 0; a null or empty block gets a
          // placeholder and a blank line instead of a dump.
          sb.AppendLine(string.Format("Block {0}", i));
          if (data == null || data.Length == 0)
          {
            sb.AppendLine("(no data available)");
            sb.AppendLine();
          }
          else
          {
            sb.AppendLine(_getHexDumpString(data, 16));
          }
        }
      }
      _exportRawDataToFile(file, sb.ToString());
    }

  }
}

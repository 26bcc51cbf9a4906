using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace plgSerialOut
{
    /// <summary>
    /// Configuration dialog of the plug-in: serial port, baud rate and protocol format.
    /// </summary>
    public class FormConfig : Form
    {
        private readonly ComboBox cmbDeviceName;
        private readonly ComboBox cmbBaudrate;
        private readonly ComboBox cmbProtocolFormat;

        public FormConfig(string deviceName, int baudrate, ProtocolFormat protocolFormat)
        {
            Text = "Serial port output";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 130);

            cmbDeviceName = new ComboBox { Name = "cmbDeviceName", Location = new Point(100, 12), Width = 188 };
            // The list holds only the ports present now; the saved name is set as text so that a
            // port not present still shows and is kept.
            cmbDeviceName.Items.AddRange(SerialPort.GetPortNames());
            cmbDeviceName.Text = deviceName;
            cmbBaudrate = new ComboBox { Name = "cmbBaudrate", Location = new Point(100, 40), Width = 188, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbBaudrate.Items.AddRange(new object[] { 4800, 38400 });
            // Any baud rate other than 4800 shows as 38400. The items are boxed ints, so the value
            // matches by Equals and Baudrate can cast back to int.
            cmbBaudrate.SelectedItem = baudrate == 4800 ? 4800 : 38400;
            // In the order of the enum values (AIR+ 0, compatible 1).
            cmbProtocolFormat = new ComboBox { Name = "cmbProtocolFormat", Location = new Point(100, 68), Width = 188, DropDownStyle = ComboBoxStyle.DropDownList };
            cmbProtocolFormat.Items.AddRange(new object[] { "AIR+ protocol", "Compatible protocol" });
            // Any format other than AirPlusProtocol selects the second entry.
            cmbProtocolFormat.SelectedIndex = protocolFormat == ProtocolFormat.AirPlusProtocol ? 0 : 1;

            var btnOk = new Button { Name = "btnOk", Text = "OK", DialogResult = DialogResult.OK, Location = new Point(132, 98) };
            var btnCancel = new Button { Name = "btnCancel", Text = "Cancel", DialogResult = DialogResult.Cancel, Location = new Point(213, 98) };
            Controls.AddRange(new Control[]
            {
                new Label { Name = "lblDeviceName", Text = "Serial port:", Location = new Point(12, 15), AutoSize = true },
                new Label { Name = "lblBaudrate", Text = "Baud rate:", Location = new Point(12, 43), AutoSize = true },
                new Label { Name = "lblProtocolFormat", Text = "Protocol:", Location = new Point(12, 71), AutoSize = true },
                cmbDeviceName, cmbBaudrate, cmbProtocolFormat, btnOk, btnCancel
            });
            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        /// <summary>
        /// Free text: it may be a name not in the list, or empty.
        /// </summary>
        public string DeviceName => cmbDeviceName.Text;

        /// <summary>
        /// The list is DropDownList and the constructor always selects an item, so SelectedItem is
        /// never null here.
        /// </summary>
        public int Baudrate => (int)cmbBaudrate.SelectedItem;

        public ProtocolFormat ProtocolFormat => cmbProtocolFormat.SelectedIndex == 0 ? ProtocolFormat.AirPlusProtocol : ProtocolFormat.CompatibleProtocol;
    }
}

using System;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace GaldaVio
{
    /// <summary>
    /// The programs' About box: product name, version and copyright of the running program.
    /// </summary>
    public class AboutDialog : Form
    {
        public AboutDialog()
        {
            // Falls back to this assembly because GetEntryAssembly returns null when the process
            // was not started from a managed entry point.
            var assembly = Assembly.GetEntryAssembly() ?? Assembly.GetExecutingAssembly();
            var info = FileVersionInfo.GetVersionInfo(assembly.Location);
            // The file version resource may have no product name, so the assembly name is used
            // instead.
            var product = string.IsNullOrEmpty(info.ProductName) ? assembly.GetName().Name : info.ProductName;

            Text = "About " + product;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(360, 150);

            // The version shown is the file version, or the assembly version when the file has
            // none.
            var label = new Label
            {
                Location = new Point(12, 12),
                Size = new Size(336, 90),
                Text = string.Format("{0}\nVersion {1}\n{2}", product, string.IsNullOrEmpty(info.FileVersion) ? assembly.GetName().Version.ToString() : info.FileVersion, info.LegalCopyright),
            };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Location = new Point(273, 115), Size = new Size(75, 23) };
            Controls.Add(label);
            Controls.Add(ok);
            AcceptButton = ok;
            // OK serves as both accept and cancel button, so Enter and Esc both close the box.
            CancelButton = ok;
        }
    }
}

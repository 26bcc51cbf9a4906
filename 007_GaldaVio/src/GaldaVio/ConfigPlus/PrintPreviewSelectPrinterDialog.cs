using System;
using System.Linq;
using System.Windows.Forms;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// A print preview whose print button first lets the user choose the printer. Its tool strip
    /// is the dialog's second control (Controls[1]), so callers can add buttons to it.
    /// </summary>
    public class PrintPreviewSelectPrinterDialog : PrintPreviewDialog
    {
        private readonly ToolStrip _toolStrip;

        public PrintPreviewSelectPrinterDialog()
        {
            // The base dialog's own tool bar is replaced by a tool strip with the print (select
            // printer), zoom and close buttons.
            foreach (var bar in Controls.Cast<Control>().Where(c => c is ToolBar || c is ToolStrip).ToList())
            {
                bar.Visible = false;
                Controls.Remove(bar);
            }

            _toolStrip = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, Name = "toolStripPreview" };
            var btnPrint = new ToolStripButton("Print...") { Name = "btnPrint", Image = Properties.Resources.page_setup_32px, DisplayStyle = ToolStripItemDisplayStyle.ImageAndText };
            btnPrint.Click += btnPrint_Click;
            var cmbZoom = new ToolStripComboBox { Name = "cmbZoom", DropDownStyle = ComboBoxStyle.DropDownList };
            cmbZoom.Items.AddRange(new object[] { "Auto", "50%", "100%", "200%" });
            cmbZoom.SelectedIndexChanged += (sender, e) =>
            {
                if (cmbZoom.SelectedIndex == 0)
                    PrintPreviewControl.AutoZoom = true;
                else
                    PrintPreviewControl.Zoom = double.Parse(cmbZoom.Text.TrimEnd('%')) / 100d;
            };
            var btnClose = new ToolStripButton("Close") { Name = "btnClose" };
            btnClose.Click += (sender, e) => Close();
            _toolStrip.Items.AddRange(new ToolStripItem[] { btnPrint, new ToolStripSeparator(), cmbZoom, new ToolStripSeparator(), btnClose });
            Controls.Add(_toolStrip);
            Controls.SetChildIndex(_toolStrip, 1);
            PrintPreviewControl.Dock = DockStyle.Fill;
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            if (Document == null)
                return;
            using (var printDialog = new PrintDialog { Document = Document, UseEXDialog = true, AllowSomePages = false })
            {
                if (printDialog.ShowDialog(this) != DialogResult.OK)
                    return;
                Document.PrinterSettings = printDialog.PrinterSettings;
                Document.Print();
            }
        }
    }
}

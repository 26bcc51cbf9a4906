using System;
using System.Windows.Forms;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Print preview of a list view's rows (through ListViewPrinter), with zoom and printing on a
    /// printer the user chooses.
    /// </summary>
    public class FormPrintListView : Form
    {
        #region Fields

        private readonly ListViewPrinter.ListViewPrinter _printer;
        private ToolStrip toolStripMain;
        private ToolStripButton btnPrint;
        private ToolStripButton btnPageSetup;
        private ToolStripLabel lblZoom;
        private ToolStripComboBox cmbZoom;
        private ToolStripButton btnClose;
        private PrintPreviewControl printPreview;

        #endregion Fields

        public FormPrintListView(ListView listView, string title)
        {
            InitializeComponent();
            _printer = new ListViewPrinter.ListViewPrinter
            {
                ListView = listView,
                Header = title,
                DocumentName = title,
            };
            // The preview renders the same document that is printed, so page setup changes apply
            // to both.
            printPreview.Document = _printer;
        }

        private void FormPrintListView_Load(object sender, EventArgs e)
        {
            Localization.Localization.GetLocalizationToControl(Program.Localization, this);
            Text = Program.ProductName + " - " + _printer.Header;
            // The handler is detached while the items are refilled and the first one is selected,
            // so filling the list never changes the zoom. Auto zoom is already set in the
            // designer.
            cmbZoom.SelectedIndexChanged -= cmbZoom_SelectedIndexChanged;
            cmbZoom.Items.Clear();
            cmbZoom.Items.AddRange(Program.Localization.LoadStringResource("FormPrintListView", "cmbZoom", "Auto|50%|100%|200%").Split('|'));
            cmbZoom.SelectedIndex = 0;
            cmbZoom.SelectedIndexChanged += cmbZoom_SelectedIndexChanged;
        }

        private void cmbZoom_SelectedIndexChanged(object sender, EventArgs e)
        {
            // The order must match the localized item list "Auto|50%|100%|200%", with index 0
            // meaning Auto. A translation with more than four items falls back to auto zoom.
            var zooms = new[] { 0d, 0.5d, 1d, 2d };
            if (cmbZoom.SelectedIndex <= 0 || cmbZoom.SelectedIndex >= zooms.Length)
                printPreview.AutoZoom = true;
            else
                printPreview.Zoom = zooms[cmbZoom.SelectedIndex];
        }

        private void btnPageSetup_Click(object sender, EventArgs e)
        {
            using (var dialog = new PageSetupDialog { Document = _printer, EnableMetric = true })
            {
                // The preview is redrawn only after a confirmed setup, since margins and paper
                // decide how many rows fit on a page.
                if (dialog.ShowDialog(this) == DialogResult.OK)
                    printPreview.InvalidatePreview();
            }
        }

        private void btnPrint_Click(object sender, EventArgs e)
        {
            using (var dialog = new PrintDialog { Document = _printer, UseEXDialog = true })
            {
                if (dialog.ShowDialog(this) != DialogResult.OK)
                    return;
                // Errors of the print run are shown to the user instead of leaving the click
                // handler.
                try
                {
                    _printer.Print();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "errPrintoutFailed", "Printout error occured") + ": " + ex.Message,
                        Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void InitializeComponent()
        {
            this.toolStripMain = new System.Windows.Forms.ToolStrip();
            this.btnPrint = new System.Windows.Forms.ToolStripButton();
            this.btnPageSetup = new System.Windows.Forms.ToolStripButton();
            this.lblZoom = new System.Windows.Forms.ToolStripLabel();
            this.cmbZoom = new System.Windows.Forms.ToolStripComboBox();
            this.btnClose = new System.Windows.Forms.ToolStripButton();
            this.printPreview = new System.Windows.Forms.PrintPreviewControl();
            this.toolStripMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripMain
            // 
            this.toolStripMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnPrint,
            this.btnPageSetup,
            this.lblZoom,
            this.cmbZoom,
            this.btnClose});
            this.toolStripMain.Name = "toolStripMain";
            this.toolStripMain.Tag = "no_translate";
            // 
            // btnPrint
            // 
            this.btnPrint.Image = global::GaldaVio.ConfigPlus.Properties.Resources.page_setup_32px;
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Text = "Print...";
            this.btnPrint.Click += new System.EventHandler(this.btnPrint_Click);
            // 
            // btnPageSetup
            // 
            this.btnPageSetup.Name = "btnPageSetup";
            this.btnPageSetup.Text = "Page setup...";
            this.btnPageSetup.Click += new System.EventHandler(this.btnPageSetup_Click);
            // 
            // lblZoom
            // 
            this.lblZoom.Name = "lblZoom";
            this.lblZoom.Text = "Zoom:";
            // 
            // cmbZoom
            // 
            this.cmbZoom.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbZoom.Name = "cmbZoom";
            this.cmbZoom.Tag = "no_translate";
            // 
            // btnClose
            // 
            this.btnClose.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.btnClose.Name = "btnClose";
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // printPreview
            // 
            this.printPreview.AutoZoom = true;
            this.printPreview.Dock = System.Windows.Forms.DockStyle.Fill;
            this.printPreview.Name = "printPreview";
            this.printPreview.UseAntiAlias = true;
            // 
            // FormPrintListView
            // 
            this.ClientSize = new System.Drawing.Size(800, 700);
            this.Controls.Add(this.printPreview);
            this.Controls.Add(this.toolStripMain);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.Name = "FormPrintListView";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.FormPrintListView_Load);
            this.toolStripMain.ResumeLayout(false);
            this.toolStripMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

using System;
using System.IO;
using System.Windows.Forms;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Lets the user choose the course file that is loaded into a golf box. OK hands it back in
    /// FileName.
    /// </summary>
    public class FormGalneraCourseLoader : Form
    {
        #region Fields

        private Label lblFileName;
        private TextBox txtFileName;
        private Button btnBrowse;
        private Button btnOk;
        private Button btnCancel;

        #endregion Fields

        public FormGalneraCourseLoader()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The chosen course file.
        /// </summary>
        public string FileName { get; set; } = string.Empty;

        private void FormGalneraCourseLoader_Load(object sender, EventArgs e)
        {
            Localization.Localization.GetLocalizationToControl(Program.Localization, this);
            Text = Program.ProductName + " - " + Program.Localization.LoadStringResource("FormGalneraCourseLoader", "formTitle", "Load course file");
            txtFileName.Text = FileName;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            var fileName = Program.GetOpenFileName(string.Empty,
                Program.Localization.LoadStringResource("FormGalneraCourseLoader", "filterCourseFiles", "Course files (*.xml;*.csv;*.txt)|*.xml;*.csv;*.txt|All files (*.*)|*.*"),
                string.IsNullOrEmpty(txtFileName.Text) ? string.Empty : Path.GetDirectoryName(txtFileName.Text));
            if (!string.IsNullOrEmpty(fileName))
                txtFileName.Text = fileName;
        }

        /// <summary>
        /// btnOk has no DialogResult, so a failed check leaves the dialog open.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            // File.Exists is false for empty text, invalid paths and folders, so OK closes only
            // with an existing file.
            if (!File.Exists(txtFileName.Text))
            {
                MessageBox.Show(Program.Localization.LoadStringResource("FormGalneraCourseLoader", "errFileNotFound", "Please choose an existing course file."),
                    Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            FileName = txtFileName.Text;
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.lblFileName = new System.Windows.Forms.Label();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblFileName
            // 
            this.lblFileName.AutoSize = true;
            this.lblFileName.Location = new System.Drawing.Point(12, 15);
            this.lblFileName.Name = "lblFileName";
            this.lblFileName.Text = "Course file:";
            // 
            // txtFileName
            // 
            this.txtFileName.Location = new System.Drawing.Point(100, 12);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.Size = new System.Drawing.Size(360, 23);
            this.txtFileName.TabIndex = 0;
            this.txtFileName.Tag = "no_translate";
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(466, 11);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(32, 25);
            this.btnBrowse.TabIndex = 1;
            this.btnBrowse.Tag = "no_translate";
            this.btnBrowse.Text = "...";
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(304, 52);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(94, 28);
            this.btnOk.TabIndex = 2;
            this.btnOk.Text = "&OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(404, 52);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 28);
            this.btnCancel.TabIndex = 3;
            this.btnCancel.Text = "&Cancel";
            // 
            // FormGalneraCourseLoader
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(512, 92);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.lblFileName, this.txtFileName, this.btnBrowse, this.btnOk, this.btnCancel });
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormGalneraCourseLoader";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.FormGalneraCourseLoader_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

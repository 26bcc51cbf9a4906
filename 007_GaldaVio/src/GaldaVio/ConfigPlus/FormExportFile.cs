using System;
using System.IO;
using System.Windows.Forms;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Asks where an export goes: the file name, for CSV files the field separator and delimiter,
    /// and what to do once the file is written. OK hands the choices back in ExportSettings.
    /// </summary>
    public class FormExportFile : Form
    {
        #region Fields

        private Label lblFileName;
        private TextBox txtFileName;
        private Button btnBrowse;
        private Label lblFieldSeparator;
        private ComboBox cmbFieldSeparator;
        private Label lblFieldDelimiter;
        private ComboBox cmbFieldDelimiter;
        private Label lblAfterAction;
        private ComboBox cmbAfterAction;
        private Button btnOk;
        private Button btnCancel;

        #endregion Fields

        public FormExportFile()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The export's settings: shown when the form loads, updated by OK.
        /// </summary>
        public ExportSettings ExportSettings { get; set; }

        /// <summary>
        /// A null ExportSettings counts as CSV, which matches the default that Load creates.
        /// </summary>
        private bool _isCsv => ExportSettings == null || ExportSettings.Format == ExportFormat.Csv;

        private void FormExportFile_Load(object sender, EventArgs e)
        {
            // Creating the settings here means OK never finds them null.
            if (ExportSettings == null)
                ExportSettings = new ExportSettings { Format = ExportFormat.Csv };

            // The combo items must exist before SelectedIndex is set below, so the texts are
            // loaded first. The handler is removed in FormClosed; otherwise the event would keep
            // calling into the closed form.
            _uiLanguageChanged(this, EventArgs.Empty);
            Program.UiLanguageChanged += _uiLanguageChanged;

            txtFileName.Text = ExportSettings.FileName ?? string.Empty;
            cmbFieldSeparator.Text = ExportSettings.FieldSeparator ?? ";";
            cmbFieldDelimiter.Text = ExportSettings.FieldDelimiter ?? string.Empty;
            // Clamps the stored action to the item range. For example, Action 7 with 4 items
            // selects 3, and a negative value selects 0.
            cmbAfterAction.SelectedIndex = Math.Max(0, Math.Min(cmbAfterAction.Items.Count - 1, (int)ExportSettings.Action));

            lblFieldSeparator.Visible = cmbFieldSeparator.Visible = _isCsv;
            lblFieldDelimiter.Visible = cmbFieldDelimiter.Visible = _isCsv;
        }

        private void FormExportFile_FormClosed(object sender, FormClosedEventArgs e)
        {
            Program.UiLanguageChanged -= _uiLanguageChanged;
        }

        private void _uiLanguageChanged(object sender, EventArgs e)
        {
            Localization.Localization.GetLocalizationToControl(Program.Localization, this);
            Text = Program.Localization.LoadStringResource("FormExportFile", "formTitle", "Export to file");
            // Refilling the list clears the selection, so the index is saved and restored. On the
            // first call it is -1 and becomes 0.
            var selected = cmbAfterAction.SelectedIndex;
            cmbAfterAction.Items.Clear();
            // The item order must match the ExportAfterAction values, because OK casts the
            // selected index straight to that type.
            cmbAfterAction.Items.AddRange(new object[]
            {
                Program.Localization.LoadStringResource("FormExportFile", "msgAfterActionNone", "Do nothing"),
                Program.Localization.LoadStringResource("FormExportFile", "msgAfterActionOpenFile", "Open the file"),
                Program.Localization.LoadStringResource("FormExportFile", "msgAfterActionOpenPath", "Open the folder"),
                Program.Localization.LoadStringResource("FormExportFile", "msgAfterActionAsk", "Tell me that the file was written"),
            });
            cmbAfterAction.SelectedIndex = selected >= 0 ? selected : 0;
        }

        private void btnBrowse_Click(object sender, EventArgs e)
        {
            var filter = _isCsv
                ? Program.Localization.LoadStringResource("FormExportFile", "filterCsv", "CSV files (*.csv)|*.csv|All files (*.*)|*.*")
                : Program.Localization.LoadStringResource("FormExportFile", "filterRaw", "Text files (*.txt;*.raw)|*.txt;*.raw|All files (*.*)|*.*");
            // An empty result means the user cancelled, and the typed name is kept.
            var fileName = Program.GetSaveFileName(string.Empty, filter, txtFileName.Text);
            if (!string.IsNullOrEmpty(fileName))
                txtFileName.Text = fileName;
        }

        /// <summary>
        /// btnOk has no DialogResult, so when a check fails the form stays open.
        /// </summary>
        private void btnOk_Click(object sender, EventArgs e)
        {
            var fileName = txtFileName.Text.Trim();
            // Rejects empty names, invalid path characters, and paths with no file part, such as
            // one ending in a separator.
            if (string.IsNullOrEmpty(fileName) || fileName.IndexOfAny(Path.GetInvalidPathChars()) >= 0
                || string.IsNullOrEmpty(Path.GetFileName(fileName)))
            {
                MessageBox.Show(Program.Localization.LoadStringResource("FormExportFile", "errInvalidFileName", "Please enter a valid file name."),
                    Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Only the separator is required. The delimiter may stay empty.
            if (_isCsv && string.IsNullOrEmpty(cmbFieldSeparator.Text))
            {
                MessageBox.Show(Program.Localization.LoadStringResource("FormExportFile", "errNoFieldSeparator", "Please enter a field separator."),
                    Program.ProductName, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Button2 makes No the default answer. Declining returns to the form.
            if (File.Exists(fileName) && MessageBox.Show(
                    Program.Localization.LoadStringResource("FormExportFile", "msgOverwriteFile", "The file {0} exists already. Do you want to replace it?", fileName),
                    Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }

            ExportSettings.FileName = fileName;
            // Separator and delimiter are stored only for CSV, so other formats keep their earlier
            // values.
            if (_isCsv)
            {
                ExportSettings.FieldSeparator = cmbFieldSeparator.Text;
                ExportSettings.FieldDelimiter = cmbFieldDelimiter.Text;
            }
            // Max guards against the -1 of an empty selection.
            ExportSettings.Action = (ExportAfterAction)Math.Max(0, cmbAfterAction.SelectedIndex);
            DialogResult = DialogResult.OK;
            Close();
        }

        private void InitializeComponent()
        {
            this.lblFileName = new System.Windows.Forms.Label();
            this.txtFileName = new System.Windows.Forms.TextBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.lblFieldSeparator = new System.Windows.Forms.Label();
            this.cmbFieldSeparator = new System.Windows.Forms.ComboBox();
            this.lblFieldDelimiter = new System.Windows.Forms.Label();
            this.cmbFieldDelimiter = new System.Windows.Forms.ComboBox();
            this.lblAfterAction = new System.Windows.Forms.Label();
            this.cmbAfterAction = new System.Windows.Forms.ComboBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblFileName
            // 
            this.lblFileName.AutoSize = true;
            this.lblFileName.Location = new System.Drawing.Point(12, 15);
            this.lblFileName.Name = "lblFileName";
            this.lblFileName.Text = "File name:";
            // 
            // txtFileName
            // 
            this.txtFileName.Location = new System.Drawing.Point(130, 12);
            this.txtFileName.Name = "txtFileName";
            this.txtFileName.Size = new System.Drawing.Size(330, 23);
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
            // lblFieldSeparator
            // 
            this.lblFieldSeparator.AutoSize = true;
            this.lblFieldSeparator.Location = new System.Drawing.Point(12, 48);
            this.lblFieldSeparator.Name = "lblFieldSeparator";
            this.lblFieldSeparator.Text = "Field separator:";
            // 
            // cmbFieldSeparator
            // 
            this.cmbFieldSeparator.Items.AddRange(new object[] { ";", ",", "\t", "|" });
            this.cmbFieldSeparator.Location = new System.Drawing.Point(130, 45);
            this.cmbFieldSeparator.Name = "cmbFieldSeparator";
            this.cmbFieldSeparator.Size = new System.Drawing.Size(60, 23);
            this.cmbFieldSeparator.TabIndex = 2;
            this.cmbFieldSeparator.Tag = "no_translate";
            // 
            // lblFieldDelimiter
            // 
            this.lblFieldDelimiter.AutoSize = true;
            this.lblFieldDelimiter.Location = new System.Drawing.Point(220, 48);
            this.lblFieldDelimiter.Name = "lblFieldDelimiter";
            this.lblFieldDelimiter.Text = "Text delimiter:";
            // 
            // cmbFieldDelimiter
            // 
            this.cmbFieldDelimiter.Items.AddRange(new object[] { "", "\"", "'" });
            this.cmbFieldDelimiter.Location = new System.Drawing.Point(330, 45);
            this.cmbFieldDelimiter.Name = "cmbFieldDelimiter";
            this.cmbFieldDelimiter.Size = new System.Drawing.Size(60, 23);
            this.cmbFieldDelimiter.TabIndex = 3;
            this.cmbFieldDelimiter.Tag = "no_translate";
            // 
            // lblAfterAction
            // 
            this.lblAfterAction.AutoSize = true;
            this.lblAfterAction.Location = new System.Drawing.Point(12, 81);
            this.lblAfterAction.Name = "lblAfterAction";
            this.lblAfterAction.Text = "After export:";
            // 
            // cmbAfterAction
            // 
            this.cmbAfterAction.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAfterAction.Location = new System.Drawing.Point(130, 78);
            this.cmbAfterAction.Name = "cmbAfterAction";
            this.cmbAfterAction.Size = new System.Drawing.Size(330, 23);
            this.cmbAfterAction.TabIndex = 4;
            this.cmbAfterAction.Tag = "no_translate";
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(304, 118);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(94, 28);
            this.btnOk.TabIndex = 5;
            this.btnOk.Text = "&OK";
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(404, 118);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 28);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "&Cancel";
            // 
            // FormExportFile
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(512, 160);
            this.Controls.AddRange(new System.Windows.Forms.Control[] {
                this.lblFileName, this.txtFileName, this.btnBrowse, this.lblFieldSeparator, this.cmbFieldSeparator,
                this.lblFieldDelimiter, this.cmbFieldDelimiter, this.lblAfterAction, this.cmbAfterAction, this.btnOk, this.btnCancel });
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormExportFile";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "Export to file";
            this.Load += new System.EventHandler(this.FormExportFile_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormExportFile_FormClosed);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

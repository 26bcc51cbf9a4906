using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Writes a crash report (the exception, the program and system versions and the files that
    /// help to find the cause) to a text file and shows it to the user.
    /// </summary>
    public class CrashReporter : Form
    {
        #region Fields

        private readonly Exception _exception;
        private readonly string _crashReportFile;
        private readonly Dictionary<string, string> _relatedFiles;
        private Label lblMessage;
        private TextBox txtReport;
        private Button btnOpenFolder;
        private Button btnClose;

        #endregion Fields

        /// <summary>
        /// A null relatedFiles is treated as empty. The report file is written here in the
        /// constructor, before the form is shown.
        /// </summary>
        public CrashReporter(Exception exception, string crashReportFile, Dictionary<string, string> relatedFiles)
        {
            _exception = exception;
            _crashReportFile = crashReportFile;
            _relatedFiles = relatedFiles ?? new Dictionary<string, string>();
            InitializeComponent();
            // Report must be built before _writeReport saves it, and IsWritten must be set before
            // Load reads it.
            Report = _buildReport();
            _writeReport();
            txtReport.Text = Report;
        }

        /// <summary>
        /// The report's text.
        /// </summary>
        public string Report { get; }

        /// <summary>
        /// True when the report file was written.
        /// </summary>
        public bool IsWritten { get; private set; }

        private string _buildReport()
        {
            var text = new StringBuilder();
            text.AppendLine($"{Program.ProductName} {Program.ProductVersionString} ({Program.AssemblyName} {Program.AssemblyVersionString})");
            text.AppendLine($"Time: {DateTime.Now:yyyy-MM-dd HH:mm:ss}");
            text.AppendLine($"OS: {Environment.OSVersion}, CLR {Environment.Version}, {(Environment.Is64BitProcess ? "64" : "32")} bit");
            text.AppendLine();
            text.AppendLine("Related files:");
            // Each entry becomes one indented "key: value" line.
            foreach (var file in _relatedFiles)
                text.AppendLine($"  {file.Key}: {file.Value}");
            text.AppendLine();
            text.AppendLine("Exception:");
            // A null exception is reported as "(none)".
            text.AppendLine(_exception?.ToString() ?? "(none)");
            return text.ToString();
        }

        private void _writeReport()
        {
            try
            {
                // GetDirectoryName gives null or empty for a bare file name. CreateDirectory is
                // skipped then, and the file is written relative to the current directory.
                var directory = Path.GetDirectoryName(_crashReportFile);
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);
                File.WriteAllText(_crashReportFile, Report);
                IsWritten = true;
            }
            catch (Exception)
            {
                // The report is still shown in the dialog.
                IsWritten = false;
            }
        }

        private void CrashReporter_Load(object sender, EventArgs e)
        {
            Text = Program.ProductName;
            lblMessage.Text = IsWritten
                ? $"An unexpected error occurred. A report was written to\n{_crashReportFile}"
                : "An unexpected error occurred. The report could not be written to a file.";
            // Open folder is offered only when the file was actually written.
            btnOpenFolder.Enabled = IsWritten;
        }

        private void btnOpenFolder_Click(object sender, EventArgs e)
        {
            Common.Helper.ShellExecuteEx(Path.GetDirectoryName(_crashReportFile), "");
        }

        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.txtReport = new System.Windows.Forms.TextBox();
            this.btnOpenFolder = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblMessage
            // 
            this.lblMessage.Location = new System.Drawing.Point(12, 9);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(596, 40);
            this.lblMessage.Tag = "no_translate";
            // 
            // txtReport
            // 
            this.txtReport.Font = new System.Drawing.Font("Consolas", 9F);
            this.txtReport.Location = new System.Drawing.Point(12, 52);
            this.txtReport.Multiline = true;
            this.txtReport.Name = "txtReport";
            this.txtReport.ReadOnly = true;
            this.txtReport.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtReport.Size = new System.Drawing.Size(596, 300);
            this.txtReport.TabIndex = 2;
            this.txtReport.Tag = "no_translate";
            this.txtReport.WordWrap = false;
            // 
            // btnOpenFolder
            // 
            this.btnOpenFolder.Location = new System.Drawing.Point(12, 362);
            this.btnOpenFolder.Name = "btnOpenFolder";
            this.btnOpenFolder.Size = new System.Drawing.Size(140, 28);
            this.btnOpenFolder.TabIndex = 1;
            this.btnOpenFolder.Tag = "no_translate";
            this.btnOpenFolder.Text = "Open folder";
            this.btnOpenFolder.Click += new System.EventHandler(this.btnOpenFolder_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnClose.Location = new System.Drawing.Point(514, 362);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(94, 28);
            this.btnClose.TabIndex = 0;
            this.btnClose.Tag = "no_translate";
            this.btnClose.Text = "Close";
            // 
            // CrashReporter
            // 
            this.AcceptButton = this.btnClose;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(620, 402);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.lblMessage, this.txtReport, this.btnOpenFolder, this.btnClose });
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CrashReporter";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Load += new System.EventHandler(this.CrashReporter_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

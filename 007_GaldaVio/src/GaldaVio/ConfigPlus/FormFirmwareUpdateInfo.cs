using System;
using System.Text;
using System.Windows.Forms;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Shows the firmware update information that was found: the release, the firmware versions
    /// per product and the recent change log.
    /// </summary>
    public class FormFirmwareUpdateInfo : Form
    {
        #region Fields

        private readonly string _headerText;
        private Label lblHeader;
        private TextBox txtInformation;
        private Button btnOk;

        #endregion Fields

        public FormFirmwareUpdateInfo(string headerText)
        {
            _headerText = headerText;
            InitializeComponent();
        }

        private void FormFirmwareUpdateInfo_Load(object sender, EventArgs e)
        {
            Localization.Localization.GetLocalizationToControl(Program.Localization, this);
            Text = Program.ProductName + " - " + Program.Localization.LoadStringResource("FormFirmwareUpdateInfo", "formTitle", "Firmware update");
            lblHeader.Text = _headerText;
            txtInformation.Text = _getInformationText();
        }

        /// <summary>
        /// The text has a release line when FirmwareInfo exists, one line per product, and then
        /// either the change log text or its URL.
        /// </summary>
        private static string _getInformationText()
        {
            var text = new StringBuilder();
            var info = Program.FirmwareInfo;
            if (info != null)
            {
                text.AppendLine(string.Format("{0} {1} - {2}", info.Name, info.Version, Program.GetShortDateString(info.ReleaseDate, true)));
                text.AppendLine();
            }

            foreach (var product in Program.FirmwareVersions)
            {
                var latest = product.GetLatestVersion();
                // The identifier is printed as four hex digits, e.g. 42 gives 0x002A. A product
                // with no latest version shows "FW" with nothing after it.
                text.AppendLine(string.Format("{0} (0x{1:X4}): FW{2}", product.ProductType, product.ProductIdentifier,
                    latest != null ? latest.Version.ToString() : string.Empty));
            }

            // The change log text is preferred over its URL. When info is null, neither is added.
            if (!string.IsNullOrEmpty(info?.RecentChangeLog))
            {
                text.AppendLine();
                text.AppendLine(info.RecentChangeLog);
            }
            else if (!string.IsNullOrEmpty(info?.RecentChangeLogUrl))
            {
                text.AppendLine();
                text.AppendLine(info.RecentChangeLogUrl);
            }
            return text.ToString();
        }

        private void InitializeComponent()
        {
            this.lblHeader = new System.Windows.Forms.Label();
            this.txtInformation = new System.Windows.Forms.TextBox();
            this.btnOk = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblHeader
            // 
            this.lblHeader.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblHeader.Font = new System.Drawing.Font("Segoe UI", 11.25F, System.Drawing.FontStyle.Bold);
            this.lblHeader.Name = "lblHeader";
            this.lblHeader.Padding = new System.Windows.Forms.Padding(8, 8, 8, 0);
            this.lblHeader.Size = new System.Drawing.Size(520, 40);
            this.lblHeader.Tag = "no_translate";
            // 
            // txtInformation
            // 
            this.txtInformation.Location = new System.Drawing.Point(12, 46);
            this.txtInformation.Multiline = true;
            this.txtInformation.Name = "txtInformation";
            this.txtInformation.ReadOnly = true;
            this.txtInformation.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtInformation.Size = new System.Drawing.Size(496, 260);
            this.txtInformation.TabIndex = 1;
            this.txtInformation.Tag = "no_translate";
            this.txtInformation.WordWrap = false;
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(414, 316);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(94, 28);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "&OK";
            // 
            // FormFirmwareUpdateInfo
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnOk;
            this.ClientSize = new System.Drawing.Size(520, 356);
            this.Controls.Add(this.txtInformation);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.lblHeader);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormFirmwareUpdateInfo";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Load += new System.EventHandler(this.FormFirmwareUpdateInfo_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

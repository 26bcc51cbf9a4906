using System;
using System.Windows.Forms;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Shows the program's name, version and where its files are.
    /// </summary>
    public class AboutDialog : Form
    {
        #region Fields

        private PictureBox picLogo;
        private Label lblProduct;
        private Label lblVersion;
        private Label lblPaths;
        private Button btnOk;

        #endregion Fields

        public AboutDialog()
        {
            InitializeComponent();
        }

        private void AboutDialog_Load(object sender, EventArgs e)
        {
            Localization.Localization.GetLocalizationToControl(Program.Localization, this);
            Text = Program.Localization.LoadStringResource("AboutDialog", "formTitle", "About {0}", Program.ProductName);
            lblProduct.Text = Program.ProductName;
            lblVersion.Text = Program.Localization.LoadStringResource("AboutDialog", "msgVersion", "Version {0} (assembly {1})",
                Program.ProductVersionString, Program.AssemblyVersionString);
            lblPaths.Text = Program.Localization.LoadStringResource("AboutDialog", "msgPaths", "Application data: {0}\nLog files: {1}",
                Program.AppDataPath, Program.FileLog?.Path);
        }

        private void InitializeComponent()
        {
            this.picLogo = new System.Windows.Forms.PictureBox();
            this.lblProduct = new System.Windows.Forms.Label();
            this.lblVersion = new System.Windows.Forms.Label();
            this.lblPaths = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).BeginInit();
            this.SuspendLayout();
            // 
            // picLogo
            // 
            this.picLogo.Image = global::GaldaVio.ConfigPlus.Properties.Resources.si_banner_h32px;
            this.picLogo.Location = new System.Drawing.Point(12, 12);
            this.picLogo.Name = "picLogo";
            this.picLogo.Size = new System.Drawing.Size(200, 32);
            this.picLogo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            // 
            // lblProduct
            // 
            this.lblProduct.AutoSize = true;
            this.lblProduct.Font = new System.Drawing.Font("Segoe UI", 12F, System.Drawing.FontStyle.Bold);
            this.lblProduct.Location = new System.Drawing.Point(12, 56);
            this.lblProduct.Name = "lblProduct";
            this.lblProduct.Tag = "no_translate";
            // 
            // lblVersion
            // 
            this.lblVersion.AutoSize = true;
            this.lblVersion.Location = new System.Drawing.Point(12, 86);
            this.lblVersion.Name = "lblVersion";
            this.lblVersion.Tag = "no_translate";
            // 
            // lblPaths
            // 
            this.lblPaths.Location = new System.Drawing.Point(12, 112);
            this.lblPaths.Name = "lblPaths";
            this.lblPaths.Size = new System.Drawing.Size(436, 60);
            this.lblPaths.Tag = "no_translate";
            // 
            // btnOk
            // 
            this.btnOk.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOk.Location = new System.Drawing.Point(354, 180);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(94, 28);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "&OK";
            // 
            // AboutDialog
            // 
            this.AcceptButton = this.btnOk;
            this.CancelButton = this.btnOk;
            this.ClientSize = new System.Drawing.Size(460, 220);
            this.Controls.AddRange(new System.Windows.Forms.Control[] { this.picLogo, this.lblProduct, this.lblVersion, this.lblPaths, this.btnOk });
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AboutDialog";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Load += new System.EventHandler(this.AboutDialog_Load);
            ((System.ComponentModel.ISupportInitialize)(this.picLogo)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}

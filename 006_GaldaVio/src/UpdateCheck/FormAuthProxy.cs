/*
 * Dialog that collects a user name and password for a proxy server and hands them back through
 * Credentials. Credentials given to the constructor fill the text boxes on Load, OK rebuilds
 * Credentials from the boxes, and Cancel closes without touching it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;

namespace GaldaVio.UpdateCheck
{
    public class FormAuthProxy : Form
    {
        public NetworkCredential Credentials { get; private set; }

        public FormAuthProxy()
        {
            InitializeComponent();
        }

        public FormAuthProxy(NetworkCredential credentials) : this()
        {
            Credentials = credentials;
        }

        private void FormAuthProxy_Load(object sender, System.EventArgs e)
        {
            // Without given credentials the boxes are left empty.
            if (Credentials == null)
                return;

            txtUserName.Text = Credentials.UserName;
            txtPassword.Text = Credentials.Password;
        }

        private void btnOk_Click(object sender, System.EventArgs e)
        {
            // An empty user name gives null rather than a credential with a blank name, whatever
            // the password box holds.
            Credentials = string.IsNullOrEmpty(txtUserName.Text) ? null : new NetworkCredential(txtUserName.Text, txtPassword.Text);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
                components.Dispose();

            base.Dispose(disposing);
        }

        private IContainer components;
        internal Label lblProxyMessage;
        internal PictureBox picTop;
        internal Button btnCancel;
        internal Button btnOk;
        internal TextBox txtPassword;
        internal TextBox txtUserName;
        internal Label PasswordLabel;
        internal Label UsernameLabel;
        private Panel pnlBottom;

        private void InitializeComponent()
        {
            lblProxyMessage = new Label();
            btnCancel = new Button();
            btnOk = new Button();
            txtPassword = new TextBox();
            txtUserName = new TextBox();
            PasswordLabel = new Label();
            UsernameLabel = new Label();
            pnlBottom = new Panel();
            picTop = new PictureBox();
            pnlBottom.SuspendLayout();
            ((ISupportInitialize)picTop).BeginInit();
            SuspendLayout();
            // 
            // lblProxyMessage
            // 
            lblProxyMessage.BackColor = Color.Transparent;
            lblProxyMessage.Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            lblProxyMessage.Location = new Point(12, 70);
            lblProxyMessage.Name = "lblProxyMessage";
            lblProxyMessage.Size = new Size(294, 30);
            lblProxyMessage.TabIndex = 20;
            lblProxyMessage.Text = "The contacted proxy server requires authentication.\r\nPlease enter your authentication credentials.";
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnCancel.DialogResult = DialogResult.Cancel;
            btnCancel.FlatStyle = FlatStyle.System;
            btnCancel.Location = new Point(220, 6);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new Size(90, 25);
            btnCancel.TabIndex = 17;
            btnCancel.Text = "&Cancel";
            // 
            // btnOk
            // 
            btnOk.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            btnOk.DialogResult = DialogResult.OK;
            btnOk.Enabled = true;
            btnOk.FlatStyle = FlatStyle.System;
            btnOk.Location = new Point(124, 6);
            btnOk.Name = "btnOk";
            btnOk.Size = new Size(90, 25);
            btnOk.TabIndex = 16;
            btnOk.Text = "&OK";
            btnOk.Click += btnOk_Click;
            // 
            // txtPassword
            // 
            txtPassword.Location = new Point(97, 132);
            txtPassword.Name = "txtPassword";
            txtPassword.Size = new Size(209, 21);
            txtPassword.TabIndex = 13;
            txtPassword.UseSystemPasswordChar = true;
            // 
            // txtUserName
            // 
            txtUserName.Location = new Point(97, 105);
            txtUserName.Name = "txtUserName";
            txtUserName.Size = new Size(209, 21);
            txtUserName.TabIndex = 11;
            // 
            // PasswordLabel
            // 
            PasswordLabel.AutoSize = true;
            PasswordLabel.Location = new Point(12, 135);
            PasswordLabel.Name = "PasswordLabel";
            PasswordLabel.Size = new Size(57, 13);
            PasswordLabel.TabIndex = 15;
            PasswordLabel.Text = "&Password:";
            PasswordLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // UsernameLabel
            // 
            UsernameLabel.AutoSize = true;
            UsernameLabel.Location = new Point(12, 105);
            UsernameLabel.Name = "UsernameLabel";
            UsernameLabel.Size = new Size(62, 13);
            UsernameLabel.TabIndex = 12;
            UsernameLabel.Text = "&User name:";
            UsernameLabel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // pnlBottom
            // 
            pnlBottom.BackColor = SystemColors.Control;
            pnlBottom.Controls.Add(btnCancel);
            pnlBottom.Controls.Add(btnOk);
            pnlBottom.Dock = DockStyle.Bottom;
            pnlBottom.Location = new Point(0, 164);
            pnlBottom.Name = "pnlBottom";
            pnlBottom.Size = new Size(322, 38);
            pnlBottom.TabIndex = 21;
            // 
            // picTop
            // 
            picTop.BackColor = Color.LightSteelBlue;
            picTop.Dock = DockStyle.Top;
            picTop.Location = new Point(0, 0);
            picTop.Name = "picTop";
            picTop.Size = new Size(322, 60);
            picTop.SizeMode = PictureBoxSizeMode.CenterImage;
            picTop.TabIndex = 19;
            picTop.TabStop = false;
            // 
            // FormAuthProxy
            // 
            AcceptButton = btnOk;
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Window;
            ClientSize = new Size(322, 202);
            Controls.Add(lblProxyMessage);
            Controls.Add(picTop);
            Controls.Add(txtPassword);
            Controls.Add(txtUserName);
            Controls.Add(PasswordLabel);
            Controls.Add(UsernameLabel);
            Controls.Add(pnlBottom);
            Font = new Font("Tahoma", 8.25f, FontStyle.Regular, GraphicsUnit.Point, 0);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "FormAuthProxy";
            ShowIcon = false;
            ShowInTaskbar = false;
            Text = "Proxy authentication required";
            Load += FormAuthProxy_Load;
            pnlBottom.ResumeLayout(false);
            ((ISupportInitialize)picTop).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
    }
}

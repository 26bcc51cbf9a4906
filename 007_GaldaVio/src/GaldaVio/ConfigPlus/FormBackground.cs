using System.Drawing;
using System.Windows.Forms;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// A borderless, half transparent layer laid over the main window while a dialog or the
    /// progress form is shown on top of it.
    /// </summary>
    public class FormBackground : Form
    {
        public FormBackground()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // FormBackground
            // 
            this.BackColor = System.Drawing.SystemColors.ControlDark;
            this.ClientSize = new System.Drawing.Size(400, 300);
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormBackground";
            this.Opacity = 0.5D;
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Tag = "no_translate";
            this.ResumeLayout(false);
        }
    }
}

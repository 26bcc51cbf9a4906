using System;
using System.Drawing;
using System.Windows.Forms;
using BrightIdeasSoftware;
using GaldaVio.Common;

namespace GaldaVio.ConfigPlus
{
    /// <summary>
    /// Lists the device protocol entries of this session (each configuration read or write), as
    /// they are appended to the device protocol file.
    /// </summary>
    public class FormSessionLog : Form
    {
        #region Fields

        private ObjectListView lstVwSession;
        private OLVColumn hdrSessionId;
        private OLVColumn hdrSessionDate;
        private OLVColumn hdrSessionTime;
        private OLVColumn hdrSessionSerialNo;
        private OLVColumn hdrSessionProduct;
        private OLVColumn hdrSessionSoftware;
        private OLVColumn hdrSessionCodeNo;
        private OLVColumn hdrSessionMode;
        private OLVColumn hdrSessionAction;

        #endregion Fields

        public FormSessionLog()
        {
            InitializeComponent();
        }

        #region Public Methods

        /// <summary>
        /// The Program events hold this form through its handlers until they are detached here.
        /// UiLanguageChanged is not detached.
        /// </summary>
        public void Unsubscribe()
        {
            Program.DeviceProtocolWritten -= _deviceProtocolWritten;
            Program.SettingsChanged -= _settingsChanged;
        }

        public void Subscribe()
        {
            // Detaching first means repeated calls never attach a handler twice.
            Unsubscribe();
            Program.DeviceProtocolWritten += _deviceProtocolWritten;
            Program.SettingsChanged += _settingsChanged;
            _refreshList();
        }

        #endregion Public Methods

        #region Private Methods

        private void FormSessionLog_Load(object sender, EventArgs e)
        {
            // The stored location, size and window state are applied before the list's column
            // state is restored.
            _settingsChanged(sender, e);
            if (!string.IsNullOrEmpty(Program.Settings.SessionViewState))
            {
                try
                {
                    // Only a malformed Base64 string is caught. It is logged, and the list keeps
                    // its designer layout.
                    lstVwSession.RestoreState(Convert.FromBase64String(Program.Settings.SessionViewState));
                }
                catch (FormatException ex)
                {
                    Program.OnLogEvent("Failed to restore the session log view.", ex);
                }
            }
            // Attached only here, not in Subscribe, so it stays attached after Unsubscribe.
            Program.UiLanguageChanged += _uiLanguageChanged;
            _uiLanguageChanged(this, EventArgs.Empty);
            Subscribe();
        }

        private void _uiLanguageChanged(object sender, EventArgs e)
        {
            Localization.Localization.GetLocalizationToControl(Program.Localization, this);
            Text = Program.ProductName + " - " + Program.Localization.LoadStringResource("FormMain", "btnConfigShowSession", "Session log");
            // Titles are looked up by column name, with the current text as fallback. AllColumns
            // includes hidden columns, so their titles are translated too.
            foreach (var column in lstVwSession.AllColumns)
                column.Text = Program.Localization.LoadStringResource("FormSessionLog", column.Name, column.Text);
            lstVwSession.RebuildColumns();
        }

        private void _deviceProtocolWritten(object sender, DeviceProtocolWrittenEventArgs e)
        {
            _refreshList();
        }

        private void _refreshList()
        {
            // The protocol event may be raised on another thread, so the refresh is first moved
            // onto the UI thread.
            if (InvokeRequired)
            {
                BeginInvoke(new MethodInvoker(_refreshList));
                return;
            }
            // The entry is added to the list after the event, so the list is read a moment later.
            BeginInvoke(new MethodInvoker(() =>
            {
                lstVwSession.SetObjects(Program.DeviceProtocolList);
                // Scrolls to the newest entry. An empty list skips this.
                if (lstVwSession.Items.Count > 0)
                    lstVwSession.Items[lstVwSession.Items.Count - 1].EnsureVisible();
            }));
        }

        private void _settingsChanged(object sender, EventArgs e)
        {
            if (Helper.IsValidScreenLocation(Program.Settings.SessionLogLocation))
            {
                Location = Program.Settings.SessionLogLocation;
            }
            // An empty stored size keeps the designer size.
            if (!Program.Settings.SessionLogSize.IsEmpty)
            {
                Size = Program.Settings.SessionLogSize;
            }
            WindowState = Program.Settings.SessionLogIsFullScreen ? FormWindowState.Maximized : FormWindowState.Normal;
        }

        private void FormSessionLog_FormClosing(object sender, FormClosingEventArgs e)
        {
            Program.Settings.SessionLogIsFullScreen = WindowState == FormWindowState.Maximized;
            // Location and size are stored only from the normal state, so a maximized or minimized
            // window never overwrites the restore bounds.
            if (WindowState == FormWindowState.Normal)
            {
                Program.Settings.SessionLogLocation = Location;
                Program.Settings.SessionLogSize = Size;
            }
            Program.Settings.SessionViewState = Convert.ToBase64String(lstVwSession.SaveState());

            // The form is kept for the next time it is shown.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                Hide();
            }
        }

        #endregion Private Methods

        private void InitializeComponent()
        {
            this.lstVwSession = new BrightIdeasSoftware.ObjectListView();
            this.hdrSessionId = new BrightIdeasSoftware.OLVColumn();
            this.hdrSessionDate = new BrightIdeasSoftware.OLVColumn();
            this.hdrSessionTime = new BrightIdeasSoftware.OLVColumn();
            this.hdrSessionSerialNo = new BrightIdeasSoftware.OLVColumn();
            this.hdrSessionProduct = new BrightIdeasSoftware.OLVColumn();
            this.hdrSessionSoftware = new BrightIdeasSoftware.OLVColumn();
            this.hdrSessionCodeNo = new BrightIdeasSoftware.OLVColumn();
            this.hdrSessionMode = new BrightIdeasSoftware.OLVColumn();
            this.hdrSessionAction = new BrightIdeasSoftware.OLVColumn();
            this.SuspendLayout();
            // 
            // hdrSession*
            // 
            this.hdrSessionId.AspectName = "Id";
            this.hdrSessionId.Name = "hdrSessionId";
            this.hdrSessionId.Text = "#";
            this.hdrSessionId.Width = 40;
            this.hdrSessionDate.AspectName = "LogDateString";
            this.hdrSessionDate.Name = "hdrSessionDate";
            this.hdrSessionDate.Text = "Date";
            this.hdrSessionDate.Width = 90;
            this.hdrSessionTime.AspectName = "LogTimeString";
            this.hdrSessionTime.Name = "hdrSessionTime";
            this.hdrSessionTime.Text = "Time";
            this.hdrSessionTime.Width = 80;
            this.hdrSessionSerialNo.AspectName = "SerialNumber";
            this.hdrSessionSerialNo.Name = "hdrSessionSerialNo";
            this.hdrSessionSerialNo.Text = "Serial no";
            this.hdrSessionSerialNo.Width = 80;
            this.hdrSessionProduct.AspectName = "ProductName";
            this.hdrSessionProduct.Name = "hdrSessionProduct";
            this.hdrSessionProduct.Text = "Product";
            this.hdrSessionProduct.Width = 110;
            this.hdrSessionSoftware.AspectName = "FirmwareVersion";
            this.hdrSessionSoftware.Name = "hdrSessionSoftware";
            this.hdrSessionSoftware.Text = "Software";
            this.hdrSessionSoftware.Width = 70;
            this.hdrSessionCodeNo.AspectName = "CodeNumber";
            this.hdrSessionCodeNo.Name = "hdrSessionCodeNo";
            this.hdrSessionCodeNo.Text = "Code no";
            this.hdrSessionCodeNo.Width = 70;
            this.hdrSessionMode.AspectName = "OperatingMode";
            this.hdrSessionMode.Name = "hdrSessionMode";
            this.hdrSessionMode.Text = "Mode";
            this.hdrSessionMode.Width = 100;
            this.hdrSessionAction.AspectName = "Action";
            this.hdrSessionAction.Name = "hdrSessionAction";
            this.hdrSessionAction.Text = "Action";
            this.hdrSessionAction.Width = 140;
            // 
            // lstVwSession
            // 
            this.lstVwSession.AllColumns.AddRange(new BrightIdeasSoftware.OLVColumn[] {
            this.hdrSessionId, this.hdrSessionDate, this.hdrSessionTime, this.hdrSessionSerialNo, this.hdrSessionProduct,
            this.hdrSessionSoftware, this.hdrSessionCodeNo, this.hdrSessionMode, this.hdrSessionAction});
            this.lstVwSession.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.hdrSessionId, this.hdrSessionDate, this.hdrSessionTime, this.hdrSessionSerialNo, this.hdrSessionProduct,
            this.hdrSessionSoftware, this.hdrSessionCodeNo, this.hdrSessionMode, this.hdrSessionAction});
            this.lstVwSession.AlternateRowBackColor = System.Drawing.Color.Gainsboro;
            this.lstVwSession.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstVwSession.EmptyListMsg = "-";
            this.lstVwSession.FullRowSelect = true;
            this.lstVwSession.HideSelection = false;
            this.lstVwSession.MultiSelect = false;
            this.lstVwSession.Name = "lstVwSession";
            this.lstVwSession.Tag = "no_translate";
            this.lstVwSession.UseAlternatingBackColors = true;
            this.lstVwSession.View = System.Windows.Forms.View.Details;
            // 
            // FormSessionLog
            // 
            this.ClientSize = new System.Drawing.Size(800, 400);
            this.Controls.Add(this.lstVwSession);
            this.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.Name = "FormSessionLog";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Load += new System.EventHandler(this.FormSessionLog_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormSessionLog_FormClosing);
            this.ResumeLayout(false);
        }
    }
}

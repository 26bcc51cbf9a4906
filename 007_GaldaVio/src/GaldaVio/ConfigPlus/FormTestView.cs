/*
 * Shows program log events in a read-only rich text box, coloured by level and by message prefix.
 * Events can arrive on any thread through Program.LogProgramEvent. They are marshalled to the UI
 * thread, queued in _missedEventsList, and written out by _refreshTextBox at most once per
 * tmrCanRefresh period. The window's location, size, maximized state and text zoom are read from
 * Program.Settings on load and written back on closing. A user close hides the form instead of
 * disposing it. Zoom comes from the combo box, from a typed percentage, or from Ctrl+0, Ctrl+plus
 * and Ctrl+minus.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using GaldaVio.Common;

namespace GaldaVio.ConfigPlus
{
    public class FormTestView : Form
    {
        #region Fields

        /// <summary>
        /// Pending events not yet written to rtfLog. _logEvent adds to the end and _refreshTextBox
        /// removes from the front, both on the UI thread.
        /// </summary>
        private readonly List<FileLoggerEventArgs> _missedEventsList;
        private System.ComponentModel.IContainer components;
        private Timer tmrAutoClose;
        private RichTextBox rtfLog;
        private ToolStrip toolStripMain;
        private ToolStripButton btnClearView;
        private ToolStripLabel lblBanner;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnCopyHexView;
        private ToolStripButton btnClose;
        private ToolStripComboBox cmbZoom;
        private ToolStripLabel lblZoom;
        private ToolStripLabel toolStripLabel3;
        private Timer tmrCanRefresh;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripSeparator toolStripSeparator4;
        /// <summary>
        /// Throttle gate: it is false from a flush until the next tmrCanRefresh tick, so a burst of
        /// events is written in one batch instead of one flush per event.
        /// </summary>
        private bool _canRefresh = true;

        #endregion Fields

        #region Constructors

        public FormTestView()
        {
            InitializeComponent();

            _missedEventsList = new List<FileLoggerEventArgs>();
        }

        #endregion Constructors

        #region Public Methods

        public void Unsubscribe()
        {
            Program.LogProgramEvent -= _logEvent;
            Program.SettingsChanged -= _settingsChanged;
        }

        /// <summary>
        /// Removing the handlers first means repeated calls never attach them twice, because
        /// removing a handler that is not attached does nothing.
        /// </summary>
        public void Subscribe()
        {
            Unsubscribe();
            Program.LogProgramEvent += _logEvent;
            Program.SettingsChanged += _settingsChanged;
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Selecting index 2 fires cmbZoom_SelectedIndexChanged and sets zoom 1. _setTextZoom then
        /// applies the stored percentage (150 becomes 1.5). UiLanguageChanged is attached here and
        /// is not removed by Unsubscribe.
        /// </summary>
        private void FormTestView_Load(object sender, EventArgs e)
        {
            _settingsChanged(sender, e);
            Program.UiLanguageChanged += _uiLanguageChanged;
            cmbZoom.SelectedIndex = 2;
            _setTextZoom(Program.Settings.DebugWindowTextZoom / 100F);
            Subscribe();
            _uiLanguageChanged(this, new EventArgs());
        }

        private void _uiLanguageChanged(object sender, EventArgs e)
        {
            Localization.Localization.GetLocalizationToControl(Program.Localization, this);
            Text = Program.ProductName + " - " + Program.Localization.LoadStringResource("FormMain", "btnShowHexLog",
                "Test view");
            // The handler is detached while the items are refilled, so index changes during the
            // refill do not reach cmbZoom_SelectedIndexChanged and alter rtfLog.ZoomFactor.
            cmbZoom.SelectedIndexChanged -= cmbZoom_SelectedIndexChanged;
            Localization.Localization.GetLocalizationToComboBox(this.cmbZoom, Program.Localization.LoadStringResource("FormTestView", "cmbZoom", "50%|75%|100%|150%|200%"), "50%|75%|100%|150%|200%");
            cmbZoom.SelectedIndexChanged += cmbZoom_SelectedIndexChanged;
            btnCopyHexView.ToolTipText = Program.Localization.LoadStringResource("FormTestView", "btnCopyHexViewToolTip",
                "Copy to clipboard");

            btnClearView.ToolTipText = Program.Localization.LoadStringResource("FormTestView", "btnClearViewToolTip",
                "Clear test output");

            btnClose.ToolTipText = Program.Localization.LoadStringResource("FormTestView", "btnCloseToolTip",
                "Close test view");

        }

        /// <summary>
        /// Returns early while the gate is closed or nothing is queued. Otherwise it closes the
        /// gate, starts the timer whose tick reopens it, trims old lines and appends every queued
        /// event.
        /// </summary>
        private void _refreshTextBox()
        {
            if (InvokeRequired)
            {
                Invoke(new MethodInvoker(_refreshTextBox));
                return;
            }

            if (!_canRefresh || _missedEventsList?.Count < 1)
            {
                return;
            }
            _canRefresh = false;
            tmrCanRefresh.Start();

            /* remove oldest entry (90% of max) if max lines reached */
            /* this is the work around: rtfLog.AppendText does not work if there are more than MaxLength characters in the TextBox */
            /* it doesn't even scroll automatically to the bottom */
            while (rtfLog.Lines.Length > 10000)
            {
                // Trims to 9000 lines minus the queue length. Example: 10500 lines with 200 queued
                // gives lines2Remove = 10500 - 8800 = 1700, which leaves 8800 lines, so the batch
                // ends near 9000. ReadOnly is lifted only for the deletion.
                int lines2Remove = rtfLog.Lines.Length - (9000 - _missedEventsList.Count);
                rtfLog.ReadOnly = false;
                rtfLog.SelectionStart = 0;
                rtfLog.SelectionLength = rtfLog.GetFirstCharIndexFromLine(lines2Remove);
                rtfLog.SelectedText = "";
                rtfLog.ReadOnly = true;
            }

            rtfLog.SuspendLayout();
            // Drains the queue oldest first, so lines appear in arrival order.
            while (_missedEventsList.Count > 0)
            {
                var data = _missedEventsList[0];
                Color textColor;
                var bgColor = Color.Empty;

                // Error is white on dark red and Verbose is black on yellow. Other levels keep an
                // empty background and are red for an "IN  :::" prefix, blue for "OUT :::" and
                // black otherwise.
                switch (data.Level)
                {
                    case LogLevel.Error:
                        /* Forecolor = White, BackColor = Red */
                        textColor = Color.White;
                        bgColor = Color.DarkRed;
                        break;

                    case LogLevel.Verbose:
                        /* Forecolor = Black, BackColor = Yellow */
                        textColor = Color.Black;
                        bgColor = Color.Yellow;
                        break;

                    default:
                        /* Forecolor = Red; Read Hex Data from? */
                        /* Forecolor = Blue; Send Hex Data To? */
                        /* black is default, so we could initialize the color with
                         but to be clear we write this code snippet down */

                        if (data.Message.StartsWith("IN  :::"))
                        {
                            textColor = Color.Red;
                        }
                        else if (data.Message.StartsWith("OUT :::"))
                        {
                            textColor = Color.Blue;
                        }
                        else
                        {
                            textColor = Color.Black;
                        }

                        break;
                }

                // Places an empty selection at the end of the text so the colours set next apply
                // only to the appended line.
                rtfLog.SelectionLength = 0;
                rtfLog.SelectionStart = rtfLog.TextLength;
                rtfLog.SelectionColor = textColor;
                rtfLog.SelectionBackColor = bgColor;
                // The level is upper-cased and left-padded to 8 characters, so "Error" becomes
                // three spaces plus "ERROR" and the message column stays aligned.
                rtfLog.AppendText(data.TimeGeneratedString + " # " + data.Level.ToString().ToUpper().PadLeft(8) + " # " + data.Message + Environment.NewLine);
                rtfLog.SelectionColor = rtfLog.ForeColor;

                _missedEventsList.RemoveAt(0);
            }

            rtfLog.ResumeLayout();
            // Moves the view to the caret, which sits after the newest line.
            rtfLog.ScrollToCaret();
        }

        /// <summary>
        /// Invoke is synchronous, so a logging thread waits until the UI thread has queued the
        /// event. If the gate is closed, the timer is kept running so the event is flushed on the
        /// next tick.
        /// </summary>
        private void _logEvent(object sender, FileLoggerEventArgs e)
        {
            if (InvokeRequired)
            {
                Invoke(new FileLoggerEventHandler(_logEvent), sender, e);
                return;
            }

            _missedEventsList.Add(e);
            if (_canRefresh)
            {
                _refreshTextBox();
            }
            else if (!tmrCanRefresh.Enabled)
            {
                tmrCanRefresh.Start();
            }
        }

        /// <summary>
        /// The confirmation defaults to No. After clearing, zoom is set to 1 and the combo's
        /// selection is re-applied, so index 3 restores 1.5, while no selection or a typed value
        /// leaves 1.
        /// </summary>
        private void btnClearView_Click(object sender, EventArgs e)
        {
            if (MessageBox.Show(Program.Localization.LoadStringResource("FormMain", "msgClearTestOutputConfirmation",
                    "Clear test output?"), Program.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button2) != DialogResult.Yes)
            {
                return;
            }

            rtfLog.Clear();
            rtfLog.ZoomFactor = 1f;
            this.cmbZoom_SelectedIndexChanged(sender, e);
        }

        /// <summary>
        /// Runs on Load and whenever Program.SettingsChanged fires while the form is subscribed.
        /// </summary>
        private void _settingsChanged(object sender, EventArgs e)
        {
            // An off-screen stored location is ignored and the window keeps its default position.
            // The state is always applied, the size when one is stored.
            if (Helper.IsValidScreenLocation(Program.Settings.DebugLocation))
            {
                Location = Program.Settings.DebugLocation;
            }

            if (!Program.Settings.DebugWindowSize.IsEmpty)
            {
                Size = Program.Settings.DebugWindowSize;
            }
            WindowState = Program.Settings.DebugIsFullScreen
                ? FormWindowState.Maximized
                : FormWindowState.Normal;
        }

        /// <summary>
        /// The maximized flag is recorded before the window is set to Normal, so DebugLocation and
        /// DebugWindowSize hold the normal bounds rather than the maximized ones.
        /// </summary>
        private void _applySettings()
        {
            Program.Settings.DebugIsFullScreen = WindowState == FormWindowState.Maximized;
            if (WindowState != FormWindowState.Normal)
            {
                WindowState = FormWindowState.Normal;
            }

            Program.Settings.DebugLocation = Location;
            Program.Settings.DebugWindowSize = Size;
        }

        /// <summary>
        /// Zoom is stored as an integer percentage, for example 1.5 becomes 150. A user close is
        /// cancelled and the form is hidden, while other close reasons proceed. Load does not fire
        /// again when a hidden form is shown, so Subscribe must be called again to resume logging.
        /// </summary>
        private void FormTestView_FormClosing(object sender, FormClosingEventArgs e)
        {
            Unsubscribe();

            Program.Settings.DebugWindowTextZoom = (int)(rtfLog.ZoomFactor * 100F);
            _applySettings();

            if (e.CloseReason == CloseReason.UserClosing)
            {
                Hide();
                e.Cancel = true;
            }
        }

        private void btnHideForm_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void btnCopyHexView_Click(object sender, EventArgs e)
        {
            if (rtfLog.TextLength == 0)
            {
                return;
            }

            Clipboard.Clear();

            // The selection is copied if there is one, otherwise the whole log, in both RTF and
            // plain-text formats.
            var rtf = !string.IsNullOrEmpty(rtfLog.SelectedText) ? rtfLog.SelectedRtf : rtfLog.Rtf;
            var text = !string.IsNullOrEmpty(rtfLog.SelectedText) ? rtfLog.SelectedText : rtfLog.Text;

            var data = new DataObject();
            data.SetData(DataFormats.Text, text);
            data.SetData(DataFormats.Rtf, rtf);

            Clipboard.SetDataObject(data);
        }

        private void cmbZoom_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 2 and index -1 (no selection) fall to the default, 1.
            switch (cmbZoom.SelectedIndex)
            {
                case 0:
                    rtfLog.ZoomFactor = 0.5f;
                    break;

                case 1:
                    rtfLog.ZoomFactor = 0.75f;
                    break;

                case 3:
                    rtfLog.ZoomFactor = 1.5f;
                    break;

                case 4:
                    rtfLog.ZoomFactor = 2f;
                    break;

                default:
                    rtfLog.ZoomFactor = 1f;
                    break;
            }
        }

        /// <summary>
        /// Enter applies a typed whole number, for example "120" becomes "120 %" and zoom 1.2.
        /// Values outside 5 to 1000 only get reformatted, and text such as "120%" fails to parse
        /// and is ignored.
        /// </summary>
        private void cmbZoom_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode != Keys.Return)
            {
                return;
            }

            if (!int.TryParse(cmbZoom.Text, out var zoom))
            {
                return;
            }

            cmbZoom.Text = string.Format("{0} %", zoom);

            if (zoom >= 5 && zoom <= 1000)
            {
                rtfLog.ZoomFactor = zoom / 100f;
            }
        }
        /// <summary>
        /// A value outside 0.1 to 10 falls back to 1.0. The combo shows the rounded percentage, for
        /// example 1.5 shows "150%".
        /// </summary>
        private void _setTextZoom(float value)
        {
            if (value < 0.1 || value > 10)
            {
                value = 1.0F;
            }

            rtfLog.ZoomFactor = value;

            var zoom = (int)Math.Round(value * 100);
            cmbZoom.Text = string.Format("{0}%", zoom);
        }
        /// <summary>
        /// KeyPreview is on, so these keys reach the form even while rtfLog has focus. Each step is
        /// 0.1, and the rounding turns 1.0 + 0.1 into exactly 1.1.
        /// </summary>
        private void FormTestView_KeyUp(object sender, KeyEventArgs e)
        {
            if (!e.Control)
            {
                return;
            }

            var zoom = rtfLog.ZoomFactor;
            /* zoom Reset */
            if (e.KeyCode == Keys.D0 || e.KeyCode == Keys.NumPad0)
            {
                zoom = 1.0F;
            }
            /* zoom + */
            if ((e.KeyCode == Keys.Add || e.KeyCode == Keys.Oemplus))
            {
                if (rtfLog.ZoomFactor <= 10)
                {
                    zoom += 0.1F;
                }
            }
            /* zoom - */
            if ((e.KeyCode == Keys.Subtract || e.KeyCode == Keys.OemMinus))
            {
                if (rtfLog.ZoomFactor >= 0.1)
                {
                    zoom -= 0.1F;
                }
            }
            /* prevent rounding problems */
            zoom = (float)Math.Round(zoom, 1);

            _setTextZoom(zoom);
        }

        private void rtfLog_KeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// Repaints the log once a resize finishes.
        /// </summary>
        private void FormTestView_ResizeEnd(object sender, EventArgs e)
        {
            rtfLog.Invalidate();
        }

        /// <summary>
        /// The timer is one-shot per flush. The tick reopens the gate and writes out any events
        /// queued while it was closed.
        /// </summary>
        private void tmrCanRefresh_Tick(object sender, EventArgs e)
        {
            tmrCanRefresh.Stop();
            _canRefresh = true;

            if (!(_missedEventsList?.Count > 0))
            {
                return;
            }
            _refreshTextBox();
        }

        #endregion Private Methods

        #region Windows Form Designer generated code

        /// <summary>
        /// components owns both timers, so they are disposed here.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// tmrCanRefresh's 500 ms interval sets the throttle period that _refreshTextBox relies on.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormTestView));
            this.tmrAutoClose = new System.Windows.Forms.Timer(this.components);
            this.rtfLog = new System.Windows.Forms.RichTextBox();
            this.toolStripMain = new System.Windows.Forms.ToolStrip();
            this.toolStripLabel3 = new System.Windows.Forms.ToolStripLabel();
            this.lblBanner = new System.Windows.Forms.ToolStripLabel();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.lblZoom = new System.Windows.Forms.ToolStripLabel();
            this.cmbZoom = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btnCopyHexView = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnClearView = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnClose = new System.Windows.Forms.ToolStripButton();
            this.tmrCanRefresh = new System.Windows.Forms.Timer(this.components);
            this.toolStripMain.SuspendLayout();
            this.SuspendLayout();
            // 
            // rtfLog
            // 
            this.rtfLog.BackColor = System.Drawing.Color.White;
            this.rtfLog.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.rtfLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.rtfLog.Font = new System.Drawing.Font("Consolas", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.rtfLog.ForeColor = System.Drawing.SystemColors.WindowText;
            this.rtfLog.Location = new System.Drawing.Point(0, 50);
            this.rtfLog.Name = "rtfLog";
            this.rtfLog.ReadOnly = true;
            this.rtfLog.Size = new System.Drawing.Size(989, 528);
            this.rtfLog.TabIndex = 0;
            this.rtfLog.Tag = "no_translate";
            this.rtfLog.Text = "";
            this.rtfLog.WordWrap = false;
            this.rtfLog.KeyUp += new System.Windows.Forms.KeyEventHandler(this.rtfLog_KeyUp);
            // 
            // toolStripMain
            // 
            this.toolStripMain.BackColor = System.Drawing.SystemColors.Window;
            this.toolStripMain.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            this.toolStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripLabel3,
            this.lblBanner,
            this.toolStripSeparator2,
            this.lblZoom,
            this.cmbZoom,
            this.toolStripSeparator5,
            this.btnCopyHexView,
            this.toolStripSeparator4,
            this.btnClearView,
            this.toolStripSeparator3,
            this.btnClose});
            this.toolStripMain.Location = new System.Drawing.Point(0, 0);
            this.toolStripMain.Name = "toolStripMain";
            this.toolStripMain.RenderMode = System.Windows.Forms.ToolStripRenderMode.System;
            this.toolStripMain.Size = new System.Drawing.Size(989, 50);
            this.toolStripMain.TabIndex = 1;
            this.toolStripMain.Tag = "no_translate";
            // 
            // toolStripLabel3
            // 
            this.toolStripLabel3.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.toolStripLabel3.AutoSize = false;
            this.toolStripLabel3.Name = "toolStripLabel3";
            this.toolStripLabel3.Size = new System.Drawing.Size(6, 47);
            this.toolStripLabel3.Tag = "no_translate";
            // 
            // lblBanner
            // 
            this.lblBanner.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.lblBanner.Image = global::GaldaVio.ConfigPlus.Properties.Resources.si_banner_h32px;
            this.lblBanner.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.lblBanner.Name = "lblBanner";
            this.lblBanner.Size = new System.Drawing.Size(166, 47);
            this.lblBanner.Tag = "no_translate";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 50);
            // 
            // lblZoom
            // 
            this.lblZoom.BackColor = System.Drawing.Color.Transparent;
            this.lblZoom.Image = global::GaldaVio.ConfigPlus.Properties.Resources.read_32px;
            this.lblZoom.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.lblZoom.Name = "lblZoom";
            this.lblZoom.Size = new System.Drawing.Size(71, 47);
            this.lblZoom.Text = "Zoom";
            // 
            // cmbZoom
            // 
            this.cmbZoom.AutoSize = false;
            this.cmbZoom.Items.AddRange(new object[] {
            "50%",
            "75%",
            "100%",
            "150%",
            "200%"});
            this.cmbZoom.Name = "cmbZoom";
            this.cmbZoom.Size = new System.Drawing.Size(80, 23);
            this.cmbZoom.Tag = "no_translate";
            this.cmbZoom.SelectedIndexChanged += new System.EventHandler(this.cmbZoom_SelectedIndexChanged);
            this.cmbZoom.KeyUp += new System.Windows.Forms.KeyEventHandler(this.cmbZoom_KeyUp);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 50);
            // 
            // btnCopyHexView
            // 
            this.btnCopyHexView.Image = global::GaldaVio.ConfigPlus.Properties.Resources.copy_log_32px;
            this.btnCopyHexView.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnCopyHexView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopyHexView.Name = "btnCopyHexView";
            this.btnCopyHexView.Size = new System.Drawing.Size(71, 47);
            this.btnCopyHexView.Text = "Copy";
            this.btnCopyHexView.ToolTipText = "Copy to clipboard";
            this.btnCopyHexView.Click += new System.EventHandler(this.btnCopyHexView_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 50);
            // 
            // btnClearView
            // 
            this.btnClearView.Image = global::GaldaVio.ConfigPlus.Properties.Resources.clear_32px;
            this.btnClearView.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnClearView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearView.Name = "btnClearView";
            this.btnClearView.Size = new System.Drawing.Size(70, 47);
            this.btnClearView.Text = "Clear";
            this.btnClearView.ToolTipText = "Clear test output";
            this.btnClearView.Click += new System.EventHandler(this.btnClearView_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 50);
            // 
            // btnClose
            // 
            this.btnClose.Image = global::GaldaVio.ConfigPlus.Properties.Resources.close_32px;
            this.btnClose.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.btnClose.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(72, 47);
            this.btnClose.Text = "Close";
            this.btnClose.ToolTipText = "Close test view";
            this.btnClose.Click += new System.EventHandler(this.btnHideForm_Click);
            // 
            // tmrCanRefresh
            // 
            this.tmrCanRefresh.Interval = 500;
            this.tmrCanRefresh.Tick += new System.EventHandler(this.tmrCanRefresh_Tick);
            // 
            // FormTestView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(989, 578);
            this.Controls.Add(this.rtfLog);
            this.Controls.Add(this.toolStripMain);
            this.DoubleBuffered = true;
            this.Font = new System.Drawing.Font("Segoe UI", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(650, 356);
            this.Name = "FormTestView";
            this.Tag = "no_translate";
            this.Text = "Test view";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.FormTestView_FormClosing);
            this.Load += new System.EventHandler(this.FormTestView_Load);
            this.ResizeEnd += new System.EventHandler(this.FormTestView_ResizeEnd);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.FormTestView_KeyUp);
            this.toolStripMain.ResumeLayout(false);
            this.toolStripMain.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Windows Form Designer generated code
    }
}

/*
 * Base for a read-only text box with a browse button and a clear button beside it; a subclass
 * supplies the browsing and the clearing. Clicking the box, pressing F4 in it or clicking the
 * browse button all go through StartBrowsePrivate, which ignores requests within 200 ms of the
 * last FinishedBrowse call. The clear button calls the subclass's DoClear(true). Subclasses show a
 * result through SetTextBoxValue, which can fire the change delegate.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GaldaVio.Base;

namespace GaldaVio.WinBase {
    public abstract class TextBoxBrowse : Control {
        public delegate void ChangeValueDelegate();
        const int ButtonWidth = 23;
        const int ButtonHeight = 23;
        const int BrowsePanelSuggestedHeight = 200;
        System.Windows.Forms.TextBox textBoxControl;
        SiButton browseButtonControl;
        SiButton clearButtonControl;
        bool clearButtonEnabled = false;
        ChangeValueDelegate changeDelegate;
        private bool enabled = true;
        private bool required = true;
        /// <summary>
        /// FinishedBrowse sets this. MinValue lets the first browse through.
        /// </summary>
        DateTime lastBrowseFinished = DateTime.MinValue;

        public TextBoxBrowse(LayoutBase layoutBase)
            : base(layoutBase) {
            textBoxControl = new System.Windows.Forms.TextBox();
            textBoxControl.BorderStyle = BorderStyle.FixedSingle;
            textBoxControl.BackColor = WinApplication.BackColourEnabled;
            textBoxControl.ForeColor = WinApplication.ForeColourEnabled;
            textBoxControl.Click += textBoxControl_Click;
            textBoxControl.KeyDown += textBoxControl_KeyDown;
            textBoxControl.ReadOnly = true;
            AddWinFormsControl(textBoxControl);

            browseButtonControl = new SiButton();
            browseButtonControl.TabStop = false;
            browseButtonControl.Image = System.Drawing.Image.FromStream(GaldaVio.Base.Application.GetResourceStream("Down.png"));
            browseButtonControl.Click += browseButtonControl_Click;
            AddWinFormsControl(browseButtonControl);

            clearButtonControl = new SiButton();
            clearButtonControl.Enabled = clearButtonEnabled;
            clearButtonControl.TabStop = false;
            clearButtonControl.Image = System.Drawing.Image.FromStream(GaldaVio.Base.Application.GetResourceStream("Clear.gif"));
            clearButtonControl.Click += clearButtonControl_Click;
            AddWinFormsControl(clearButtonControl);
        }

        /// <summary>
        /// Clicks and keys in the text box count only while the browse button is enabled, so a
        /// disabled control cannot start a browse.
        /// </summary>
        void textBoxControl_Click(object sender, EventArgs e) {
            if(browseButtonControl.Enabled) {
                StartBrowsePrivate();
            }
        }

        void textBoxControl_KeyDown(object sender, KeyEventArgs e) {
            if(browseButtonControl.Enabled) {
                TextBoxKeyDown(e);
            }
        }

        /// <summary>
        /// Only a plain F4 with no modifier keys starts a browse and marks the key handled.
        /// Overrides can handle other keys.
        /// </summary>
        protected virtual void TextBoxKeyDown(KeyEventArgs e) {
            if(!e.Shift && !e.Control && !e.Alt && e.KeyCode == Keys.F4) {
                StartBrowsePrivate();
                e.Handled = true;
            }
        }

        void browseButtonControl_Click(object sender, EventArgs e) {
            StartBrowsePrivate();
        }

        void clearButtonControl_Click(object sender, EventArgs e) {
            DoClear(true);
        }

        /// <summary>
        /// Requests that arrive within 200 ms of the last FinishedBrowse call are dropped. The gate
        /// applies only once a subclass has called FinishedBrowse.
        /// </summary>
        void StartBrowsePrivate() {
            if(DateTime.Now - lastBrowseFinished > TimeSpan.FromMilliseconds(200)) {
                StartBrowse();
            }
        }

        protected void FinishedBrowse() {
            lastBrowseFinished = DateTime.Now;
        }

        /// <summary>
        /// Puts the clear button at the right edge and the browse button 2 pixels to its left, both
        /// 23 by 23 and 1 pixel above the top. The text box gets the remaining width, so bounds 300
        /// wide give a box 252 wide. Always reports a height of 15.
        /// </summary>
        protected override int Resize(Rectangle bounds) {
            clearButtonControl.Size = new Size(ButtonWidth, ButtonHeight);
            clearButtonControl.Location = new Point(bounds.Left + bounds.Width - ButtonWidth, bounds.Top - 1);
            browseButtonControl.Size = new Size(ButtonWidth, ButtonHeight);
            browseButtonControl.Location = new Point(bounds.Left + bounds.Width - ButtonWidth - ButtonWidth - 2, bounds.Top - 1);
            textBoxControl.Size = new Size(bounds.Width - ButtonWidth - ButtonWidth - 2, 15);
            textBoxControl.Location = new Point(bounds.Left, bounds.Top);
            return 15;
        }

        /// <summary>
        /// A screen rectangle just below the text box, 200 pixels high and spanning to the browse
        /// button's right edge, where a subclass can place a drop-down panel.
        /// </summary>
        protected Rectangle BrowsePanelBounds() {
            return new Rectangle(textBoxControl.Parent.PointToScreen(new Point(textBoxControl.Location.X, textBoxControl.Bottom)),
                new Size(browseButtonControl.Right - textBoxControl.Left, BrowsePanelSuggestedHeight));
        }

        protected abstract void StartBrowse();

        public bool Required {
            get { return required; }
            set { required = value; }
        }

        public override bool SetFocus() {
            return textBoxControl.Focus();
        }

        protected override void SetVisible(bool visible) {
            textBoxControl.Visible = visible;
            browseButtonControl.Visible = visible;
            clearButtonControl.Visible = visible;
        }

        protected override void SetEnabled(bool enabled) {
            this.enabled = enabled;
            UpdateEnabled();
        }

        /// <summary>
        /// Lets a subclass enable the clear button. The button still stays disabled while the whole
        /// control is disabled.
        /// </summary>
        protected bool ClearButtonEnabled {
            set {
                clearButtonEnabled = value;
                UpdateEnabled();
            }
        }

        void UpdateEnabled() {
            browseButtonControl.Enabled = enabled;
            clearButtonControl.Enabled = (enabled && clearButtonEnabled);
            textBoxControl.BackColor = enabled ? WinApplication.BackColourEnabled : WinApplication.BackColourDisabled;
        }

        private delegate void SetTextBoxValueDelegate(string value, bool fireChangeDelegate);

        /// <summary>
        /// Calls itself on the text box's UI thread through Invoke when needed. The change delegate
        /// fires only when fireChangeDelegate is true, a delegate is set and the containing view is
        /// not opening.
        /// </summary>
        protected void SetTextBoxValue(string value, bool fireChangeDelegate) {
            if(textBoxControl.InvokeRequired) {
                textBoxControl.Invoke(new SetTextBoxValueDelegate(SetTextBoxValue), new object[] { value, fireChangeDelegate });
            } else {
                textBoxControl.Text = value;
                if(!LayoutBase.ContainingView.IsOpening && (changeDelegate != null)) {
                    if(fireChangeDelegate) {
                        changeDelegate();
                    }
                }
            }
        }

        public ChangeValueDelegate ChangeDelegate {
            set { changeDelegate = value; }
        }

        protected virtual Color? StatusColour { get { return null; } }

        protected abstract void DoClear(bool fromClearButton);

        /// <summary>
        /// A clear that does not come from the clear button reaches the subclass with
        /// fromClearButton false, so the two cases can be told apart.
        /// </summary>
        protected sealed override void DoClear() {
            DoClear(false);
        }
    }
}

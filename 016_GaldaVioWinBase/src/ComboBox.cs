/*
 * Wraps a WinForms drop-down-list combo box as a layout control that holds typed values. Data or
 * SetDataDirect fills a ComboBoxData array that runs parallel to the visible items, and Value maps
 * between the selected index and that array. In AddBlankOption mode an empty item sits at index 0,
 * so IndexOffset shifts every lookup by one. Selection changes call ChangeDelegate except while
 * the containing view is opening. Subclasses react to the list opening through OnDropDown.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GaldaVio.WinBase {

    /// <summary>
    /// Sets what clearing selects. ClearButNoBlankOption leaves nothing selected. AddBlankOption
    /// inserts an empty first item, and clearing selects it. PickFirstOnClear selects the first
    /// real item.
    /// </summary>
    public enum ComboBoxBlankMode {
        ClearButNoBlankOption,
        AddBlankOption,
        PickFirstOnClear,
    }

    public class ComboBox<T> : Control {

        public delegate void ComboBoxChangeDelegate();

        private System.Windows.Forms.ComboBox comboControl;

        private bool required = true;
        private ComboBoxBlankMode blankMode;

        private ComboBoxChangeDelegate changeDelegate;

        /// <summary>
        /// Starts as an empty array, and the Data setter turns null into an empty array, so the
        /// Value loops can rely on it being present.
        /// </summary>
        private ComboBoxData[] data = new ComboBoxData[0];
        
        public ComboBox(LayoutBase layoutBase)
            : base(layoutBase) {
            
            comboControl = new System.Windows.Forms.ComboBox();
            comboControl.BackColor = WinApplication.BackColourEnabled;
            comboControl.ForeColor = WinApplication.ForeColourEnabled;
            comboControl.DropDownStyle = ComboBoxStyle.DropDownList;
            comboControl.SelectedValueChanged += new EventHandler(comboControl_SelectedValueChanged);
            comboControl.DropDown += new EventHandler(comboControl_DropDown);

            // Owner drawing lets DrawItem paint the no-selection state (index -1) in the control's
            // own back colour.
            comboControl.DrawMode = DrawMode.OwnerDrawFixed;
            comboControl.DrawItem += new DrawItemEventHandler(comboControl_DrawItem);

            AddWinFormsControl(comboControl);

            FinishedAddingWinFormsControls();
        }

        private void comboControl_SelectedValueChanged(object sender, EventArgs e) {
            // Skipped while the view is opening, so values loaded into the box then do not fire
            // the change handler.
            if (!LayoutBase.ContainingView.IsOpening) {
                if (changeDelegate != null) {
                    changeDelegate.Invoke();
                }
            }
        }

        private void comboControl_DropDown(object sender, EventArgs e) {
            OnDropDown();
        }

        private void comboControl_DrawItem(object sender, DrawItemEventArgs e) {
            // Index -1 is the closed box with nothing selected; it gets a plain background fill
            // and no text.
            if (e.Index == -1)
            {
                e.Graphics.FillRectangle(new SolidBrush(comboControl.BackColor), e.Bounds);
                return;
            }

            e.DrawBackground();

            TextRenderer.DrawText(e.Graphics, comboControl.Items[e.Index].ToString(), e.Font, e.Bounds, e.ForeColor, e.BackColor, TextFormatFlags.VerticalCenter);
        }

        protected override int Resize(Rectangle bounds) {
            comboControl.Left = bounds.Left;
            comboControl.Top = bounds.Top;
            comboControl.Width = bounds.Width;

            return comboControl.Height - 8;
        }

        public override bool SetFocus() {
            return comboControl.Focus();
        }

        protected override void SetVisible(bool visible) {
            comboControl.Visible = visible;
        }

        protected override void SetEnabled(bool enabled) {
            comboControl.Enabled = enabled;
            comboControl.BackColor = enabled ? WinApplication.BackColourEnabled : WinApplication.BackColourDisabled;
        }

        protected override void DoClear() {
            // Example: with AddBlankOption and items "" and "A", clearing selects index 0, the
            // blank item, so Value returns default(T). An empty list always falls to -1.
            if (comboControl.Items.Count > 0 && BlankMode != ComboBoxBlankMode.ClearButNoBlankOption) {
                comboControl.SelectedIndex = 0;
            } else {
                comboControl.SelectedIndex = -1;
            }
        }

        public bool Required {
            get { return this.required; }
            set { this.required = value; }
        }

        public ComboBoxBlankMode BlankMode {
            get { return blankMode; }
            set { blankMode = value; }
        }

        public ComboBoxChangeDelegate ChangeDelegate {
            set {
                changeDelegate = value;
            }
        }

        public ComboBoxData[] Data {
            get { return data; }
            set {
                // Every set rebuilds the items and clears the selection, so callers that want to
                // keep a choice must set Value again afterwards.
                data = value ?? new ComboBoxData[0];
                comboControl.Items.Clear();
                if (blankMode == ComboBoxBlankMode.AddBlankOption) {
                    comboControl.Items.Add(string.Empty);
                }
                foreach (ComboBoxData item in data) {
                    comboControl.Items.Add(item.Text);
                }

                this.DoClear();
            }
        }

        /// <summary>
        /// Each value gets its default text (a formatted name for enums, ToString otherwise). The
        /// list goes through the Data setter, so the selection is cleared.
        /// </summary>
        public void SetDataDirect(T[] data) {
            var newData = new System.Collections.Generic.List<ComboBoxData>();
            foreach (var datum in data) {
                newData.Add(new ComboBoxData(datum));
            }

            this.Data = newData.ToArray();
        }

        private int IndexOffset {
            get {
                // Example: with a blank item, SelectedIndex 3 maps to data[2].
                if (blankMode == ComboBoxBlankMode.AddBlankOption) {
                    return 1;
                }

                return 0;
            }
        }

        public class ComboBoxData {

            private string text;
            private T data;
            
            public ComboBoxData(T data) {
                this.data = data;

                if (data is Enum) {
                    text = Base.CommonFunctions.FormatEnumName(data.ToString());
                }
                else {
                    text = data.ToString();
                }
            }

            public ComboBoxData(string text, T data) {
                this.text = text;
                this.data = data;
            }

            public string Text {
                get {
                    // Each '&' is doubled because TextRenderer would otherwise treat it as a
                    // mnemonic prefix and hide it when drawing the item.
                    if (text != null && text.Contains("&")) {
                        return text.Replace("&", "&&");
                    }
                    else {
                        return text;
                    }
                }
            }

            public T Data {
                get {
                    return data;
                }
            }
        }

        private delegate T GetValueDelgate();

        private T GetValue() {
            // Both -1 (nothing selected) and 0 on the blank item fall below IndexOffset and yield
            // default(T).
            if (comboControl.SelectedIndex < IndexOffset) {
                return default(T);
            } else {
                return data[comboControl.SelectedIndex - IndexOffset].Data;
            }
        }
        
        public T Value {
            get {
                // Reading from another thread marshals GetValue onto the control's UI thread and
                // casts the boxed result back to T.
                if (comboControl.InvokeRequired) {
                    return (T)comboControl.Invoke(new GetValueDelgate(GetValue));
                } else {
                    return GetValue();
                }
            }
            set {
                // Deselecting first means a value not found in data leaves nothing selected. With
                // duplicate entries, the first match wins.
                comboControl.SelectedIndex = -1;
                for (int i = 0; i < data.Length; i++) {
                    // Null matches only null; otherwise the stored value's Equals decides.
                    if (data[i].Data == null && value == null || data[i].Data != null && value != null && data[i].Data.Equals(value)) {
                        comboControl.SelectedIndex = i + IndexOffset;
                        return;
                    }
                }
            }
        }

        public bool ValueSelected {
            get {
                return comboControl.SelectedIndex >= IndexOffset;
            }
        }
         
        protected internal override bool Validate() {
            // Fails only when a value is required and nothing real is selected; the blank item
            // counts as no selection.
            if (ValueSelected || !Required) {
                return true;
            } else {
                ValidationError = "Please select a value.";
                return false;
            }
        }

        /// <summary>
        /// Runs from the DropDown event before the list shows, so an override can refill the items
        /// in time.
        /// </summary>
        protected virtual void OnDropDown() {
        }
    } 

}

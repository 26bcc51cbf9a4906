/*
 * A generic control that shows a list of items as checkboxes and keeps which ones are ticked in a
 * parallel bool array. Assigning Data, directly or through SetDataDirect or RefreshData, rebuilds
 * the visible checkboxes, reusing ones made earlier, and resets the ticks. Value and ValueFlags
 * read and write the ticks by item data. UpdateScreenData copies the bool array onto the
 * checkboxes and, in the select-all styles, refreshes the summary label and the two select
 * buttons. Resize lays out the optional button row and the scrolling panel and reports the height
 * it used. Each user change ends in ValueChanged, which calls the delegate set through
 * ChangeDelegate.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using GaldaVio.Base;
using GaldaVio.Data;

namespace GaldaVio.WinBase {
    public class CheckBoxList<T> : Control {
        public delegate void CheckBoxListChangedDelegate();

        /// <summary>
        /// One item in the list: the caption shown, the value returned through Value, and whether
        /// its checkbox is greyed out. SetAllValues skips disabled items.
        /// </summary>
        public class CheckBoxListData {
            readonly string text;
            readonly T data;
            readonly bool disabled;

            /// <summary>
            /// The caption comes from the data itself: enum values go through FormatEnumName and
            /// anything else uses ToString. Items built this way are never disabled.
            /// </summary>
            public CheckBoxListData(T data) {
                this.data = data;
                if(data is Enum) {
                    text = CommonFunctions.FormatEnumName(data.ToString());
                } else {
                    text = data.ToString();
                }
            }

            public CheckBoxListData(string text, T data, bool disabled = false) {
                this.text = text;
                this.data = data;
                this.disabled = disabled;
            }

            public string Text { get { return text; } }
            public T Data { get { return data; } }
            public bool Disabled { get { return disabled; } }
        }

        /// <summary>
        /// Null-tolerant equality: two nulls match, a null and a non-null never do, and otherwise
        /// Equals decides. Used by the Value setter and by ReloadData.
        /// </summary>
        static bool DataAreEqual(T x, T y) {
            return ((x == null && y == null) || (x != null && y != null && x.Equals(y)));
        }

        private const int Margin = 5;
        private const int EachCheckBoxHeight = 20;
        private const int MaxPanelHeightCollapsed = 250;
        /// <summary>
        /// Checkboxes are only ever added, never removed. When Data shrinks, the spare ones are
        /// hidden, so checkBoxes.Count can exceed data.Length.
        /// </summary>
        private readonly List<System.Windows.Forms.CheckBox> checkBoxes = new List<System.Windows.Forms.CheckBox>();
        /// <summary>
        /// Filled only in the horizontal style, one per checkbox created, so its indexes line up
        /// with checkBoxes.
        /// </summary>
        private readonly List<ToolTip> toolTips = new List<ToolTip>();
        private CheckBoxListData[] data = new CheckBoxListData[] { };
        /// <summary>
        /// Parallel to data: selected[x] is the tick state of data[x]. A new array of matching
        /// length replaces it whenever Data is assigned.
        /// </summary>
        private bool[] selected = new bool[] { };
        private bool visible = true;
        private bool enabled = true;
        /// <summary>
        /// The tick state that SetAllValues applies when new Data arrives and when the control is
        /// cleared. It is false unless set.
        /// </summary>
        private bool clearAllValues;
        private SiButton selectAll;
        private SiButton selectNone;
        private SiButton showSelections;
        private System.Windows.Forms.Label selections;
        private Panel panel;
        private readonly CheckBoxListStyle style;
        /// <summary>
        /// Optional cap on the vertical panel height. PanelHeight applies it after the
        /// collapsed-style cap.
        /// </summary>
        private int? maxHeight = null;
        private int eachCheckBoxWidth = 150;
        private CheckBoxListChangedDelegate changeDelegate;
        public delegate CheckBoxListData[] GetDataDelegate();
        private GetDataDelegate getDataDelegate;

        /// <summary>
        /// In the select-all styles a button row is built first: select all, select none, a toggle
        /// for the panel, and a label summarising the selection. The checkbox panel is added last.
        /// FinishedAddingWinFormsControls is called before ChangePanelVisible sets the toggle image
        /// and the visibility.
        /// </summary>
        public CheckBoxList(LayoutBase layoutBase, CheckBoxListStyle style)
            : base(layoutBase) {
            this.style = style;

            if (IsSelectAll) {
                selectAll = new SiButton();
                selectAll.Image = System.Drawing.Image.FromStream(WinApplication.GetResourceStream("True.gif"));
                selectAll.ExtraToolTip = "Select All";
                selectAll.Width = 30;
                selectAll.Click += selectAll_Click;
                AddWinFormsControl(selectAll);

                selectNone = new SiButton();
                selectNone.Image = System.Drawing.Image.FromStream(WinApplication.GetResourceStream("ClearAll.png"));
                selectNone.ExtraToolTip = "Select None";
                selectNone.Width = 30;
                selectNone.Click += selectNone_Click;
                AddWinFormsControl(selectNone);

                showSelections = new SiButton();
                showSelections.Width = 30;
                showSelections.Click += showSelections_Click;
                AddWinFormsControl(showSelections);

                selections = new System.Windows.Forms.Label();
                // Matches the button height so the label sits on the same row in Resize.
                selections.Height = selectAll.Height;
                selections.AutoSize = false;
                selections.AutoEllipsis = true;
                selections.TextAlign = ContentAlignment.MiddleLeft;
                AddWinFormsControl(selections);
            }

            panel = new Panel();
            panel.AutoScroll = true;
            panel.Visible = PanelInitiallyVisible;
            // panelVisible holds the user's toggle state. UpdateVisiblity derives panel.Visible
            // from it together with the control's own visibility.
            panelVisible = PanelInitiallyVisible;
            AddWinFormsControl(panel);

            FinishedAddingWinFormsControls();

            ChangePanelVisible();
        }

        bool IsSelectAll { get { return style == CheckBoxListStyle.SelectAllExpanded || style == CheckBoxListStyle.SelectAllCollapsed; } }
        bool panelVisible;
        /// <summary>
        /// Set while UpdateScreenData writes Checked values, so that the CheckedChanged events this
        /// raises are not treated as user clicks.
        /// </summary>
        bool updatingCheckBoxes;

        /// <summary>
        /// Only the collapsed select-all style starts with its checkbox panel hidden. DoClear
        /// returns the panel to this state.
        /// </summary>
        bool PanelInitiallyVisible {
            get {
                switch(style) {
                    case CheckBoxListStyle.SelectAllCollapsed:
                        return false;
                    default:
                        return true;
                }
            }
        }

        void selectAll_Click(object sender, EventArgs e) {
            SetAllValues(true);
            ValueChanged();
        }

        void selectNone_Click(object sender, EventArgs e) {
            SetAllValues(false);
            ValueChanged();
        }

        /// <summary>
        /// Opens or shuts the panel and asks the application to resize the whole view, because the
        /// control's height changes.
        /// </summary>
        void showSelections_Click(object sender, EventArgs e) {
            panelVisible = !panelVisible;
            ChangePanelVisible();
            LayoutBase.ContainingView.Application.ResizeViewAndControls();
        }

        /// <summary>
        /// Finds the checkbox that raised the event by reference, copies its state into selected
        /// and refreshes the summary. The event is ignored while UpdateScreenData is setting
        /// checkboxes from code.
        /// </summary>
        void checkbox_CheckedChanged(object sender, EventArgs e) {
            if(!updatingCheckBoxes) {
                for(int x = 0; x < checkBoxes.Count; x++) {
                    if(sender == checkBoxes[x]) {
                        selected[x] = checkBoxes[x].Checked;
                        UpdateScreenData();
                        break;
                    }
                }
                ValueChanged();
            }
        }

        /// <summary>
        /// Places the buttons along the top edge, each 5 pixels to the right of the last. The panel
        /// goes below them with a 5 pixel gap, and the method returns the total height. When the
        /// panel is hidden only the row height counts, so a style with no row and a hidden panel
        /// returns 0.
        /// </summary>
        protected override int Resize(Rectangle bounds) {
            int height = 0;
            if(IsSelectAll) {
                selectAll.Top = bounds.Top;
                selectAll.Left = bounds.Left;

                selectNone.Top = bounds.Top;
                selectNone.Left = selectAll.Right + Margin;

                showSelections.Top = bounds.Top;
                showSelections.Left = selectNone.Right + Margin;

                selections.Top = bounds.Top;
                selections.Left = showSelections.Right + Margin;
                // The three 30-pixel buttons and three 5-pixel margins take 105 pixels, so the
                // label fills the rest of the width.
                selections.Width = bounds.Width - 105;

                height += selectAll.Height;
            }
            if(panelVisible) {
                if(height > 0) {
                    height += Margin;
                }
                
                panel.Left = bounds.Left;
                panel.Top = bounds.Top + height;
                panel.Width = bounds.Width;
                panel.Height = PanelHeight(bounds.Width);
                
                height += panel.Height;
            }

            return height;
        }

        /// <summary>
        /// Vertical styles give each item 20 pixels plus 10 spare: 30 items give 610, which the
        /// collapsed style cuts to 250 and MaxHeight then cuts further if it is set. The horizontal
        /// style is one row 24 high, plus 17 when the items' total width exceeds the available
        /// width; for example, 8 items at 150 make 1200 against a width of 1000.
        /// </summary>
        int PanelHeight(int width) {
            if(style != CheckBoxListStyle.Horizontal) {
                int height = data.Length * EachCheckBoxHeight + 10;
                if(style == CheckBoxListStyle.SelectAllCollapsed && height > MaxPanelHeightCollapsed) {
                    height = MaxPanelHeightCollapsed;
                }
                if(maxHeight.HasValue && height > maxHeight.Value) {
                    height = maxHeight.Value;
                }
                return height;
            } else {
                int minHeight = 24;
                if(data.Length * eachCheckBoxWidth > width) {
                    minHeight += 17;
                }
                return minHeight;
            }
        }

        void ValueChanged() {
            if(changeDelegate != null) {
                changeDelegate();
            }
        }

        public CheckBoxListChangedDelegate ChangeDelegate {
            set { changeDelegate = value; }
        }

        /// <summary>
        /// Focus goes to the Select All button when the row exists, otherwise to the panel.
        /// </summary>
        public override bool SetFocus() {
            if(IsSelectAll) {
                return selectAll.Focus();
            } else {
                return panel.Focus();
            }
        }

        protected internal override bool Validate() {
            return true;
        }

        /// <summary>
        /// Applies only to vertical styles, since PanelHeight fixes the horizontal height.
        /// </summary>
        public int MaxHeight {
            set {
                if(style == CheckBoxListStyle.Horizontal) {
                    throw new InvalidOperationException("Cannot set a height on a horizontal CheckBoxList.");
                }

                maxHeight = value;
            }
        }

        /// <summary>
        /// Checkbox locations and widths are fixed when the Data setter creates each checkbox, so a
        /// new width affects only checkboxes created later. PanelHeight uses the new value at once.
        /// </summary>
        public int EachCheckBoxWidth {
            set {
                if(style != CheckBoxListStyle.Horizontal) {
                    throw new InvalidOperationException("Can only set checkbox widths on a horizontal CheckBoxList.");
                }

                eachCheckBoxWidth = value;
            }
        }

        /// <summary>
        /// Disabled items keep their current tick. This does not raise the change delegate; the
        /// button handlers call ValueChanged themselves.
        /// </summary>
        public void SetAllValues(bool value) {
            for(int x = 0; x < data.Length; x++) {
                if(!data[x].Disabled) {
                    selected[x] = value;
                }
            }

            UpdateScreenData();
        }

        public bool ClearAllValues {
            set {
                clearAllValues = value;
            }
        }

        /// <summary>
        /// Scrolls the panel back to the top, applies the ClearAllValues tick state again and
        /// restores the panel to its initial open or collapsed state.
        /// </summary>
        protected override void DoClear() {
            panel.VerticalScroll.Value = 0;
            SetAllValues(clearAllValues);
            if(panelVisible != PanelInitiallyVisible) {
                panelVisible = PanelInitiallyVisible;
                ChangePanelVisible();
            }
        }

        protected override void SetVisible(bool visible) {
            this.visible = visible;
            UpdateVisiblity();
        }

        protected override void SetEnabled(bool enabled) {
            this.enabled = enabled;
            UpdateEnabled();
        }

        /// <summary>
        /// Grows the checkbox pool to at least the new count and hides the extra checkboxes. It
        /// then sets captions and enabled state, resets every tick to ClearAllValues, and asks the
        /// view to resize only when the item count changed. A null value counts as an empty list.
        /// </summary>
        public CheckBoxListData[] Data {
            get { return data; }
            set {
                int oldCount = data.Length;
                data = value ?? new CheckBoxListData[] { };
                selected = new bool[data.Length];

                while(checkBoxes.Count < data.Length) {
                    System.Windows.Forms.CheckBox checkBox = new System.Windows.Forms.CheckBox();
                    checkBox.CheckedChanged += checkbox_CheckedChanged;
                    checkBox.AutoEllipsis = false;
                    checkBox.Visible = false;
                    LayoutBase.ContainingView.Application.AddActionsToControl(checkBox);

                    // The vertical layout stacks checkboxes 20 pixels apart from a 5 pixel margin.
                    // The horizontal layout places them side by side at eachCheckBoxWidth, each 5
                    // pixels narrower than its slot.
                    if(style != CheckBoxListStyle.Horizontal) {
                        checkBox.Location = new System.Drawing.Point(Margin, Margin + checkBoxes.Count * EachCheckBoxHeight);
                        checkBox.AutoSize = true;
                    } else {
                        checkBox.Location = new System.Drawing.Point(checkBoxes.Count * eachCheckBoxWidth, 0);
                        checkBox.AutoSize = false;
                        checkBox.Width = eachCheckBoxWidth - 5;

                        // Horizontal captions may be shortened, so each gets a tooltip that shows
                        // the full text.
                        toolTips.Add(new ToolTip());
                    }

                    checkBoxes.Add(checkBox);
                    panel.Controls.Add(checkBox);
                }
                for(int x = 0; x < checkBoxes.Count; x++) {
                    checkBoxes[x].Visible = (x < data.Length);
                }
                for(int x = 0; x < data.Length; x++) { //do on seperate loop so changes in label sizes can be accounted for
                    // An ampersand would otherwise be taken as a mnemonic marker, so it is doubled
                    // to show literally.
                    string text = data[x].Text.Replace("&", "&&");
                    if(style == CheckBoxListStyle.Horizontal) {
                        toolTips[x].SetToolTip(checkBoxes[x], text);
                        // The full text goes into the tooltip first. The caption is then shortened
                        // to fit the checkbox width less 10 pixels.
                        text = WinApplication.ShortenTextToFit(checkBoxes[x].Font, checkBoxes[x].Width - 10, text);
                    }
                    checkBoxes[x].Text = text;
                    checkBoxes[x].Enabled = !data[x].Disabled;
                }

                // Since selected was just recreated, this also refreshes the checkboxes and the
                // summary through UpdateScreenData.
                SetAllValues(clearAllValues);

                if(data.Length != oldCount) {
                    LayoutBase.ContainingView.ResizeIfNeeded();
                }
            }
        }

        /// <summary>
        /// Wraps each raw value with the caption-deriving constructor and assigns the result
        /// through Data.
        /// </summary>
        public void SetDataDirect(T[] data) {
            List<CheckBoxListData> newData = new List<CheckBoxListData>();
            foreach(T t in data) {
                newData.Add(new CheckBoxListData(t));
            }
            Data = newData.ToArray();
        }
        
        /// <summary>
        /// A non-null delegate also registers ReloadData with the containing view. RefreshData
        /// calls the same delegate and replaces the list outright.
        /// </summary>
        public GetDataDelegate GetData {
            set {
                getDataDelegate = value;
                if(value != null) {
                    LayoutBase.ContainingView.AddTransactionReloadData(ReloadData);
                }
            }
        }

        public void RefreshData() {
            Data = getDataDelegate();
        }

        /// <summary>
        /// Takes the reloaded items but keeps the current ticks, which is allowed only when the new
        /// list has the same length and the same data in the same order; captions and disabled
        /// flags may differ. Any other change throws, naming the control by its Label or, failing
        /// that, by the type of T.
        /// </summary>
        void ReloadData() {
            CheckBoxListData[] reloadedData = getDataDelegate();
            bool changed  = false;
            if(reloadedData.Length != data.Length) {
                changed = true;
            } else {
                for(int x = 0; x < reloadedData.Length; x++) {
                    if(!DataAreEqual(reloadedData[x].Data, data[x].Data)) {
                        changed = true;
                        break;
                    }
                }
            }
            if(changed) {
                string label = Label;
                if(string.IsNullOrEmpty(label)) {
                    label = typeof(T).ToString();
                }
                throw new InvalidOperationException(label + " checkbox list has had its contents fundamentally changed.");
            }
            this.data = reloadedData;
        }

        public int Count { get { return data.Length; } }

        /// <summary>
        /// Returns the data of the ticked items in list order, or an empty array when none are
        /// ticked.
        /// </summary>
        public T[] Value {
            get {
                List<T> value = new List<T>();
                for(int x = 0; x < data.Length; x++) {
                    if(selected[x]) {
                        value.Add(data[x].Data);
                    }
                }
                return value.ToArray();
            }
            // Ticks each item whose data matches any element of the given array and unticks the
            // rest. It then updates the checkboxes without raising the change delegate. Values not
            // in the list are ignored.
            set {
                for(int dataPtr = 0; dataPtr < data.Length; dataPtr++) {
                    selected[dataPtr] = Array.Exists(value, findData => DataAreEqual(findData, this.data[dataPtr].Data));
                }

                UpdateScreenData();
            }
        }

        /// <summary>
        /// Treats T as an enum whose values unbox to int. Reading ORs the ticked items together, so
        /// ticked items 1 and 4 give 5. Writing ticks each item that shares at least one bit with
        /// the value, so 5 ticks items 1 and 4 but not 2.
        /// </summary>
        public T ValueFlags {
            get {
                int value = 0;
                foreach(T val in Value) {
                    value |= (int)(object)val;
                }
                return (T)(object)value;
            }
            set {
                int newValue = (int)(object)value;

                List<T> enabledValues = new List<T>(); 
                foreach(var dataVal in data) {
                    if((((int)(object)dataVal.Data) & newValue) > 0) {
                        enabledValues.Add(dataVal.Data);
                    }
                }

                Value = enabledValues.ToArray();
            }
        }

        /// <summary>
        /// Builds the summary text, for example "Selected 2/5: A, B"; the names are left out when
        /// none or all items are ticked. It then copies selected onto the checkboxes with
        /// updatingCheckBoxes set, so CheckedChanged ignores those changes, and refreshes the
        /// button states.
        /// </summary>
        private void UpdateScreenData() {
            if(IsSelectAll) {
                List<CheckBoxListData> selectedData = new List<CheckBoxListData>();
                for(int x = 0; x < this.data.Length; x++) {
                    if(selected[x]) {
                        selectedData.Add(this.data[x]);
                    }
                }

                string text = "Selected " + selectedData.Count + "/" + this.data.Length;
                if(selectedData.Count != this.data.Length && selectedData.Count > 0) {
                    text += ": " + CommonFunctions.GenericJoin(", ", selectedData.ToArray(), item => item.Text);
                }
                selections.Text = text;
            }

            updatingCheckBoxes = true;
            for(int x = 0; x < selected.Length; x++) {
                checkBoxes[x].Checked = selected[x];
            }
            updatingCheckBoxes = false;

            if(IsSelectAll) {
                UpdateEnabled();
            }
        }

        /// <summary>
        /// Switches the toggle's image and tooltip to match panelVisible, then applies visibility
        /// again.
        /// </summary>
        private void ChangePanelVisible() {
            if(IsSelectAll) {
                showSelections.Image = System.Drawing.Image.FromStream(WinApplication.GetResourceStream(panelVisible ? "ToggleUp.gif" : "ToggleDown.gif"));
                showSelections.ExtraToolTip = panelVisible ? "Hide Selections" : "Show Selections";
            }
            UpdateVisiblity();
        }

        private void UpdateVisiblity() {
            if(IsSelectAll) {
                selectAll.Visible = visible;
                selectNone.Visible = visible;
                showSelections.Visible = visible;
                selections.Visible = visible;
            }
            panel.Visible = (visible && panelVisible);
        }

        /// <summary>
        /// Select All is enabled only while some item is unticked, and Select None only while some
        /// item is ticked. Both also require the control itself to be enabled.
        /// </summary>
        private void UpdateEnabled() {
            int selectedCount = Value.Length;
            if(IsSelectAll) {
                selectAll.Enabled = (enabled && selectedCount < data.Length);
                selectNone.Enabled = (enabled && selectedCount > 0);
            }
            panel.Enabled = enabled;
        }
    }
}

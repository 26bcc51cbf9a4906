/*
 * Turns a browse text box into a drop-down list. The browse action opens a popup list box built
 * from DropDownListData entries, each pairing display text with a value. The selection is one
 * selectedIndex counted in list-box rows, which sit one above data indexes when AddBlankOption
 * adds a blank first row. IndexOffset converts between the two. Data can be set directly, from
 * plain values, or through a GetData delegate that also rechecks the contents on transaction
 * reloads. Unmodified letter, digit and arrow keys in the text box move the selection without
 * opening the popup.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GaldaVio.WinBase
{
    public class DropDownList<T> : TextBoxBrowse
    {
        private ToolStripDropDown popupControl;
        private ListBox listBoxControl;

        private static bool DataAreEqual(T x, T y)
        {
            // Null-safe equality; two nulls match.
            return (x == null && y == null) || (x != null && y != null && x.Equals(y));
        }

        public DropDownList(LayoutBase layoutBase)
            : base(layoutBase)
        {
            // AutoSize is off here and on the host, so StartBrowse sets every size by hand.
            popupControl = new ToolStripDropDown();
            popupControl.AutoSize = false;
            popupControl.Margin = Padding.Empty;
            popupControl.Padding = Padding.Empty;
            popupControl.Closed += new ToolStripDropDownClosedEventHandler(popupControl_Closed);
            layoutBase.ContainingView.Application.AddActionsToControl(popupControl);

            listBoxControl = new ListBox();
            listBoxControl.AutoSize = false;
            listBoxControl.Location = new Point(0, 0);
            listBoxControl.Click += new EventHandler(listBoxControl_Click);
            listBoxControl.KeyDown += new KeyEventHandler(listBoxControl_KeyDown);
            layoutBase.ContainingView.Application.AddActionsToControl(listBoxControl);

            ToolStripControlHost popupItem = new ToolStripControlHost(listBoxControl);
            popupItem.AutoSize = false;
            popupItem.Margin = Padding.Empty;
            popupItem.Padding = Padding.Empty;
            popupControl.Items.Add(popupItem);
            layoutBase.ContainingView.Application.AddToolStripDropDown(popupControl);

            FinishedAddingWinFormsControls();
        }

        private void popupControl_Closed(object sender, ToolStripDropDownClosedEventArgs e)
        {
            FinishedBrowse();
        }

        private void listBoxControl_Click(object sender, EventArgs e)
        {
            SelectCurrentItem();
        }

        private void listBoxControl_KeyDown(object sender, KeyEventArgs e)
        {
            switch (e.KeyCode)
            {
                case Keys.Return:
                    SelectCurrentItem();
                    e.Handled = true;
                    break;
            }
        }

        /// <summary>
        /// The list box's index is already a row index, blank row included, so it is stored
        /// unchanged. The popup is closed before the text updates, and focus returns to the text
        /// box.
        /// </summary>
        private void SelectCurrentItem()
        {
            selectedIndex = listBoxControl.SelectedIndex;
            popupControl.Close();
            DisplayValue(true);
            SetFocus();
        }

        protected override void SetVisible(bool visible)
        {
            base.SetVisible(visible);
            // Hiding the control also closes any open popup.
            if (!visible)
                popupControl.Close();
        }

        protected override void DoClear(bool fromClearButton)
        {
            popupControl.Close();
            // Without a blank row, non-empty data resets to the first item (row 0). With a blank
            // row, or with no data, the index becomes -1 and nothing is selected.
            if (Data.Length > 0 && BlankMode != DropDownListBlankMode.AddBlankOption)
                selectedIndex = 0;
            else
                selectedIndex = -1;
            DisplayValue(fromClearButton);
        }

        private DropDownListBlankMode blankMode;
        public DropDownListBlankMode BlankMode
        {
            get { return blankMode; }
            set
            {
                // BlankMode should be set before Data, because the Data setter reads it to decide
                // whether to add the blank row. The clear button is offered only when a blank row
                // exists.
                blankMode = value;
                ClearButtonEnabled = (blankMode == DropDownListBlankMode.AddBlankOption);
            }
        }

        private DropDownListData[] data = new DropDownListData[0];
        public DropDownListData[] Data
        {
            get { return data; }
            set
            {
                // Null becomes an empty array. The rows are rebuilt and the selection is reset, so
                // any earlier value is lost.
                data = value ?? new DropDownListData[0];
                listBoxControl.Items.Clear();
                if (blankMode == DropDownListBlankMode.AddBlankOption)
                    listBoxControl.Items.Add(string.Empty);
                foreach (DropDownListData displayValue in data)
                    listBoxControl.Items.Add(displayValue.Text);
                DoClear();
            }
        }

        public void SetDataDirect(T[] data)
        {
            List<DropDownListData> dataToBeSet = new List<DropDownListData>();
            // Display texts come from each value's ToString, and enum names are formatted.
            foreach (T newValue in data)
                dataToBeSet.Add(new DropDownListData(newValue));
            Data = dataToBeSet.ToArray();
        }

        private GetDataDelegate getDataDelegate;
        public GetDataDelegate GetData
        {
            set
            {
                getDataDelegate = value;
                // ReloadData is registered only for a non-null delegate. RefreshData calls the
                // delegate directly, so one must have been set.
                if (value != null)
                    LayoutBase.ContainingView.AddTransactionReloadData(ReloadData);
            }
        }

        public void RefreshData()
        {
            Data = getDataDelegate();
        }

        private void ReloadData()
        {
            // Reloads may only change texts. A different count, or any value differing at the same
            // position, throws, naming the label or else the type. When all values match, the
            // array is replaced and selectedIndex is kept.
            DropDownListData[] newData = getDataDelegate();
            bool shapeChanged = false;
            if (newData.Length != data.Length)
                shapeChanged = true;
            else
            {
                for (int i = 0; i < newData.Length; i++)
                {
                    if (!DataAreEqual(newData[i].Data, data[i].Data))
                    {
                        shapeChanged = true;
                        break;
                    }
                }
            }
            if (shapeChanged)
            {
                string name = Label;
                if (string.IsNullOrEmpty(name))
                    name = typeof(T).ToString();
                throw new InvalidOperationException(name + " drop down has had its contents fundamentally changed.");
            }
            data = newData;
        }

        protected override void TextBoxKeyDown(KeyEventArgs e)
        {
            base.TextBoxKeyDown(e);
            // Only keys the base left unhandled and pressed without Shift, Ctrl or Alt are used.
            if (!e.Handled && !e.Shift && !e.Control && !e.Alt)
            {
                if ((e.KeyCode >= Keys.A && e.KeyCode <= Keys.Z) || (e.KeyCode >= Keys.D0 && e.KeyCode <= Keys.D9))
                {
                    string characterPressed = new KeysConverter().ConvertToString(e.KeyCode);
                    bool moveToNextMatch = false;
                    // Repeating the current item's first letter cycles. The search starts after
                    // the current item and falls back to the first match. For example, with Apple,
                    // Avocado, Banana and Apple selected, "A" picks Avocado; pressing it again
                    // finds no later match and returns to Apple.
                    if (ValueSelected && data[selectedIndex - IndexOffset].Text.ToUpper().StartsWith(characterPressed))
                        moveToNextMatch = SelectFirstDataItemStartsWith(characterPressed, selectedIndex - IndexOffset + 1);
                    if (!moveToNextMatch)
                        SelectFirstDataItemStartsWith(characterPressed, 0);
                    e.Handled = true;
                }
                switch (e.KeyCode)
                {
                    case Keys.Up:
                    case Keys.Left:
                        // With a blank row, this can step back to row 0, which clears the value.
                        if (selectedIndex > 0)
                        {
                            selectedIndex--;
                            DisplayValue(true);
                        }
                        e.Handled = true;
                        break;
                    case Keys.Down:
                    case Keys.Right:
                        // The last row index is data.Length + IndexOffset - 1.
                        if (selectedIndex < data.Length + IndexOffset - 1)
                        {
                            selectedIndex++;
                            DisplayValue(true);
                        }
                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// Searches data indexes from startPtr and stores the match as a row index. Returns false
        /// without changing anything when no text starts with the character.
        /// </summary>
        private bool SelectFirstDataItemStartsWith(string characterPressed, int startPtr)
        {
            for (int i = startPtr; i < data.Length; i++)
            {
                if (data[i].Text.ToUpper().StartsWith(characterPressed))
                {
                    selectedIndex = i + IndexOffset;
                    DisplayValue(true);
                    return true;
                }
            }
            return false;
        }

        protected override void StartBrowse()
        {
            // Subclasses refresh their data here before the list box is synced to the stored row.
            // A -1 index leaves no row highlighted.
            OnDropDown();
            listBoxControl.SelectedIndex = selectedIndex;
            Rectangle allowedArea = BrowsePanelBounds();
            // Shown before the list is sized, so the list is sized with the item height it is
            // drawn with; the host is then given the list's size, which puts the list at the top
            // of the popup.
            popupControl.Show(allowedArea.Location);
            listBoxControl.Width = allowedArea.Width;
            // The list is capped to the allowed area and otherwise shrinks to fit its items. The
            // border is added, as Mono's PreferredHeight leaves it out; where it is already
            // counted, IntegralHeight takes the surplus off again.
            if (listBoxControl.PreferredHeight < allowedArea.Height)
                listBoxControl.Height = listBoxControl.PreferredHeight + listBoxControl.Height - listBoxControl.ClientSize.Height;
            else
                listBoxControl.Height = allowedArea.Height;
            popupControl.Width = allowedArea.Width;
            popupControl.Items[0].Size = listBoxControl.Size;
            popupControl.Height = listBoxControl.Height - 2;
            popupControl.Width = allowedArea.Width;
            listBoxControl.Focus();
        }

        /// <summary>
        /// Rows before the first data item: 1 with a blank row, else 0.
        /// </summary>
        private int IndexOffset
        {
            get
            {
                switch (blankMode)
                {
                    case DropDownListBlankMode.AddBlankOption: return 1;
                    default: return 0;
                }
            }
        }
        /// <summary>
        /// Counted in list-box rows; -1 means nothing selected.
        /// </summary>
        private int selectedIndex = -1;
        public T Value
        {
            get
            {
                // With no selection the getter returns default(T), such as null or false.
                if (!ValueSelected)
                    return default(T);
                return data[selectedIndex - IndexOffset].Data;
            }
            set
            {
                // The first equal item is selected. A value not in the data leaves -1 and an empty
                // text box, and the change delegate fires either way.
                selectedIndex = -1;
                for (int i = 0; i < data.Length; i++)
                {
                    if (DataAreEqual(data[i].Data, value))
                    {
                        selectedIndex = i + IndexOffset;
                        break;
                    }
                }
                DisplayValue(true);
            }
        }
        private void DisplayValue(bool fireChangeDelegate)
        {
            if (!ValueSelected)
                SetTextBoxValue(string.Empty, fireChangeDelegate);
            else
                SetTextBoxValue(data[selectedIndex - IndexOffset].Text, fireChangeDelegate);
        }

        /// <summary>
        /// True only for rows past the blank row. For example, with an offset of 1, row 0 is false
        /// and row 1 is true.
        /// </summary>
        public bool ValueSelected { get { return selectedIndex >= IndexOffset; } }

        public delegate DropDownListData[] GetDataDelegate();

        /// <summary>
        /// Called at the start of every browse, before the list is shown.
        /// </summary>
        protected virtual void OnDropDown()
        {
        }

        internal protected override bool Validate()
        {
            // An unselected list fails only when Required is set.
            if (ValueSelected || !Required)
                return true;

            ValidationError = "Please select a value.";
            return false;
        }

        /// <summary>
        /// One entry: the text shown in the list and the value it stands for.
        /// </summary>
        public class DropDownListData
        {
            private string text;
            private T data;

            public DropDownListData(T data)
            {
                this.data = data;
                if (data is Enum)
                    text = Base.CommonFunctions.FormatEnumName(data.ToString());
                else
                    text = data.ToString();
            }

            public DropDownListData(string text, T data)
            {
                this.text = text;
                this.data = data;
            }

            public string Text { get { return text; } }
            public T Data { get { return data; } }
        }
    }
}

/*
 * Provides two editors for a combined event's settings and one composite membership-type control.
 * ModifyCustomFieldsEventView and ModifyEligibilityView each keep a list of row panels. These rows
 * are built on demand and then reused: a row is hidden by setting Active to false and is never
 * disposed, and a new row is built only when no hidden row can be used. Loading copies
 * DataTableCacheGet.CombinedEvent into the rows. Save gathers the values of the active rows into
 * an array, assigns it back to the combined event and saves the event with the transaction it is
 * given. Custom field rows keep their position, so moving and removing a field copies values
 * between fixed rows, whereas each eligibility row owns a fixed number that becomes the saved
 * field's Number. MembershipTypeCustomControl stores its visible, enabled, required and name-edit
 * flags and applies them together in Configure.
 */
using System;
using System.Collections.Generic;

using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;
using GaldaVio.Constants;
using GaldaVio.Base;
using CustomFieldsConfig = GaldaVio.SiTimingBase.CustomFieldsConfig;
using EligibilityConfig = GaldaVio.SiTimingBase.EligibilityConfig;
using MembershipTypeConfig = GaldaVio.SiTimingBase.MembershipTypeConfig;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Edits CombinedEvent.CustomFields as an ordered list, where a row's position is the field's
    /// saved position.
    /// </summary>
    public class ModifyCustomFieldsEventView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCombinedEvent>, ISaveView
    {
        #region Definition
        /// <summary>
        /// Parent of every row panel and of each row's spacing label.
        /// </summary>
        private LayoutPanel controlsPanel;
        /// <summary>
        /// Rows indexed by position, and each row's fieldPtr equals its index here. Loading, Add
        /// and Remove keep the active rows as a contiguous run at the start of the list.
        /// </summary>
        private List<CustomFieldControl> controls;
        public ModifyCustomFieldsEventView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        /// <summary>
        /// Only creates the containers; rows are created later by OpenViewShowData and Add when the
        /// list runs short.
        /// </summary>
        protected override void DelayedBuild()
        {
            controlsPanel = new LayoutPanel(this, false);
            controls = new List<CustomFieldControl>();
            new Button(this) { Text = "Add", ClickDelegate = Add }.SetImage("Plus.gif");
        }

        public override string GetName()
        {
            return "Custom Fields";
        }
        #endregion

        #region Loading
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // The loop below reuses rows left over from an earlier opening of the view and builds
            // new ones only when the list is too short.
            CustomFieldsConfig.CustomFieldEvent[] customFields = DataTableCacheGet.CombinedEvent.CustomFields;
            for (int i = 0; i < customFields.Length; i++)
            {
                // The constructor appends the new row to controls, so controls[i] exists straight
                // after this line without keeping a reference.
                if (controls.Count == i)
                    new CustomFieldControl(this);
                // Active also runs ConfigureValues, but the Value setter runs it again after
                // ticking Specified Values, so the values box ends up matching the loaded data.
                controls[i].Active = true;
                controls[i].Value = customFields[i];
            }
            // Rows from a longer earlier load are hidden, not removed; for example, with 5 rows
            // and 3 fields, rows 3 and 4 are hidden.
            for (int i = customFields.Length; i < controls.Count; i++)
            {
                controls[i].Active = false;
            }
            // Runs after every Active change because each row's Move Down state depends on the
            // rows after it.
            EnableMoveDowns();
        }

        /// <summary>
        /// Refreshes every row's Move Down button, since one row's state depends on whether any
        /// later row is active.
        /// </summary>
        private void EnableMoveDowns()
        {
            foreach (CustomFieldControl control in controls)
            {
                control.EnableMoveDown();
            }
        }

        /// <summary>
        /// Moves a field by exchanging its value with a neighbour's value. The panels stay put, so
        /// labels like "Custom Field 2" stay tied to positions. For example, fieldPtr 2 with up
        /// true gives dPtr -1 and exchanges rows 2 and 1.
        /// </summary>
        private void Swap(int fieldPtr, bool up)
        {
            if (up && fieldPtr == 0)
            {
                Application.ShowError("Cannot move up any more.");
                return;
            }
            // Short-circuit evaluation means controls[fieldPtr + 1] is read only when the row is
            // not the last.
            if (!up && (fieldPtr == controls.Count - 1 || !controls[fieldPtr + 1].Active))
            {
                Application.ShowError("Cannot move down any more.");
                return;
            }
            int dPtr = up ? -1 : 1;
            // The getter builds a fresh object from the row's inputs, so this copy is unaffected
            // when the next line overwrites the row.
            CustomFieldsConfig.CustomFieldEvent value = controls[fieldPtr].Value;
            controls[fieldPtr].Value = controls[fieldPtr + dPtr].Value;
            controls[fieldPtr + dPtr].Value = value;
        }

        /// <summary>
        /// Shifts every later active value up one row, then hides the last active row. For example,
        /// with rows 0 to 3 active, removing row 1 copies row 2 into 1 and row 3 into 2, then hides
        /// row 3. Removing the last active row just hides it.
        /// </summary>
        private void Remove(int fieldPtrToRemove)
        {
            for (int i = fieldPtrToRemove; i < controls.Count; i++)
            {
                if (i < controls.Count - 1 && controls[i + 1].Active)
                {
                    controls[i].Value = controls[i + 1].Value;
                }
                else
                {
                    controls[i].Active = false;
                    break;
                }
            }
            // The row that was hidden may have been the only later active row for the one before
            // it, so Move Down states must be recomputed.
            EnableMoveDowns();
        }

        /// <summary>
        /// Reuses the first hidden row, which is the one straight after the active run, or builds a
        /// new one. It then overwrites whatever the reused row last held with a new
        /// CustomFieldEvent.
        /// </summary>
        private void Add()
        {
            RedrawSmoothly(delegate
            {
                CustomFieldControl addControl = null;
                foreach (CustomFieldControl control in controls)
                {
                    if (!control.Active)
                    {
                        addControl = control;
                        break;
                    }
                }
                if (addControl == null)
                    addControl = new CustomFieldControl(this);
                addControl.Active = true;
                addControl.Value = new CustomFieldsConfig.CustomFieldEvent();
                // The previous last active row now has an active successor, so its Move Down
                // button must be enabled.
                EnableMoveDowns();
            });
        }
        #endregion

        #region Saving
        /// <summary>
        /// Hidden rows keep stale values but are skipped, and rows are read in list order, so the
        /// saved array follows the on-screen order, including any swaps.
        /// </summary>
        public void Save()
        {
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                CombinedEvent combinedEvent = DataTableCacheGet.CombinedEvent;
                List<CustomFieldsConfig.CustomFieldEvent> customFields = new List<CustomFieldsConfig.CustomFieldEvent>();
                foreach (CustomFieldControl control in controls)
                {
                    if (control.Active)
                        customFields.Add(control.Value);
                }
                combinedEvent.CustomFields = customFields.ToArray();
                combinedEvent.Save(transaction, false, false);
            });
        }
        #endregion

        #region CustomFieldControl
        /// <summary>
        /// One custom field row. Its fieldPtr never changes, so moving a field means copying values
        /// between rows rather than reordering panels.
        /// </summary>
        private class CustomFieldControl : LayoutPanel
        {
            #region Definition
            private ModifyCustomFieldsEventView view;
            private int fieldPtr;

            private TextBoxText name;
            private CheckBoxList<CustomFieldsConfig.Visibility> visibility;
            private CheckBox specifiedValues;
            private CustomControl<ValuesEditControl> valuesCustomOuter;
            private ValuesEditControl values;

            private Button moveUp;
            private Button moveDown;
            private Button remove;
            private Label blankLine;

            public CustomFieldControl(ModifyCustomFieldsEventView view)
                : base(view.controlsPanel, false)
            {
                this.view = view;
                // Count is read before the row adds itself, so the first row gets 0 and is
                // labelled "Custom Field 1".
                this.fieldPtr = view.controls.Count;
                view.controls.Add(this);
                Border = true;
                LayoutPanel layoutPanel = new LayoutPanel(this, true);
                name = new TextBoxText(layoutPanel) { Label = "Custom Field " + (fieldPtr + 1) };
                visibility = new CheckBoxList<CustomFieldsConfig.Visibility>(layoutPanel, CheckBoxListStyle.Vertical);
                visibility.SetDataDirect((CustomFieldsConfig.Visibility[])Enum.GetValues(typeof(CustomFieldsConfig.Visibility)));
                specifiedValues = new CheckBox(layoutPanel) { Text = "Specified Values", ChangeDelegate = ChangeSpecifiedValues };
                // values is assigned inside the constructor argument, which is evaluated before
                // the object initializer, so values.Clear is a real method when ClearDelegate is
                // set.
                valuesCustomOuter = new CustomControl<ValuesEditControl>(this, values = new ValuesEditControl(this), false) { ClearDelegate = values.Clear, Label = "Values" };
                LayoutPanel movePanel = new LayoutPanel(this, true);
                moveUp = new Button(movePanel) { Text = "Move Up", ClickDelegate = MoveUp };
                moveUp.SetImage("ToggleUp.gif");
                moveDown = new Button(movePanel) { Text = "Move Down", ClickDelegate = MoveDown };
                moveDown.SetImage("ToggleDown.gif");
                remove = new Button(movePanel) { Text = "Remove", ClickDelegate = Remove };
                remove.SetImage("Minus.gif");
                // The spacing label belongs to the view's panel, not to this row, so the Active
                // setter must hide it separately.
                blankLine = new Label(view.controlsPanel);
            }

            /// <summary>
            /// The row keeps no separate flag: being active means the name box is visible. The name
            /// is required only while the row is shown.
            /// </summary>
            public bool Active
            {
                get
                {
                    return name.Visible;
                }
                set
                {
                    name.Visible = value;
                    name.Required = value;
                    visibility.Visible = value;
                    specifiedValues.Visible = value;
                    moveUp.Visible = value;
                    // Move Up depends only on position, so every row but the first enables it;
                    // Move Down needs other rows' states and is set by EnableMoveDown.
                    moveUp.Enabled = fieldPtr > 0;
                    moveDown.Visible = value;
                    remove.Visible = value;
                    blankLine.Visible = value;
                    // ConfigureValues reads Active, which reads name.Visible, so it must come
                    // after name.Visible is assigned above.
                    ConfigureValues();
                }
            }

            /// <summary>
            /// Enables Move Down only when some row after this one is active. For example, with
            /// rows 0 to 2 active, rows 0 and 1 enable it and row 2 does not.
            /// </summary>
            public void EnableMoveDown()
            {
                bool enable = false;
                foreach (CustomFieldControl control in view.controls)
                {
                    if (control.fieldPtr > fieldPtr && control.Active)
                    {
                        enable = true;
                        break;
                    }
                }
                moveDown.Enabled = enable;
            }

            #region UI Event Handlers
            private void ChangeSpecifiedValues()
            {
                ConfigureValues();
            }

            private void ConfigureValues()
            {
                // The values editor is shown only when the row is active and Specified Values is
                // ticked.
                valuesCustomOuter.Visible = Active && specifiedValues.Value;
            }

            private void MoveUp()
            {
                view.Swap(fieldPtr, true);
            }

            private void MoveDown()
            {
                view.Swap(fieldPtr, false);
            }

            private void Remove()
            {
                view.Remove(fieldPtr);
            }
            #endregion

            /// <summary>
            /// The getter sets CustomFieldValue only when Specified Values is ticked, so unticking
            /// drops the list from the saved field even though the list box keeps its items.
            /// </summary>
            public CustomFieldsConfig.CustomFieldEvent Value
            {
                get
                {
                    CustomFieldsConfig.CustomFieldEvent result = new CustomFieldsConfig.CustomFieldEvent();
                    result.CustomFieldName = name.Value;
                    result.Visibility = visibility.ValueFlags;
                    if (specifiedValues.Value)
                        result.CustomFieldValue = values.Value;
                    return result;
                }
                set
                {
                    name.Value = value.CustomFieldName;
                    visibility.ValueFlags = value.Visibility;
                    // A null or empty values array counts as no specified values: the box is
                    // unticked and the list is emptied, so nothing is left over from the row's
                    // previous field.
                    if (value.CustomFieldValue != null && value.CustomFieldValue.Length > 0)
                    {
                        specifiedValues.Value = true;
                        values.Value = value.CustomFieldValue;
                    }
                    else
                    {
                        specifiedValues.Value = false;
                        values.Value = new string[] { };
                    }
                    // Called explicitly so the values editor's visibility follows the checkbox
                    // state just set.
                    ConfigureValues();
                }
            }
            #endregion
            #region ValuesEditControl
            /// <summary>
            /// A plain Windows Forms editor: a list box fills the left half, "&lt;-" adds the typed
            /// text to the list, and "-&gt;" moves the selected item back into the text box for
            /// editing.
            /// </summary>
            private class ValuesEditControl : System.Windows.Forms.UserControl
            {
                private CustomFieldControl containerControl;
                private System.Windows.Forms.ListBox list;
                private System.Windows.Forms.Button add;
                private System.Windows.Forms.Button remove;
                private System.Windows.Forms.TextBox addValue;

                public ValuesEditControl(CustomFieldControl containerControl)
                {
                    this.containerControl = containerControl;
                    // Only the height is fixed; the child positions are recomputed by DoResize on
                    // every Resize.
                    Height = 60;
                    Resize += ValuesEditControl_Resize;
                    list = new System.Windows.Forms.ListBox();
                    list.SelectionMode = System.Windows.Forms.SelectionMode.One;
                    this.Controls.Add(list);
                    add = new System.Windows.Forms.Button();
                    add.Text = "<-";
                    add.Click += add_Click;
                    this.Controls.Add(add);
                    remove = new System.Windows.Forms.Button();
                    remove.Text = "->";
                    remove.Click += remove_Click;
                    this.Controls.Add(remove);
                    addValue = new System.Windows.Forms.TextBox();
                    addValue.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                    this.Controls.Add(addValue);
                }

                private void ValuesEditControl_Resize(object sender, EventArgs e)
                {
                    DoResize();
                }

                private void add_Click(object sender, EventArgs e)
                {
                    list.Items.Add(addValue.Text);
                    addValue.Text = string.Empty;
                }

                private void remove_Click(object sender, EventArgs e)
                {
                    // SelectedIndex is -1 when nothing is selected, and the button then does
                    // nothing.
                    if (list.SelectedIndex >= 0)
                    {
                        object value = list.SelectedItem;
                        list.Items.Remove(value);
                        // The removed item goes back into the text box so it can be corrected and
                        // re-added with "<-".
                        addValue.Text = value.ToString();
                    }
                }

                /// <summary>
                /// Lays out the children from the control's size. For example, at 400 by 60 the
                /// list is 200 wide at full height, both buttons sit at left 205 and are 50 wide,
                /// "-&gt;" has top 60 - 25 - 2 = 33, and the text box starts at 260 and is 140
                /// wide.
                /// </summary>
                private void DoResize()
                {
                    list.Top = 0;
                    list.Left = 0;
                    list.Height = Height;
                    list.Width = Width / 2;
                    add.Top = 0;
                    add.Left = list.Right + 5;
                    add.Width = 50;
                    add.Height = 25;
                    remove.Left = add.Left;
                    remove.Width = add.Width;
                    remove.Height = add.Height;
                    remove.Top = Height - remove.Height - 2;
                    addValue.Top = 0;
                    addValue.Height = 13;
                    addValue.Left = remove.Right + 5;
                    addValue.Width = Width - addValue.Left;
                }

                public void Clear()
                {
                    list.Items.Clear();
                    addValue.Text = string.Empty;
                }

                /// <summary>
                /// Items are converted with ToString. The setter clears the list first so earlier
                /// items do not carry over.
                /// </summary>
                public string[] Value
                {
                    get
                    {
                        List<string> values = new List<string>();
                        foreach (object value in list.Items)
                            values.Add(value.ToString());
                        return values.ToArray();
                    }
                    set
                    {
                        list.Items.Clear();
                        foreach (string stringValue in value)
                            list.Items.Add(stringValue);
                    }
                }

                /// <summary>
                /// Write-only switch that enables or disables all four child controls together.
                /// </summary>
                public bool SiEnabled
                {
                    set
                    {
                        list.Enabled = value;
                        add.Enabled = value;
                        remove.Enabled = value;
                        addValue.Enabled = value;
                    }
                }
            }
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Edits CombinedEvent.Eligibility. Each row has a fixed one-based number that is saved as the
    /// field's Number, so removing a row hides it without renumbering and gaps are allowed.
    /// </summary>
    public class ModifyEligibilityView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCombinedEvent>, ISaveView
    {
        #region Definition
        private LayoutPanel controlsPanel;
        /// <summary>
        /// controls[i] holds the row whose number is i + 1.
        /// </summary>
        private List<EligibilityControl> controls;
        public ModifyEligibilityView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            controlsPanel = new LayoutPanel(this, false);
            controls = new List<EligibilityControl>();
            new Button(this) { Text = "Add", ClickDelegate = Add }.SetImage("Plus.gif");
        }

        public override string GetName()
        {
            return "Eligibility";
        }
        #endregion
        #region Loading
        /// <summary>
        /// Builds rows up to each field's Number and fills the matching row. For example, fields
        /// numbered 1 and 4 build rows 1 to 4 and show rows 1 and 4, while rows 2 and 3 stay
        /// hidden. Rows after the last listed field's number are hidden.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            int maxShow = 0;
            foreach (EligibilityConfig.EligibilityField field in DataTableCacheGet.CombinedEvent.Eligibility)
            {
                while (controls.Count < field.Number)
                    new EligibilityControl(this).Active = false;
                controls[field.Number - 1].Value = field;
                controls[field.Number - 1].Active = true;
                maxShow = field.Number;
            }
            for (int i = maxShow; i < controls.Count; i++)
            {
                controls[i].Active = false;
            }
        }

        /// <summary>
        /// Picks the first hidden row after the last active row; meeting an active row resets the
        /// choice. For example, with rows 1 and 3 active and rows 2 and 4 hidden, row 4 is chosen,
        /// so gaps before an active row are not refilled.
        /// </summary>
        private void Add()
        {
            RedrawSmoothly(delegate
            {
                EligibilityControl addControl = null;
                foreach (EligibilityControl control in controls)
                {
                    if (control.Active)
                        addControl = null;
                    else if (addControl == null)
                        addControl = control;
                }
                if (addControl == null)
                {
                    // No more than 30 rows can exist, so eligibility numbers range from 1 to 30.
                    if (controls.Count >= 30)
                        Application.ShowError("Cannot have more than 30 Eligbility Fields!");
                    else
                        addControl = new EligibilityControl(this);
                }
                if (addControl != null)
                    addControl.Active = true;
            });
        }

        /// <summary>
        /// Adds a confirmation for each stored field whose row is now hidden while existing entries
        /// still use that number. It relies on OpenViewShowData having built a row for every stored
        /// number.
        /// </summary>
        public override MultipleQuestion[] SaveQuestions
        {
            get
            {
                List<MultipleQuestion> multipleQuestions = new List<MultipleQuestion>(base.SaveQuestions);
                CombinedEvent combinedEvent = DataTableCacheGet.CombinedEvent;
                foreach (EligibilityConfig.EligibilityField field in combinedEvent.Eligibility)
                {
                    if (!controls[field.Number - 1].Active && Entry.AnyEntriesWithEligibilityNumber(combinedEvent, field.Number))
                        multipleQuestions.Add(new MultipleQuestion(field.Name + " is set on existing entries. Continue?", true, null, null));
                }
                return multipleQuestions.ToArray();
            }
        }
        #endregion
        #region Saving
        /// <summary>
        /// Skips hidden rows and active rows with an empty name, because Value returns null for
        /// those. The Number comes from the row, so hiding row 2 of 3 saves fields 1 and 3.
        /// </summary>
        public void Save()
        {
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                CombinedEvent combinedEvent = DataTableCacheGet.CombinedEvent;
                List<EligibilityConfig.EligibilityField> eligibility = new List<EligibilityConfig.EligibilityField>();
                foreach (EligibilityControl control in controls)
                {
                    if (control.Active && control.Value != null)
                        eligibility.Add(control.Value);
                }
                combinedEvent.Eligibility = eligibility.ToArray();
                combinedEvent.Save(transaction, false, false);
            });
        }
        #endregion

        #region EligibilityControl
        private class EligibilityControl : LayoutPanel
        {
            #region Definition
            private int number;
            private TextBoxText name;
            private TextBoxText letter;
            private Button remove;

            /// <summary>
            /// Count is read before the row adds itself, so numbering starts at 1.
            /// </summary>
            public EligibilityControl(ModifyEligibilityView view)
                : base(view.controlsPanel, true)
            {
                number = view.controls.Count + 1;
                view.controls.Add(this);
                // Both boxes start as not required; the Active setter makes them required only
                // while the row is shown.
                name = new TextBoxText(this) { Label = "Name/Letter", Length = 20 };
                name.Required = false;
                letter = new TextBoxText(this) { Length = 1, CapsLock = true };
                letter.Required = false;
                remove = new Button(this) { Text = "Remove", ClickDelegate = Remove };
                remove.SetImage("Minus.gif");
            }

            /// <summary>
            /// The getter returns null when the name is empty, and Save drops such rows. The setter
            /// clears both boxes on null.
            /// </summary>
            public EligibilityConfig.EligibilityField Value
            {
                get
                {
                    if (string.IsNullOrEmpty(name.Value))
                        return null;
                    return new EligibilityConfig.EligibilityField() { Number = number, Name = name.Value, Letter = letter.Value };
                }
                set
                {
                    if (value == null)
                    {
                        name.Clear();
                        letter.Clear();
                    }
                    else
                    {
                        name.Value = value.Name;
                        letter.Value = value.Letter;
                    }
                }
            }

            /// <summary>
            /// Only hides the row. Its number stays reserved and is not saved until the row is
            /// shown again.
            /// </summary>
            private void Remove()
            {
                Active = false;
            }

            /// <summary>
            /// The row keeps no separate flag: being active means the name box is visible.
            /// </summary>
            public bool Active
            {
                get
                {
                    return name.Visible;
                }
                set
                {
                    name.Visible = value;
                    name.Required = value;
                    letter.Visible = value;
                    letter.Required = value;
                    remove.Visible = value;
                }
            }
            #endregion
        }
        #endregion
    }

    /// <summary>
    /// Composite input for one membership type config. The four flags are stored in fields and
    /// applied together by Configure, so the order in which they are set does not matter.
    /// </summary>
    public class MembershipTypeCustomControl : IControl
    {
        /// <summary>
        /// Levels are joined with this string, but LevelCodes splits on its two characters
        /// separately and drops empty entries, so CR, LF and CRLF line breaks all work and blank
        /// lines are ignored.
        /// </summary>
        private const string LevelCodeDelimiter = "\r\n";
        private bool canModifyName = true;
        private bool visible = true;
        private bool enabled = true;
        private bool required = true;
        private TextBoxText name;
        private TextBoxText format;
        private CheckBox blankOK;
        private TextBoxText iofXmlType;
        private CheckBox useLevels;
        private TextBoxText levelSeparator;
        private TextBoxText levelCodes;

        /// <summary>
        /// The constructor does not call Configure, so the stored flags take effect only when a
        /// setter or the Value setter first runs.
        /// </summary>
        public MembershipTypeCustomControl(LayoutBase layoutBase)
        {
            name = new TextBoxText(layoutBase) { Label = "Name", Length = 30 };
            format = new TextBoxText(layoutBase) { Label = "Format" };
            format.Required = false;
            blankOK = new CheckBox(layoutBase) { Text = "Blank Membership Number is considered valid?" };
            iofXmlType = new TextBoxText(layoutBase) { Label = "IOF XML Type" };
            iofXmlType.Required = false;
            LayoutPanel panel = new LayoutPanel(layoutBase, true);
            useLevels = new CheckBox(panel) { Label = "Use Membership Levels?", ChangeDelegate = ChangeLevels };
            levelSeparator = new TextBoxText(panel) { Label = "Separator", CapsLock = true };
            // Length is int.MaxValue so the code list can be any length, with one code per line.
            levelCodes = new TextBoxText(layoutBase) { Label = "Level Codes", Length = int.MaxValue, Height = 200, CapsLock = true };
        }

        private void ChangeLevels()
        {
            Configure();
        }

        public bool Visible
        {
            get
            {
                return visible;
            }
            set
            {
                visible = value;
                Configure();
            }
        }

        public bool Enabled
        {
            set
            {
                enabled = value;
                Configure();
            }
        }

        public bool Required
        {
            set
            {
                required = value;
                Configure();
            }
        }

        public bool CanModifyName
        {
            set
            {
                canModifyName = value;
                Configure();
            }
        }

        /// <summary>
        /// Recomputes every child's state from the stored flags and the Use Levels box. The name is
        /// editable only if enabled and canModifyName are both true. The separator and codes are
        /// shown only while Use Levels is ticked. For example, with required true and Use Levels
        /// unticked, neither is shown or required.
        /// </summary>
        private void Configure()
        {
            name.Visible = visible;
            name.Required = required;
            name.Enabled = enabled && canModifyName;
            format.Visible = visible;
            format.Enabled = enabled;
            blankOK.Visible = visible;
            blankOK.Enabled = enabled;
            iofXmlType.Visible = visible;
            iofXmlType.Enabled = enabled;
            useLevels.Visible = visible;
            useLevels.Enabled = enabled;
            levelSeparator.Visible = visible && useLevels.Value;
            // Reads the Visible value assigned on the line above, so these two lines must stay in
            // this order; the same applies to levelCodes below.
            levelSeparator.Required = required && levelSeparator.Visible;
            levelSeparator.Enabled = enabled;
            levelCodes.Visible = visible && useLevels.Value;
            levelCodes.Required = required && levelCodes.Visible;
            levelCodes.Enabled = enabled;
        }

        /// <summary>
        /// The getter maps a ticked Blank OK box to BlankOK and an unticked one to ShouldHave.
        /// Levels are set only when Use Levels is ticked and are built from the sorted codes.
        /// </summary>
        public MembershipTypeConfig.MembershipTypeConfig Value
        {
            get
            {
                MembershipTypeConfig.MembershipTypeConfig result = new MembershipTypeConfig.MembershipTypeConfig();
                result.Name = name.Value;
                result.Format = format.Value;
                result.MembershipNumberRequired = blankOK.Value ? RequiredField.BlankOK : RequiredField.ShouldHave;
                result.IofXmlType = iofXmlType.Value;
                if (useLevels.Value)
                {
                    result.Levels = new MembershipTypeConfig.MembershipTypeConfigLevels();
                    result.Levels.Separator = levelSeparator.Value;
                    result.Levels.MembershipLevel = MembershipTypeHelper.CreateMembershipLevelsFromCodes(LevelCodes);
                }
                return result;
            }
            set
            {
                // Null clears every input. Otherwise each level's LevelCode is written on its own
                // line.
                if (value == null)
                {
                    name.Clear();
                    format.Clear();
                    blankOK.Clear();
                    iofXmlType.Clear();
                    useLevels.Clear();
                    levelSeparator.Clear();
                    levelCodes.Clear();
                }
                else
                {
                    name.Value = value.Name;
                    format.Value = value.Format;
                    blankOK.Value = value.MembershipNumberRequired == RequiredField.BlankOK;
                    iofXmlType.Value = value.IofXmlType;
                    useLevels.Value = value.Levels != null;
                    if (value.Levels != null)
                    {
                        levelSeparator.Value = value.Levels.Separator;
                        levelCodes.Value = CommonFunctions.GenericJoin<MembershipTypeConfig.MembershipLevel>(LevelCodeDelimiter, value.Levels.MembershipLevel,
                            delegate(MembershipTypeConfig.MembershipLevel membershipLevel)
                            {
                                return membershipLevel.LevelCode;
                            });
                    }
                }
                // Called after loading so the level inputs show or hide to match the loaded Use
                // Levels value.
                Configure();
            }
        }

        /// <summary>
        /// Splits the text box into codes and sorts them. For example, "B", "A", a blank line and
        /// "C" give A, B, C.
        /// </summary>
        private string[] LevelCodes
        {
            get
            {
                string[] results = levelCodes.Value.Split(LevelCodeDelimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                Array.Sort(results);
                return results;
            }
        }

        /// <summary>
        /// Checks that Format, when not empty, parses as a .NET regular expression. When levels are
        /// used, it stops at the first repeated code. For example, codes B, A, A sort to A, A, B
        /// and set "A is a duplicate."
        /// </summary>
        public bool Validate()
        {
            bool ok = true;
            if (!string.IsNullOrEmpty(format.Value))
            {
                try
                {
                    // The Regex is built only to test the pattern and is then discarded; an
                    // invalid pattern throws, which the catch turns into a validation error.
                    new System.Text.RegularExpressions.Regex(format.Value);
                }
                catch (Exception)
                {
                    format.ValidationError = "This is not a valid regular expression format.";
                    ok = false;
                }
            }
            if (useLevels.Value)
            {
                List<string> codesSeen = new List<string>();
                foreach (string levelCode in LevelCodes)
                {
                    if (!codesSeen.Contains(levelCode))
                        codesSeen.Add(levelCode);
                    else
                    {
                        levelCodes.ValidationError = levelCode + " is a duplicate.";
                        ok = false;
                        break;
                    }
                }
            }
            return ok;
        }
    }
}

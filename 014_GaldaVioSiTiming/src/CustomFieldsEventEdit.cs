/*
 * Keeps a fixed pool of twelve editor rows for an event's custom fields and presents the rows
 * currently shown as one ordered array. A row counts as active when its name box is visible. Add
 * reveals the first hidden row, Remove shifts later values up one slot and hides the last active
 * row, and Swap exchanges values between neighbours. Together these keep the active rows a
 * contiguous block starting at index 0. Each row's buttons call back into the container with the
 * row's fixed index. Each row can also hold a list of allowed values, edited in a small WinForms
 * control and returned only when its checkbox is ticked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class CustomFieldsEventEdit
    {
        private View<SiTiming> view;
        private string labelPrefix;

        /// <summary>
        /// Twelve rows are the ceiling on custom fields. Rows are built once and then shown or
        /// hidden, never added or removed.
        /// </summary>
        SingleFieldControl[] controls = new SingleFieldControl[12];
        private Button add;

        public CustomFieldsEventEdit(View<SiTiming> view, string labelPrefix)
        {
            this.view = view;
            this.labelPrefix = labelPrefix;

            // Index i is labelled with the prefix and i + 1, and it is the position the row later
            // passes to Swap and Remove.
            for (var i = 0; i < controls.Length; i++)
            {
                controls[i] = new SingleFieldControl(this, labelPrefix, i);
            }

            add = new Button(view);
            add.Label = "Add " + labelPrefix;
            add.SetImage("Plus.gif");
            add.ClickDelegate = Add;
        }

        /// <summary>
        /// Scans in index order for the first hidden row. Because active rows are contiguous from
        /// 0, this appends after the last one. Activating the row also makes its name required.
        /// When all twelve rows are active, an error is shown instead.
        /// </summary>
        private void Add()
        {
            foreach (SingleFieldControl check in controls)
            {
                if (!check.Active)
                {
                    check.Active = true;
                    // The blank field has no value list, so the row's Value setter unticks
                    // Specified Values and empties the list.
                    GaldaVio.SiTimingBase.CustomFieldsConfig.CustomFieldEvent empty = new SiTimingBase.CustomFieldsConfig.CustomFieldEvent();
                    empty.CustomFieldName = String.Empty;
                    check.Value = empty;
                    return;
                }
            }
            view.Application.ShowError("Cannot add any more.");
            return;
        }
        /// <summary>
        /// Only the two rows' values are exchanged, and their Active flags stay put. Up uses offset
        /// -1 and down uses +1. For example, row 3 moving up swaps with row 2. Up from row 0 is
        /// refused. Down is refused from row 11, because 12 is past the end, and from any row whose
        /// next row is hidden.
        /// </summary>
        private void Swap(int fieldPtr, bool up)
        {
            int plusMinus = (up ? -1 : 1);
            if (up && fieldPtr == 0)
            {
                view.Application.ShowError("Cannot move up any more.");
                return;
            }
            if (!up && (fieldPtr + plusMinus >= controls.Length || !controls[fieldPtr + plusMinus].Active))
            {
                view.Application.ShowError("Cannot move down any more.");
                return;
            }

            GaldaVio.SiTimingBase.CustomFieldsConfig.CustomFieldEvent firstValue = controls[fieldPtr].Value;
            controls[fieldPtr].Value = controls[fieldPtr + plusMinus].Value;
            controls[fieldPtr + plusMinus].Value = firstValue;
        }
        /// <summary>
        /// Closes the gap by copying each following active value back one slot, then hides the
        /// first row that has no active successor. For example, with rows 0 to 4 active, removing
        /// row 1 copies rows 2, 3 and 4 into rows 1, 2 and 3, then hides row 4. The bounds check
        /// stops the last row from reading past the array, and the loop always ends at the break.
        /// </summary>
        private void Remove(int fieldPtrToRemove)
        {
            for (var i = fieldPtrToRemove; i < controls.Length; i++)
            {
                if (i < controls.Length - 1 && controls[i + 1].Active)
                {
                    controls[i].Value = controls[i + 1].Value;
                    continue;
                }
                controls[i].Active = false;
                break;
            }
        }

        /// <summary>
        /// Reads active rows in index order. Hidden rows are skipped even if they still hold old
        /// values.
        /// </summary>
        public GaldaVio.SiTimingBase.CustomFieldsConfig.CustomFieldEvent[] Value
        {
            get
            {
                List<GaldaVio.SiTimingBase.CustomFieldsConfig.CustomFieldEvent> valueList = new List<SiTimingBase.CustomFieldsConfig.CustomFieldEvent>();
                foreach (SingleFieldControl control in controls)
                {
                    if (control.Active)
                        valueList.Add(control.Value);
                }
                return valueList.ToArray();
            }
            // Activates one row per array item in order and hides the rest. An empty array hides
            // every row. Items past the twelfth have no row and are not shown.
            set
            {
                for (var i = 0; i < controls.Length; i++)
                {
                    if (i >= value.Length)
                    {
                        controls[i].Active = false;
                        continue;
                    }
                    controls[i].Active = true;
                    controls[i].Value = value[i];
                }
            }
        }

        /// <summary>
        /// Also switches the shared Add button.
        /// </summary>
        public bool Enabled
        {
            set
            {
                foreach (SingleFieldControl control in controls)
                {
                    control.Enabled = value;
                }
                add.Enabled = value;
            }
        }

        /// <summary>
        /// Each row adds three layout rows to the view: the name with its move and remove buttons,
        /// then the option checkboxes, then the value list editor.
        /// </summary>
        private class SingleFieldControl
        {
            private CustomFieldsEventEdit containerControl;
            private int fieldPtr;

            private TextBoxText name;
            private Button moveUp;
            private Button moveDown;
            private Button remove;
            private CheckBox visible;
            private CheckBox team;
            private CheckBox useValues;
            private CustomControl<ValuesEditControl> valuesCustomOuter;
            private ValuesEditControl values;

            public SingleFieldControl(CustomFieldsEventEdit containerControl, string labelPrefix, int fieldPtr)
            {
                this.containerControl = containerControl;
                this.fieldPtr = fieldPtr;
                LayoutRow firstRow = new LayoutRow(containerControl.view);
                this.name = new TextBoxText(firstRow);
                this.name.Label = labelPrefix + " " + (fieldPtr + 1).ToString();

                this.moveUp = new Button(firstRow);
                this.moveUp.Label = "Move Up";
                this.moveUp.SetImage("ToggleUp.gif");
                this.moveUp.ClickDelegate = MoveUp;

                this.moveDown = new Button(firstRow);
                this.moveDown.Label = "Move Down";
                this.moveDown.SetImage("ToggleDown.gif");
                this.moveDown.ClickDelegate = MoveDown;

                this.remove = new Button(firstRow);
                this.remove.Label = "Remove " + labelPrefix;
                this.remove.SetImage("Minus.gif");
                this.remove.ClickDelegate = Remove;

                LayoutRow secondRow = new LayoutRow(containerControl.view);
                this.visible = new CheckBox(secondRow);
                this.visible.Label = "Visible on results etc?";
                this.team = new CheckBox(secondRow);
                this.team.Label = "Inter-Club Field?";
                this.useValues = new CheckBox(secondRow);
                this.useValues.Label = "Specified Values?";
                this.useValues.ChangeDelegate = ConfigureValues;

                LayoutRow thirdRow = new LayoutRow(containerControl.view);
                thirdRow.Label = " ";
                // The values editor is created inline so the wrapper can reuse its Clear method as
                // the clear action.
                this.valuesCustomOuter = new CustomControl<ValuesEditControl>(thirdRow, this.values = new ValuesEditControl(this), false);
                this.valuesCustomOuter.ClearDelegate = this.values.Clear;
            }

            /// <summary>
            /// The getter uses the name box's visibility as the active state. In the setter, the
            /// name is required only while the row is shown. The inter-club checkbox appears only
            /// under a Pro licence. The values editor is hidden in both cases, and only
            /// ConfigureValues shows it again.
            /// </summary>
            public bool Active
            {
                get
                {
                    return this.name.Visible;
                }
                set
                {
                    this.name.Visible = value;
                    this.name.Required = value;
                    this.moveUp.Visible = value;
                    this.moveDown.Visible = value;
                    this.remove.Visible = value;
                    this.visible.Visible = value;
                    this.team.Visible = value && this.containerControl.view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(GaldaVio.Base.LicenceDetails.Products.Pro);
                    this.useValues.Visible = value;
                    this.valuesCustomOuter.Visible = false;
                }
            }

            /// <summary>
            /// Runs when Specified Values changes and shows the value list only while that box is
            /// ticked.
            /// </summary>
            private void ConfigureValues()
            {
                this.valuesCustomOuter.Visible = this.useValues.Value;
            }

            private void MoveUp()
            {
                this.containerControl.Swap(this.fieldPtr, true);
            }

            private void MoveDown()
            {
                this.containerControl.Swap(this.fieldPtr, false);
            }

            private void Remove()
            {
                this.containerControl.Remove(this.fieldPtr);
            }

            /// <summary>
            /// The getter builds a new object on each read. Team uses VisibleAndChecked, so it is
            /// false whenever the checkbox is hidden by the licence. The value list is copied only
            /// when Specified Values is ticked.
            /// </summary>
            public GaldaVio.SiTimingBase.CustomFieldsConfig.CustomFieldEvent Value
            {
                get
                {
                    GaldaVio.SiTimingBase.CustomFieldsConfig.CustomFieldEvent returnValue = new SiTimingBase.CustomFieldsConfig.CustomFieldEvent();
                    returnValue.CustomFieldName = this.name.Value;
                    returnValue.Visible = this.visible.Value;
                    returnValue.Team = this.team.VisibleAndChecked;
                    if (this.useValues.Value)
                        returnValue.CustomFieldValue = this.values.Value;
                    return returnValue;
                }
                set
                {
                    this.name.Value = value.CustomFieldName;
                    this.visible.Value = value.Visible;
                    this.team.Value = value.Team;
                    // Specified Values is ticked only for a non-null, non-empty list, and
                    // otherwise the editor is emptied.
                    this.useValues.Value = value.CustomFieldValue != null && value.CustomFieldValue.Length != 0;
                    if (this.useValues.Value)
                        this.values.Value = value.CustomFieldValue;
                    else
                        this.values.Clear();
                    
                }
            }

            public bool Enabled
            {
                set
                {
                    this.name.Enabled = value;
                    this.moveUp.Enabled = value;
                    this.moveDown.Enabled = value;
                    this.remove.Enabled = value;
                    this.visible.Enabled = value;
                    this.team.Enabled = value;
                    this.useValues.Enabled = value;
                    this.values.SiEnabled =  value;
                }
            }

            /// <summary>
            /// The list fills the left half. The "&lt;-" button moves the typed text into the list,
            /// and the "-&gt;" button moves the selected item back into the text box for editing.
            /// </summary>
            private class ValuesEditControl : System.Windows.Forms.UserControl
            {
                private SingleFieldControl containerControl;
                private System.Windows.Forms.ListBox list;
                private System.Windows.Forms.Button add;
                private System.Windows.Forms.Button remove;
                private System.Windows.Forms.TextBox addValue;

                public ValuesEditControl(SingleFieldControl containerControl)
                {
                    this.containerControl = containerControl;
                    this.Height = 60;
                    this.Resize += ValuesEditControl_Resize;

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
                    this.Controls.Add(addValue);
                }

                void ValuesEditControl_Resize(object sender, EventArgs e)
                {
                    DoResize();
                }

                void add_Click(object sender, EventArgs e)
                {
                    // The typed text is appended as it stands, and the box is emptied for the next
                    // entry.
                    list.Items.Add(addValue.Text);
                    addValue.Text = String.Empty;
                }

                void remove_Click(object sender, EventArgs e)
                {
                    // Does nothing when no item is selected.
                    if (list.SelectedIndex < 0)
                        return;
                    object selected = list.SelectedItem;
                    list.Items.Remove(selected);
                    // The removed value goes back into the text box, so it can be corrected and
                    // added again.
                    addValue.Text = selected.ToString();
                }

                /// <summary>
                /// For example, at width 400 and height 60 the list spans 0 to 200. Add sits at
                /// left 205 and is 50 wide. Remove shares that column at top 60 - 25 - 2 = 33. The
                /// text box starts at 260 and is 140 wide.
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
                    addValue.Text = String.Empty;
                }

                /// <summary>
                /// The getter returns the list items as strings in display order, and the setter
                /// replaces every item.
                /// </summary>
                public string[] Value
                {
                    get
                    {
                        List<string> returnValueList = new List<string>();
                        foreach (object item in list.Items)
                        {
                            returnValueList.Add(item.ToString());
                        }
                        return returnValueList.ToArray();
                    }
                    set
                    {
                        list.Items.Clear();
                        foreach (string item in value)
                        {
                            list.Items.Add(item);
                        }
                    }
                }

                /// <summary>
                /// Passes the enabled state to the list, both buttons and the text box together.
                /// </summary>
                public bool SiEnabled
                {
                    set { list.Enabled = value; add.Enabled = value; remove.Enabled = value; addValue.Enabled = value; }
                }
            }
        }

    }
}

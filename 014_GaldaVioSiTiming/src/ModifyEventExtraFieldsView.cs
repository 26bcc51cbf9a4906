/*
 * Edits the combined event's eligibility fields and custom fields on one view. DelayedBuild
 * creates six eligibility rows numbered 1 to 6 and one custom field editor. OpenView clears them,
 * loads each row from the stored eligibility entry with the same number, and loads the custom
 * fields as a whole array. Save rebuilds both lists from the controls inside one database
 * transaction, writes them to the cached combined event, and calls RecalcIfNeeded once the
 * transaction succeeds. Validation adds a rule that each eligibility row has both a name and a
 * letter, or neither.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class ModifyEventExtraFieldsView : ModifyEventViewBase, ISaveView
    {
        private EligibilityControl[] eligibilityControls = new EligibilityControl[6];
        private CustomFieldsEventEdit customFields = null;

        public ModifyEventExtraFieldsView(SiTiming application, View parentView, AddModifyEventViewBase.AddModifyEventType addModifyType)
            : base(application, parentView, addModifyType)
        {
            // These fields belong to the combined event, so constructing the view for an event
            // inside a combined event is rejected at once.
            if (addModifyType == AddModifyEventViewBase.AddModifyEventType.EventInCombinedEvent)
                throw new ArgumentException("Cannot have Elgibilty and Custom Fields on Event.");
        }

        protected override void DelayedBuild()
        {
            for (var i = 0; i < 6; i++)
            {
                eligibilityControls[i] = new EligibilityControl(this, i + 1);
            }

            customFields = new CustomFieldsEventEdit(this, "Custom Field");

        }

        public override string GetName()
        {
            return "Eligibility and Custom Fields";
        }

        protected override void OpenView(bool closingChildView)
        {
            base.OpenView(closingChildView);

            ClearView();

            CombinedEvent combinedEvent = DataTableCacheGet<CombinedEvent>();

            // Each row takes the stored entry whose number matches its own. Rows with no match are
            // not set here.
            foreach (EligibilityControl eligibilityControl in eligibilityControls)
            {
                foreach (EligibilityField fieldValue in combinedEvent.Eligibility)
                {
                    if (fieldValue.Number == eligibilityControl.Number)
                    {
                        eligibilityControl.Value = fieldValue;
                        break;
                    }
                }
            }

            this.customFields.Value = combinedEvent.CustomFields;

        }

        public void Save()
        {
            Application.Database.RunTransaction(
                delegate(DataTransaction transaction)
                {
                    CombinedEvent combinedEvent = DataTableCacheGet<CombinedEvent>();

                    List<EligibilityField> eligibility = new List<EligibilityField>();
                    // Rows with a blank name give null and are dropped, so stored numbers can have
                    // gaps. For example, names in rows 1 and 3 save entries numbered 1 and 3.
                    foreach (EligibilityControl control in eligibilityControls)
                    {
                        if (control.Value != null)
                        {
                            eligibility.Add(control.Value);
                        }
                    }
                    combinedEvent.Eligibility = eligibility.ToArray();

                    combinedEvent.CustomFields = this.customFields.Value;

                    combinedEvent.Save(transaction, false, false);
                },
                delegate()
                {
                    // This runs as the success step after the transaction. Exceptions are passed
                    // to the application's log method.
                    RecalcIfNeeded(false);
                },
                Application.LogException);

        }
        protected override bool ExtraValidation()
        {
            bool valid = base.ExtraValidation();
            // Every row is checked with no early exit, so each invalid row shows its own error.
            foreach (EligibilityControl eligibilityControl in eligibilityControls)
            {
                if (!eligibilityControl.Validate())
                    valid = false;
            }
            return valid;
        }

        private class EligibilityControl : LayoutRow
        {
            private int number = 0;
            private TextBoxText name;
            private TextBoxText letter;

            public EligibilityControl(View view, int number)
                : base(view)
            {
                this.number = number;
                this.Label = "Eligibility " + number.ToString() + " Name/Letter ";
                name = new TextBoxText(this);
                name.Length = 20;
                name.Required = false;
                letter = new TextBoxText(this);
                // The letter is a single character, typed in capitals.
                letter.Length = 1;
                letter.CapsLock = true;
                letter.Required = false;
            }

            public int Number
            {
                get { return this.number; }
            }

            /// <summary>
            /// The getter returns null whenever the name is empty, whatever the letter holds. A
            /// letter without a name is caught by Validate, not here. A null value in the setter
            /// clears both boxes.
            /// </summary>
            public EligibilityField Value
            {
                get
                {
                    if (String.IsNullOrEmpty(name.Value))
                        return null;

                    EligibilityField value = new EligibilityField();
                    value.Number = this.number;
                    value.Name = this.name.Value;
                    value.Letter = this.letter.Value;

                    return value;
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

            public bool Enabled
            {
                set
                {
                    name.Enabled = value;
                    letter.Enabled = value;
                }
            }

            /// <summary>
            /// Flags a mismatch on the name box. For example, the name Junior with an empty letter
            /// fails, and both boxes empty passes.
            /// </summary>
            public bool Validate()
            {
                bool isValid = true;
                if (String.IsNullOrEmpty(name.Value) != String.IsNullOrEmpty(letter.Value))
                {
                    name.ValidationError = "You must enter name and letter, or neither.";
                    isValid = false;
                }
                return isValid;
            }
        }
    }
}

/*
 * Builds one group of input controls for a single manual value and moves values between those
 * controls and an IManualValue object. One control exists for each supported value type, plus a
 * choices dropdown and a description box. Assigning Prototype shows only the control that fits the
 * prototype, and sets its label and required flag. The ManualValue getter then builds a new value
 * from that control, and the setter loads a value back into it. Prototype must be assigned before
 * ManualValue is read or written, because both dereference it. Validate is kept separate so that a
 * value entered as zero can be rejected instead of saved.
 */
using System;
using System.Linq;
using GaldaVio.Constants;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.GPS;
using GaldaVio.SiTimingBase.GPS.PositionSource;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// a control group for editing a manual value - depending on the value's type, different
    /// controls will be shown. Also optionally shows, above them, the name of the manual value.
    /// </summary>
    public class ModifyManualValueControl
    {
        /// <summary>
        /// Owning view, used to reach the cached CombinedEvent and Event tables for time formats
        /// and string conversion.
        /// </summary>
        View view;

        /// <summary>
        /// When true, the controls go into one panel with no separate name box, and the value name
        /// is used as their label.
        /// </summary>
        bool singleRow;
        /// <summary>
        /// Passed to each visible value control's Required flag in the Prototype setter; the
        /// description box and checkbox are never made required.
        /// </summary>
        bool required;

        /// <summary>
        /// Decides which control is visible and which IManualValue type the getter creates; null
        /// hides all value controls.
        /// </summary>
        ManualValuePrototype prototype;


        // controls for single row
        TextBoxText manualValueNameTextBox;
        TextBoxTime elapsedTimeValue;
        TextBoxDecimal decimalValue;
        TextBoxText stringValue;
        CheckBox boolValue;
        TextBoxInteger integerValue;
        TextBoxTime timeOfDayValue;
        DropDownList<string> choices;
        TextBoxText description;

        /// <summary>
        /// Builds every possible control up front; the Prototype setter later hides the ones that
        /// do not apply, so no controls are created or destroyed when the value type changes.
        /// </summary>
        public ModifyManualValueControl(View view, LayoutBase layoutBase, bool singleRow, bool required)
        {
            this.view = view;
            this.singleRow = singleRow;
            this.required = required;

            // Only the multi-row layout gets a name box, so manualValueNameTextBox stays null in
            // single-row mode and later code checks singleRow before using it.
            if (!singleRow)
            {
                // first show the name of the manual value
                manualValueNameTextBox = new TextBoxText(layoutBase);
                // Disabled because it only displays the prototype's name, and it is not required
                // because the user never fills it in.
                manualValueNameTextBox.Enabled = false;
                manualValueNameTextBox.Required = false;

                // and right underneath show a control for the value type
                // every manual value needs to know how to render a control for itself
                elapsedTimeValue = new TextBoxTime(layoutBase);
                decimalValue = new TextBoxDecimal(layoutBase);
                stringValue = new TextBoxText(layoutBase);
                boolValue = new CheckBox(layoutBase);
                integerValue = new TextBoxInteger(layoutBase);
                timeOfDayValue = new TextBoxTime(layoutBase);
                choices = new DropDownList<string>(layoutBase);
                description = new TextBoxText(layoutBase);

                manualValueNameTextBox.Label = "Additional Value";
                description.Label = "Description";
            }
            else
            {
                // In single-row mode the value controls are placed together inside this panel
                // instead of straight on the supplied layout.
                LayoutPanel lp = new LayoutPanel(layoutBase, true);
                elapsedTimeValue = new TextBoxTime(lp);
                decimalValue = new TextBoxDecimal(lp);
                stringValue = new TextBoxText(lp);
                boolValue = new CheckBox(lp);
                integerValue = new TextBoxInteger(lp);
                timeOfDayValue = new TextBoxTime(lp);
                choices = new DropDownList<string>(lp);
                description = new TextBoxText(lp);
            }
            

            // Set after the layout branches so it applies to the dropdown whichever layout built
            // it.
            choices.BlankMode = DropDownListBlankMode.PickFirstOnClear;

            // The description is always optional; the required flag passed to the constructor
            // never reaches it.
            description.Required = false;
        }
        
        public ManualValuePrototype Prototype
        {
            get { return prototype; }
            set
            {
                // Stored first so the getter and setter of ManualValue work against the same
                // prototype that decided which controls are visible.
                this.prototype = value;

                // in a single line, the name is not dissimilar to a label.
                // We therefore only make it visible if this is row-per-additional-value
                if(!singleRow)
                    manualValueNameTextBox.Visible = this.prototype != null;

                // Visibility rules: a null prototype hides everything. If the prototype has
                // choices, only the dropdown shows. Otherwise the one control whose type matches
                // ManualValueType exactly shows. For example, a decimal prototype without choices
                // shows only decimalValue, plus description if UseDescription is set.
                description.Visible = this.prototype != null && this.prototype.UseDescription;
                elapsedTimeValue.Visible = this.prototype != null && !this.prototype.GotChoices && this.prototype.ManualValueType == typeof(SiTimingBase.ManualValue.ManualValueSeconds);
                decimalValue.Visible = this.prototype != null && !this.prototype.GotChoices && this.prototype.ManualValueType == typeof(SiTimingBase.ManualValue.ManualValueDecimal);
                stringValue.Visible = this.prototype != null && !this.prototype.GotChoices && this.prototype.ManualValueType == typeof(SiTimingBase.ManualValue.ManualValueString);
                boolValue.Visible = this.prototype != null && !this.prototype.GotChoices && this.prototype.ManualValueType == typeof(SiTimingBase.ManualValue.ManualValueBoolean);
                integerValue.Visible = this.prototype != null && !this.prototype.GotChoices && this.prototype.ManualValueType == typeof(SiTimingBase.ManualValue.ManualValueInteger);
                timeOfDayValue.Visible = this.prototype != null && !this.prototype.GotChoices && this.prototype.ManualValueType == typeof(SiTimingBase.ManualValue.ManualValueTimeOfDay);
                choices.Visible = this.prototype != null && this.prototype.GotChoices;

                // Required follows visibility, so a hidden control can never block saving. The
                // checkbox gets no Required flag because a boolean always has a value.
                elapsedTimeValue.Required = required && elapsedTimeValue.Visible;
                decimalValue.Required = required && decimalValue.Visible;
                stringValue.Required = required && stringValue.Visible;
                integerValue.Required = required && integerValue.Visible;
                timeOfDayValue.Required = required && timeOfDayValue.Visible;
                choices.Required = required && choices.Visible;

                // Labels, formats and choice lists are only set when a prototype exists; with
                // null, the controls are just hidden and keep their old labels.
                if (this.prototype != null)
                {
                    if (!singleRow)
                    {
                        // In multi-row mode the name goes in its own box, and the value control
                        // gets the shorter ValueLabel.
                        manualValueNameTextBox.Value = prototype.DisplayNameToUse;
                        elapsedTimeValue.Label = prototype.ValueLabel;
                        decimalValue.Label = prototype.ValueLabel;
                        stringValue.Label = prototype.ValueLabel;
                        boolValue.Text = prototype.ValueLabel;
                        integerValue.Label = prototype.ValueLabel;
                        timeOfDayValue.Label = prototype.ValueLabel;
                        choices.Label = prototype.ValueLabel;
                    }
                    else
                    {
                        // The name doubles as the label, with a suffix when a description is used;
                        // for example, a name "Penalty" with UseDescription becomes
                        // "Penalty/Description".
                        string label = prototype.DisplayNameToUse;
                        if (prototype.UseDescription) label += "/Description";
                        elapsedTimeValue.Label = label;
                        decimalValue.Label = label;
                        stringValue.Label = label;
                        boolValue.Text = label;
                        integerValue.Label = label;
                        timeOfDayValue.Label = label;
                        choices.Label = label;
                    }


                    // Both time formats are read from the cached CombinedEvent on every
                    // assignment, so they follow the current event's display settings.
                    elapsedTimeValue.TimeFormat = view.DataTableCacheGet<CombinedEvent>().TimeFormat(TimeFormatType.Display);
                    timeOfDayValue.TimeFormat = view.DataTableCacheGet<CombinedEvent>().TimeFormatTimeOfDay(TimeFormatType.Display);

                    // The choice list is only loaded for prototypes with choices; otherwise the
                    // dropdown keeps whatever it had but stays hidden.
                    if (prototype.GotChoices)
                        choices.SetDataDirect(prototype.ChoiceValues);
                }
            }
        }

        /// <summary>
        /// extract a ManualValue object from the current input
        /// </summary>
        public SiTimingBase.ManualValue.IManualValue ManualValue
        {
            // Creates a fresh value of the prototype's type and fills it from the single control
            // that applies. It returns null when nothing was entered, so a description alone does
            // not produce a value.
            get
            {
                bool anyValueIsSet = false;

                // A new instance is built on every read, so the caller owns the returned object
                // and edits to it do not affect the controls.
                SiTimingBase.ManualValue.IManualValue result = prototype.CreateManualValue();
                result.Name = prototype.Name;


                // The description is copied before the value checks, but it is discarded with the
                // rest of the object if no value turns out to be set.
                if(prototype.UseDescription)
                {
                    result.Description = this.description.Value;
                }

                if (prototype.GotChoices)
                {
                    // Only an actual selection counts. The text is converted through
                    // TrySetStringValue using the Event cache, and a failed conversion throws
                    // instead of returning a partial value.
                    if (this.choices.ValueSelected)
                    {
                        anyValueIsSet = true;
                        if (!result.TrySetStringValue(view.DataTableCacheGet<Event>(), this.choices.Value, false))
                            throw new ApplicationException("Cannot set string value from choices!");
                    }
                }
                else
                {
                    // Each branch tests the runtime type of the created value, so only the branch
                    // matching the prototype's type can fire. An empty box counts as not set and
                    // leaves anyValueIsSet false.
                    if (result is SiTimingBase.ManualValue.ManualValueSeconds && elapsedTimeValue.Value.HasValue)
                    {
                        anyValueIsSet = true;
                        ((SiTimingBase.ManualValue.ManualValueSeconds)result).ValueAsTimeSpan = elapsedTimeValue.Value.Value;
                    }
                    if (result is SiTimingBase.ManualValue.ManualValueDecimal && decimalValue.Value.HasValue)
                    {
                        anyValueIsSet = true;
                        ((SiTimingBase.ManualValue.ManualValueDecimal)result).Value = decimalValue.Value.Value;
                    }
                    // An empty string is treated like an empty box rather than as a value.
                    if (result is SiTimingBase.ManualValue.ManualValueString && !string.IsNullOrEmpty(stringValue.Value))
                    {
                        anyValueIsSet = true;
                        ((SiTimingBase.ManualValue.ManualValueString)result).Value = stringValue.Value;
                    }
                    if (result is SiTimingBase.ManualValue.ManualValueBoolean)
                    {
                        // note: bool values are always set even when false, as
                        // a boolean value cannot be "not set"
                        anyValueIsSet = true;
                        ((SiTimingBase.ManualValue.ManualValueBoolean)result).Value = boolValue.Value;
                    }
                    if (result is SiTimingBase.ManualValue.ManualValueInteger && integerValue.Value.HasValue)
                    {
                        anyValueIsSet = true;
                        ((SiTimingBase.ManualValue.ManualValueInteger)result).Value = integerValue.Value.Value;
                    }
                    if (result is SiTimingBase.ManualValue.ManualValueTimeOfDay && timeOfDayValue.Value.HasValue)
                    {
                        anyValueIsSet = true;
                        ((SiTimingBase.ManualValue.ManualValueTimeOfDay)result).Value = timeOfDayValue.Value.Value;
                    }
                }

                // Null tells the caller there is no value. For example, an integer prototype with
                // an empty box gives null, while a boolean prototype always gives an object.
                if (anyValueIsSet)
                    return result;
                else
                    return null;
            }
            set
            {
                // Null clears every control, including the description and dropdown, whatever the
                // current prototype is.
                if (value == null)
                {
                    elapsedTimeValue.Clear();
                    decimalValue.Clear();
                    stringValue.Clear();
                    boolValue.Clear();
                    integerValue.Clear();
                    timeOfDayValue.Clear();
                    choices.Clear();
                    description.Clear();
                }
                else
                {
                    // The description is loaded before the type check, so it is shown even when
                    // the value's type does not match the prototype.
                    this.description.Value = value.Description;

                    // Exact type comparison: a value of a different type leaves the value controls
                    // unchanged rather than being converted.
                    if (value.GetType() == prototype.ManualValueType)
                    {
                        if (prototype.GotChoices)
                        {
                            // gotta load value to choices
                            choices.Value = value.StringValue(TimeFormatType.Display, view.DataTableCacheGet<Event>(), false);
                        }
                        else
                        {
                            if (value is SiTimingBase.ManualValue.ManualValueSeconds)
                            {
                                TimeSpan x = ((SiTimingBase.ManualValue.ManualValueSeconds)value).ValueAsTimeSpan;
                                // A stored zero is shown as an empty box. This pairs with
                                // Validate, which refuses an entered zero, so reading the control
                                // back gives null instead of a zero value.
                                if (x != TimeSpan.Zero)
                                    elapsedTimeValue.Value = x;
                                else
                                    elapsedTimeValue.Clear();
                            }
                            if (value is SiTimingBase.ManualValue.ManualValueDecimal)
                            {
                                // Same zero-to-empty rule as the elapsed time: 0 clears the box
                                // and any other number is shown.
                                decimal x = ((SiTimingBase.ManualValue.ManualValueDecimal)value).Value;
                                if (x != 0)
                                    decimalValue.Value = x;
                                else
                                    decimalValue.Clear();
                            }
                            // Strings and booleans are loaded as they are; they have no
                            // zero-to-empty rule.
                            if (value is SiTimingBase.ManualValue.ManualValueString)
                                stringValue.Value = ((SiTimingBase.ManualValue.ManualValueString)value).Value;
                            if (value is SiTimingBase.ManualValue.ManualValueBoolean)
                                boolValue.Value = ((SiTimingBase.ManualValue.ManualValueBoolean)value).Value;
                            if (value is SiTimingBase.ManualValue.ManualValueInteger)
                            {
                                // Same zero-to-empty rule for integers.
                                int x = ((SiTimingBase.ManualValue.ManualValueInteger)value).Value;
                                if (x != 0)
                                    integerValue.Value = x;
                                else
                                    integerValue.Clear();
                            }
                            if (value is SiTimingBase.ManualValue.ManualValueTimeOfDay)
                            {
                                // A time of day of exactly zero is shown as empty, the same as
                                // elapsed time.
                                TimeSpan x = ((SiTimingBase.ManualValue.ManualValueTimeOfDay)value).Value;
                                if (x != TimeSpan.Zero)
                                    timeOfDayValue.Value = x;
                                else
                                    timeOfDayValue.Clear();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// if we are not in required mode (required = false in constructor), we need to manually validate
        /// to make sure that a value of zero does not result in a manual value being sent that would be accepted
        /// but ignored (that is a zero), which means that there is missing the "null" value which would replace
        /// it, leaving a zero value in the database. 
        /// </summary>
        public bool Validate()
        { 
            // Only visible controls are checked, and each check runs even after an earlier
            // failure, so every offending control gets its own error message. String, boolean and
            // choice values are not checked here.
            bool result = true;

            if (elapsedTimeValue.Visible)
            {
                // if seconds are zero (and a value is set), we always need to show a validation error
                // and prevent the form from being saved
                if (elapsedTimeValue.Value.HasValue)
                {
                    // Elapsed time and time of day compare against their types'
                    // NullEquivalentValue constants, while decimal and integer compare against a
                    // literal 0.
                    if (elapsedTimeValue.Value.Value == SiTimingBase.ManualValue.ManualValueSeconds.NullEquivalentValue)
                    {
                        elapsedTimeValue.ValidationError = "Value cannot be zero, delete if no longer required.";
                        result = false;
                    }
                }
            }

            if (decimalValue.Visible)
            {
                // if the value is zero (and a value is set), we always need to show a validation error
                // and prevent the form from being saved
                if (decimalValue.Value.HasValue)
                {
                    if (decimalValue.Value.Value == 0)
                    {
                        decimalValue.ValidationError = "Value cannot be zero, delete if no longer required.";
                        result = false;
                    }
                }
            }

            if (integerValue.Visible)
            {
                // if the value is zero (and a value is set), we always need to show a validation error
                // and prevent the form from being saved
                if (integerValue.Value.HasValue)
                {
                    if (integerValue.Value.Value == 0)
                    {
                        integerValue.ValidationError = "Value cannot be zero, delete if no longer required.";
                        result = false;
                    }
                }
            }

            if (timeOfDayValue.Visible)
            {
                // if the time of day is zero (and a value is set), we always need to show a validation error
                // and prevent the form from being saved
                if (timeOfDayValue.Value.HasValue)
                {
                    if (timeOfDayValue.Value.Value == SiTimingBase.ManualValue.ManualValueTimeOfDay.NullEquivalentValue)
                    {
                        timeOfDayValue.ValidationError = "Value cannot be zero, delete if no longer required.";
                        result = false;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// if true, allows editing of controls, if false, no editing possible
        /// </summary>
        public bool Enabled
        {
            // Write-only switch for all value controls and the description; the name box is left
            // alone and stays disabled.
            set
            {
                elapsedTimeValue.Enabled = value;
                decimalValue.Enabled = value;
                stringValue.Enabled = value;
                boolValue.Enabled = value;
                integerValue.Enabled = value;
                timeOfDayValue.Enabled = value;
                choices.Enabled = value;
                description.Enabled = value;
            }
        }

    }
}

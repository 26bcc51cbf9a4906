/*
 * Provides one editor for a single additional value, laid out on a given layout. It creates one
 * input for each value kind, plus a choice list and a description box. Setting Prototype shows
 * only the input that matches the prototype's value type, or the choice list when the prototype
 * has choices, and sets labels, required flags, time formats and choice data. ManualValue turns
 * the visible input into a value object, returning null when nothing was entered, and writes an
 * existing value back into the inputs. Prototype must be set before ManualValue is used, since
 * both accessors dereference it.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ManualValue;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;

namespace GaldaVio.SiTiming
{
	public class ModifyManualValueControl<T> where T : DataTableCacheGetCombinedEvent
	{
		public const string ManualValuePrototypeChangedError = "Additional Values available have changed.";

		private View<SiTiming, SiTimingDatabase, T> view;
		/// <summary>
		/// In single-row mode the inputs go inside their own panel, no name box is created, and the
		/// prototype's display name becomes each input's label.
		/// </summary>
		private bool singleRow;
		/// <summary>
		/// When set, the visible input becomes mandatory. The checkbox and the description are
		/// never made required.
		/// </summary>
		private bool required;
		private ManualValuePrototype prototype;
		private TextBoxText manualValueNameTextBox;
		private TextBoxTime elapsedTimeValue;
		private TextBoxDecimal decimalValue;
		private TextBoxText stringValue;
		private CheckBox boolValue;
		private TextBoxInteger integerValue;
		private TextBoxTime timeOfDayValue;
		private DropDownList<IManualValue> choices;
		private TextBoxText description;

		public ModifyManualValueControl(View<SiTiming, SiTimingDatabase, T> view, LayoutBase layoutBase, bool singleRow, bool required)
		{
			this.view = view;
			this.singleRow = singleRow;
			this.required = required;
			// Only multi-row mode creates the disabled name box, which is why later uses of it are
			// guarded by singleRow.
			if (!singleRow)
			{
				manualValueNameTextBox = new TextBoxText(layoutBase);
				manualValueNameTextBox.Enabled = false;
				manualValueNameTextBox.Required = false;

				elapsedTimeValue = new TextBoxTime(layoutBase);
				decimalValue = new TextBoxDecimal(layoutBase);
				stringValue = new TextBoxText(layoutBase);
				boolValue = new CheckBox(layoutBase);
				integerValue = new TextBoxInteger(layoutBase);
				timeOfDayValue = new TextBoxTime(layoutBase);
				choices = new DropDownList<IManualValue>(layoutBase);
				description = new TextBoxText(layoutBase);

				manualValueNameTextBox.Label = "Additional Value";
				description.Label = "Description";
			}
			else
			{
				LayoutPanel layout = new LayoutPanel(layoutBase, true);
				elapsedTimeValue = new TextBoxTime(layout);
				decimalValue = new TextBoxDecimal(layout);
				stringValue = new TextBoxText(layout);
				boolValue = new CheckBox(layout);
				integerValue = new TextBoxInteger(layout);
				timeOfDayValue = new TextBoxTime(layout);
				choices = new DropDownList<IManualValue>(layout);
				description = new TextBoxText(layout);
			}

			// The blank option lets the user leave the choice unselected, which the getter reports
			// as null.
			choices.BlankMode = DropDownListBlankMode.AddBlankOption;
			description.Required = false;
		}

		public ManualValuePrototype Prototype
		{
			get { return this.prototype; }
			set
			{
				prototype = value;

				if (!singleRow)
				{
					manualValueNameTextBox.Visible = prototype != null;
				}
				description.Visible = (prototype != null && prototype.UseDescription);
				// With a non-null prototype and no choices, at most one of these six inputs
				// matches ManualValueType. For example, ManualValueInteger shows only
				// integerValue. A prototype with choices shows only the list.
				elapsedTimeValue.Visible = (prototype != null && !prototype.GotChoices && prototype.ManualValueType == typeof(ManualValueSeconds));
				decimalValue.Visible = (prototype != null && !prototype.GotChoices && prototype.ManualValueType == typeof(ManualValueDecimal));
				stringValue.Visible = (prototype != null && !prototype.GotChoices && prototype.ManualValueType == typeof(ManualValueString));
				boolValue.Visible = (prototype != null && !prototype.GotChoices && prototype.ManualValueType == typeof(ManualValueBoolean));
				integerValue.Visible = (prototype != null && !prototype.GotChoices && prototype.ManualValueType == typeof(ManualValueInteger));
				timeOfDayValue.Visible = (prototype != null && !prototype.GotChoices && prototype.ManualValueType == typeof(ManualValueTimeOfDay));
				choices.Visible = (prototype != null && prototype.GotChoices);

				// Required follows visibility, so hidden inputs never block validation. The
				// checkbox has no required flag because it always holds a value.
				elapsedTimeValue.Required = (required && elapsedTimeValue.Visible);
				decimalValue.Required = (required && decimalValue.Visible);
				stringValue.Required = (required && stringValue.Visible);
				integerValue.Required = (required && integerValue.Visible);
				timeOfDayValue.Required = (required && timeOfDayValue.Visible);
				choices.Required = (required && choices.Visible);

				if (prototype != null)
				{
					if (!singleRow)
					{
						this.manualValueNameTextBox.Value = prototype.DisplayNameToUse;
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
						// For example, a display name "Size" with a description gives the label
						// "Size/Description".
						String valueLabel = prototype.DisplayNameToUse;
						if (prototype.UseDescription)
						{
							valueLabel += "/Description";
						}
						elapsedTimeValue.Label = valueLabel;
						decimalValue.Label = valueLabel;
						stringValue.Label = valueLabel;
						boolValue.Text = valueLabel;
						integerValue.Label = valueLabel;
						timeOfDayValue.Label = valueLabel;
						choices.Label = valueLabel;
					}

					// Time formats are read from the view's current combined event, so they are
					// refreshed each time a prototype is assigned.
					elapsedTimeValue.TimeFormat = view.DataTableCacheGet.CombinedEvent.TimeFormat(TimeFormatType.Display);
					timeOfDayValue.TimeFormat = view.DataTableCacheGet.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);

					if (prototype.GotChoices)
					{
						List<DropDownList<IManualValue>.DropDownListData> data = new List<DropDownList<IManualValue>.DropDownListData>();
						foreach (ManualValuePrototype.ManualValueChoice choice in prototype.ChoiceValues)
						{
							// Each list item pairs the choice's display text with its ready-made
							// value object.
							data.Add(new DropDownList<IManualValue>.DropDownListData(choice.ValueString, choice.ValueManualValue));
						}
						choices.Data = data.ToArray();
					}
				}
			}
		}

		public IManualValue ManualValue
		{
			get
			{
				bool gotValue = false;
				IManualValue newValue = null;
				// With choices, the selected value object itself is returned, with the description
				// written onto it, instead of a new object.
				if (prototype.GotChoices)
				{
					if (choices.ValueSelected)
					{
						gotValue = true;
						newValue = choices.Value;
						if (prototype.UseDescription)
						{
							newValue.Description = description.Value;
						}
					}
				}
				else
				{
					// Without choices, a new object is created from the prototype and named after
					// it. Only the branch matching its runtime type fills in a value.
					newValue = prototype.CreateManualValue();
					newValue.Name = prototype.Name;
					if (prototype.UseDescription)
					{
						newValue.Description = description.Value;
					}
					if (newValue is ManualValueSeconds)
					{
						if (elapsedTimeValue.Value != null)
						{
							gotValue = true;
							((ManualValueSeconds)newValue).ValueAsTimeSpan = elapsedTimeValue.Value.Value;
						}
					}
					if (newValue is ManualValueDecimal)
					{
						if (decimalValue.Value != null)
						{
							gotValue = true;
							((ManualValueDecimal)newValue).Value = decimalValue.Value.Value;
						}
					}
					if (newValue is ManualValueString)
					{
						if (!String.IsNullOrEmpty(stringValue.Value))
						{
							gotValue = true;
							((ManualValueString)newValue).Value = stringValue.Value;
						}
					}
					if (newValue is ManualValueBoolean)
					{
						// A boolean always counts as entered, so a boolean prototype never yields
						// null; an unchecked box gives false.
						gotValue = true;
						((ManualValueBoolean)newValue).Value = boolValue.Value;
					}
					if (newValue is ManualValueInteger)
					{
						if (integerValue.Value != null)
						{
							gotValue = true;
							((ManualValueInteger)newValue).Value = integerValue.Value.Value;
						}
					}
					if (newValue is ManualValueTimeOfDay)
					{
						if (timeOfDayValue.Value != null)
						{
							gotValue = true;
							((ManualValueTimeOfDay)newValue).Value = timeOfDayValue.Value.Value;
						}
					}
				}
				// Null means nothing was entered. The save paths of both views act on this result.
				if (gotValue)
				{
					return newValue;
				}
				else
				{
					return null;
				}
			}
			set
			{
				// A null value blanks every input, giving an empty form.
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
					description.Value = value.Description;
					// When the type differs from the prototype's, only the description is written
					// and the other inputs keep their previous contents.
					if (value.GetType() == prototype.ManualValueType)
					{
						if (prototype.GotChoices)
						{
							choices.Value = value;
						}
						else
						{
							if (value is ManualValueSeconds)
							{
								TimeSpan time = ((ManualValueSeconds)value).ValueAsTimeSpan;
								// A zero time, decimal or integer is left blank rather than shown.
								// This matches Validate, which rejects zero entries.
								if (time != TimeSpan.Zero)
								{
									elapsedTimeValue.Value = time;
								}
							}
							if (value is ManualValueDecimal)
							{
								decimal dec = ((ManualValueDecimal)value).Value;
								if (dec != 0)
								{
									decimalValue.Value = dec;
								}
							}
							if (value is ManualValueString)
							{
								stringValue.Value = ((ManualValueString)value).Value;
							}
							if (value is ManualValueBoolean)
							{
								boolValue.Value = ((ManualValueBoolean)value).Value;
							}
							if (value is ManualValueInteger)
							{
								int integer = ((ManualValueInteger)value).Value;
								if (integer != 0)
								{
									integerValue.Value = integer;
								}
							}
							if (value is ManualValueTimeOfDay)
							{
								TimeSpan timeOfDay = ((ManualValueTimeOfDay)value).Value;
								if (timeOfDay != TimeSpan.Zero)
								{
									timeOfDayValue.Value = timeOfDay;
								}
							}
						}
					}
				}
			}
		}

		public bool Validate()
		{
			bool valid = true;
			// Only visible inputs that hold a value are checked. Empty inputs, strings, booleans
			// and choices always pass here.
			if (elapsedTimeValue.Visible)
			{
				if (elapsedTimeValue.Value != null)
				{
					// An elapsed time equal to the type's null-equivalent value is rejected, like
					// zero for the numeric inputs.
					if (elapsedTimeValue.Value.Value == ManualValueSeconds.NullEquivalentValue)
					{
						elapsedTimeValue.ValidationError = "Value cannot be zero, delete if no longer required.";
						valid = false;
					}
				}
			}
			if (decimalValue.Visible)
			{
				if (decimalValue.Value != null)
				{
					if (decimalValue.Value.Value == 0)
					{
						decimalValue.ValidationError = "Value cannot be zero, delete if no longer required.";
						valid = false;
					}
				}
			}
			if (integerValue.Visible)
			{
				if (integerValue.Value != null)
				{
					if (integerValue.Value.Value == 0)
					{
						integerValue.ValidationError = "Value cannot be zero, delete if no longer required.";
						valid = false;
					}
				}
			}
			if (timeOfDayValue.Visible)
			{
				if (timeOfDayValue.Value != null)
				{
					if (timeOfDayValue.Value.Value == ManualValueTimeOfDay.NullEquivalentValue)
					{
						timeOfDayValue.ValidationError = "Value cannot be zero, delete if no longer required.";
						valid = false;
					}
				}
			}
			return valid;
		}

		public bool Enabled
		{
			// Write-only. It toggles all value inputs and the description, but not the name box,
			// which stays disabled.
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

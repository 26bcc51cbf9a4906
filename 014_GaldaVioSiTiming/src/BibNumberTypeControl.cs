/*
 * Edits a bib-number configuration inside a parent layout. The Value setter loads a configuration,
 * keeps it as the baseline and reactivates one colour row per stored colour. The getter builds a
 * fresh configuration, or null when bib numbers are switched off. Configure recomputes every
 * control's visibility from the visible flag, the use checkbox and the hide-for-public checkbox,
 * and runs after each of these changes. Validate checks colour rows for duplicates and, through
 * the supplied validator, refuses to switch on numeric, unique or compulsory rules that existing
 * data already breaks. Colour rows are panels created on demand and kept in a list, then switched
 * on and off through Active rather than removed.
 */
using System;
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.BibNumberTypeConfig;
using System.Drawing;

namespace GaldaVio.SiTiming
{
	public class BibNumberTypeControl
	{
        private View<SiTiming> view;
        /// <summary>
        /// Baseline set by the Value setter. Validate only checks existing data for rules that this
        /// baseline lacks, and a null baseline means every ticked rule is checked.
        /// </summary>
        private BibNumberTypeConfig bibNumberTypeConfig;
		private LayoutPanel panel;
		private CheckBox useBibNumbers;
		private TextBoxText label;
		private CheckBox numeric, unique, required, hideForPublic;
		private TextBoxText shortLabel;
		private LayoutPanel colourPanel;
		/// <summary>
		/// Rows are only ever added to this list. Rows no longer in use stay in it with Active
		/// false.
		/// </summary>
		private List<ColourRow> colourRows;
		private Button addColour;
		private Label blankRow;

        public BibNumberTypeControl(View<SiTiming> view, LayoutBase layoutBase)
		{
            this.view = view;

			panel = new LayoutPanel(layoutBase, false);

			useBibNumbers = new CheckBox(panel);
			useBibNumbers.ChangeDelegate = ChangeUseBibNumbers;

			label = new TextBoxText(panel);
			label.Label = "Label";

			numeric = new CheckBox(panel);
			numeric.Text = "Numeric only?";

			unique = new CheckBox(panel);
			unique.Text = "Ensure unique?";

			required = new CheckBox(panel);
			required.Text = "Compulsory?";

			hideForPublic = new CheckBox(panel);
			hideForPublic.Text = "Hide from Public?";
			hideForPublic.ChangeDelegate = ChangeHideForPublic;

			shortLabel = new TextBoxText(panel);
			shortLabel.Label = "Short Public Label";
			shortLabel.Required = false;

			colourPanel = new LayoutPanel(panel, false);

			colourRows = new List<ColourRow>();

			addColour = new Button(panel);
			addColour.Text = "Add Colour";
			addColour.SetImage("Plus.gif");
			addColour.ClickDelegate = AddColour;

			blankRow = new Label(layoutBase);

		}

		private void ChangeUseBibNumbers()
		{
			Configure();
		}

		private void ChangeHideForPublic()
		{
			Configure();
		}

		private void AddColour()
		{
			NextAvailableColourRow().Active = true;
		}

		public BibNumberTypeConfig Value
		{
			get
			{
				// When the use checkbox is clear, the remaining fields are ignored and no
				// configuration is returned.
				if (!useBibNumbers.Value) return null;

                BibNumberTypeConfig bibNumberTypeConfig = new BibNumberTypeConfig();
				bibNumberTypeConfig.Label = label.Value;
				bibNumberTypeConfig.Numeric = numeric.Value;
				bibNumberTypeConfig.Unique = unique.Value;
				bibNumberTypeConfig.Required = required.Value;
				bibNumberTypeConfig.HideForPublic = hideForPublic.Value;
				bibNumberTypeConfig.ShortLabel = shortLabel.Value;
				List<BibNumberTypeConfigColour> colours = new List<BibNumberTypeConfigColour>();
				// Only active rows contribute. If none are active, Colour is left unset rather
				// than set to an empty array.
				foreach(ColourRow colourRow in colourRows) if(colourRow.Active) colours.Add(colourRow.Value);
				if (colours.Count > 0)
				{
					BibNumberTypeConfigColour[] coloursData = colours.ToArray();
					// Sorted by Name with string.CompareTo, so for example rows entered as "Red"
					// then "Blue" are stored as "Blue", "Red".
					Array.Sort(coloursData, (x, y) => x.Name.CompareTo(y.Name)); //Ensure colours in alphabetical order
					bibNumberTypeConfig.Colour = coloursData;
				}
				return bibNumberTypeConfig;
			}
			set
			{
                this.bibNumberTypeConfig = value;

				// Deactivating every row first keeps colours from a previously loaded
				// configuration from surviving this one.
				foreach (ColourRow colourRow in colourRows) colourRow.Active = false; //Clear any previous

				useBibNumbers.Value = value != null;
				if(value != null)
				{
					label.Value = value.Label;
					numeric.Value = value.Numeric;
					unique.Value = value.Unique;
					required.Value = value.Required;
					hideForPublic.Value = value.HideForPublic;
					shortLabel.Value = value.ShortLabel;
					if(value.Colour != null)
					{
						foreach(BibNumberTypeConfigColour colour in value.Colour)
						{
							// The previous row was just set active, so each call here yields a
							// different row and each stored colour gets its own row.
							ColourRow colourRow = NextAvailableColourRow();
							colourRow.Active = true;
							colourRow.Value = colour;
						}
					}
				}
				Configure();
			}
		}

		/// <summary>
		/// Only a trailing inactive row is reused. For example, rows [active, inactive, active]
		/// return a new row, while [active, inactive] return the second. New colours therefore
		/// always appear after every active row.
		/// </summary>
		private ColourRow NextAvailableColourRow()
		{
			ColourRow nextAvailableColourRow = null;
			foreach (ColourRow colourRow in colourRows)
			{
				if (!colourRow.Active)
				{
					nextAvailableColourRow = colourRow;
				}
				else nextAvailableColourRow = null;
			}
			// The ColourRow constructor adds the new row to colourRows itself.
			if (nextAvailableColourRow == null) nextAvailableColourRow = new ColourRow(this);
			return nextAvailableColourRow;
		}

		public string LabelPart
		{
			set
			{
				useBibNumbers.Text = "Use " + value + " Bib Numbers?";
			}
		}

		private bool visible = true;

		public bool Visible
		{
			set
			{
				visible = value;
				Configure();
			}
		}

		private void Configure()
		{
			useBibNumbers.Visible = visible;
			// The border is drawn only while the control is shown and bib numbers are switched on.
			panel.Border = visible && useBibNumbers.Value;
			label.Visible = visible && useBibNumbers.Value;
			label.Required = visible && useBibNumbers.Value;
			numeric.Visible = visible && useBibNumbers.Value;
			unique.Visible = visible && useBibNumbers.Value;
			required.Visible = visible && useBibNumbers.Value;
			unique.Visible = visible && useBibNumbers.Value;
			hideForPublic.Visible = visible && useBibNumbers.Value;
			// The short public label is pointless when numbers are hidden from the public, so it
			// is hidden then too.
			shortLabel.Visible = visible && useBibNumbers.Value && !hideForPublic.Value;
			foreach (ColourRow colourRow in colourRows)
			{
				colourRow.Visible = visible && useBibNumbers.Value;
			}
			addColour.Visible = visible && useBibNumbers.Value;

		}

		public bool Validate(BibNumberTypeValidatorBase validator)
		{
			bool ok = true;

			if(useBibNumbers.Value)
			{
				// Every check runs even after one fails, so all offending controls get their error
				// marked in one pass.
				if(!ColourRow.Validate(this)) ok = false;

				if (numeric.Value)
				{
					// Existing bib numbers are only checked when the rule is being switched on. If
					// the baseline already had the rule, the data is not rechecked.
					if (bibNumberTypeConfig == null || !bibNumberTypeConfig.Numeric)
					{
						if (validator.AnyNonNumericBibNumbers())
						{
							numeric.ValidationError =
								"You cannot change the event to use numberic bib numbers as non-numeric bib numbers exist.";
							ok = false;
						}
					}
				}

				if (unique.Value)
				{
					if (bibNumberTypeConfig == null || !bibNumberTypeConfig.Unique)
					{
						if (validator.AnyDuplicateBibNumbers())
						{
							unique.ValidationError =
								"You cannot change the event to use unique bib numbers as duplicates exist.";
							ok = false;
						}
					}
				}

				if (required.Value)
				{
					if (bibNumberTypeConfig == null || !bibNumberTypeConfig.Required)
					{
						if (validator.AnyEntriesWithoutBibNumber())
						{
							required.ValidationError =
								"You cannot change the event to use compulsory bib numbers as there are entries without them.";
							ok = false;
						}
					}
				}
			}

			return ok;
		}

		private class ColourRow : LayoutPanel
		{
			private bool active;
			private TextBoxText name;
			private TextBoxBrowseColour colour;
			private Button removeColour;

			public static bool Validate(BibNumberTypeControl bibNumberTypeControl)
			{
				bool ok = true;

				// Names are compared with List.Contains, which is exact and case-sensitive, so
				// "Red" and "red" do not count as duplicates.
				List<string> names = new List<string>();
				List<int> colours = new List<int>();

				foreach(ColourRow colourRow in bibNumberTypeControl.colourRows)
				{
					if(colourRow.Active)
					{
						if(!String.IsNullOrEmpty(colourRow.name.Value))
						{
							if(!names.Contains(colourRow.name.Value)) names.Add(colourRow.name.Value);
							else
							{
								colourRow.name.ValidationError = "This is a duplicate.";
								ok = false;
							}
						}
						if(colourRow.colour.Value.HasValue)
						{
							// Colours are compared by their ARGB integer, so two colours differing
							// only in alpha are treated as distinct.
							int colourValue = colourRow.colour.Value.Value.ToArgb();

							if(!colours.Contains(colourValue)) colours.Add(colourValue);
							else
							{
								colourRow.colour.ValidationError = "This is a duplicate.";
								ok = false;
							}
						}
					}
				}

				return ok;
			}

			public ColourRow(BibNumberTypeControl bibNumberTypeControl)
				: base(bibNumberTypeControl.colourPanel, true)
			{
				bibNumberTypeControl.colourRows.Add(this);

				name = new TextBoxText(this);
				name.Length = 20;

				colour = new TextBoxBrowseColour(this);

				removeColour = new Button(this);
				removeColour.Text = "Remove Colour";
				removeColour.SetImage("Minus.gif");
				removeColour.ClickDelegate = RemoveColour;
			}

			private void RemoveColour()
			{
				Active = false;
			}

			public bool Active
			{
				get { return active; }
				set
				{
					active = value;
					Configure();
				}
			}

			public BibNumberTypeConfigColour Value
			{
				get
				{
					// Inactive rows yield null. The outer Value getter only asks active rows
					// anyway.
					if (!active) return null;

					BibNumberTypeConfigColour bibNumberTypeConfigColour = new BibNumberTypeConfigColour();
					bibNumberTypeConfigColour.Name = name.Value;
					// Assumes a colour is chosen. Active, visible rows make the colour required,
					// so validation ensures this before the value is read.
					bibNumberTypeConfigColour.Value = colour.Value.Value.ToArgb();
					return bibNumberTypeConfigColour;
				}
				set
				{
					// A null value empties both fields, leaving the row blank for reuse.
					if (value == null)
					{
						name.Value = null;
						colour.Value = null;
						return;
					}

					name.Value = value.Name;
					colour.Value = Color.FromArgb(value.Value);
				}
			}

			private bool visible = true;

			public bool Visible
			{
				set
				{
					visible = value;
					Configure();
				}
			}

			private void Configure()
			{
				// Required follows visibility, so hidden or inactive rows are never marked as
				// needing input.
				name.Visible = visible && active;
				name.Required = visible && active;
				colour.Visible = visible && active;
				colour.Required = visible && active;
				removeColour.Visible = visible && active;
			}
		}
	}
}

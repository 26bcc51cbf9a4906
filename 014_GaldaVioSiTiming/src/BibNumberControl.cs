/*
 * Shows a bib number text box and an optional colour drop-down in one layout panel, and converts
 * between them and a BibNumberAndColour value. Configure must run first. It stores the bib type
 * config, which decides which controls show, which colours are offered and what the label says.
 * With no config, Value returns NoBib and Validate passes. Validate passes the current Value to
 * BibNumberTable's full check and shows any error on the number box.
 */
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase.BibNumberTypeConfig;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class BibNumberControl
    {
        /// <summary>
        /// Null until Configure is given a config; null means no bib number is taken and Validate
        /// always returns true.
        /// </summary>
        BibNumberTypeConfig bibNumberTypeConfig;

        /// <summary>
        /// Optional caller callback, run by ExitNumber when the number box raises its exit event;
        /// it may stay null.
        /// </summary>
        TextBox.TextBoxFocusDelegate exitDelegate;
        TextBoxText number;
        DropDownList<System.Drawing.Color> colour;

        bool enabled = true;

        public BibNumberControl(LayoutBase layoutBase)
        {
            LayoutPanel layoutPanel = new LayoutPanel(layoutBase, true);

            number = new TextBoxText(layoutPanel);
            number.Length = 10;
            // The box itself does not require a value; bib rules are checked in Validate instead.
            number.Required = false;
            number.ExitDelegate = ExitNumber;

            colour = new DropDownList<System.Drawing.Color>(layoutPanel);
            // The blank option lets the user choose no colour, which the Value getter turns into a
            // null colour because nothing is selected.
            colour.BlankMode = DropDownListBlankMode.AddBlankOption;
            colour.Required = false;
        }

        public TextBox.TextBoxFocusDelegate ExitDelegate
        {
            set
            {
                exitDelegate = value;
            }
        }

        void ExitNumber(TextBox textBox)
        {
            if (exitDelegate != null)
            {
                exitDelegate(textBox);
            }
        }

        public void Configure(BibNumberTypeConfig bibNumberTypeConfig)
        {
            this.bibNumberTypeConfig = bibNumberTypeConfig;

            // Each configured colour becomes one entry, with its ARGB integer turned into a Color.
            // With a null config or a null colour list the list stays empty and the drop-down is
            // hidden.
            List<DropDownList<System.Drawing.Color>.DropDownListData> colourList = new List<DropDownList<System.Drawing.Color>.DropDownListData>();
            if (bibNumberTypeConfig != null && bibNumberTypeConfig.Colour != null)
            {
                foreach (var colourConfig in bibNumberTypeConfig.Colour)
                {
                    colourList.Add(new DropDownList<System.Drawing.Color>.DropDownListData(colourConfig.Name, System.Drawing.Color.FromArgb(colourConfig.Value)));
                }
            }
            colour.Data = colourList.ToArray();
            colour.Visible = colourList.Count > 0;

            number.Visible = bibNumberTypeConfig != null;
            if (bibNumberTypeConfig != null)
            {
                // With a config label of Bib and two colours the label reads Bib/Colour; with no
                // colours it is just Bib.
                number.Label = bibNumberTypeConfig.Label + (colourList.Count > 0 ? "/Colour" : string.Empty);
            }
        }

        public BibNumberAndColour Value
        {
            get
            {
                if (bibNumberTypeConfig == null)
                {
                    return BibNumberAndColour.NoBib;
                }
                else
                {
                    System.Nullable<System.Drawing.Color> colourValue = default(System.Nullable<System.Drawing.Color>);
                    if (colour.ValueSelected)
                    {
                        colourValue = colour.Value;
                    }

                    return new BibNumberAndColour(number.Value, colourValue);
                }
            }
            // The number is written even when no config is set; a null colour clears the drop-down
            // rather than keeping an earlier choice.
            set
            {
                number.Value = value.Number;
                if (value.Colour.HasValue)
                {
                    colour.Value = value.Colour.Value;
                }
                else
                {
                    colour.Clear();
                }
            }
        }

        public bool Validate(BibNumberTypeValidatorBase validator, BibNumberTable existing)
        {
            bool result = true;

            if (bibNumberTypeConfig != null)
            {
                // A null or empty error string means the bib passed; otherwise the message is
                // shown against the number box and the method returns false.
                string error = BibNumberTable.ValidateBibNumberFull(bibNumberTypeConfig, validator, Value, existing);
                if (!string.IsNullOrEmpty(error))
                {
                    number.ValidationError = error;

                    result = false;
                }
            }

            return result;
        }

        public bool Enabled
        {
            get
            {
                return this.enabled;
            }
            set
            {
                this.enabled = value;
                number.Enabled = value;
                colour.Enabled = value;
            }
        }
    }
}

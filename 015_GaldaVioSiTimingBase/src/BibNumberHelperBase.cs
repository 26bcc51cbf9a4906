/*
 * Bib numbers are handled here as text with an optional colour. An abstract validator checks
 * existing bib numbers before an event's bib type configuration is changed, and a base table class
 * offers static helpers that build labels and display strings for bibs. FullValidateConfig uses
 * the three abstract checks that subclasses supply. The two display helpers share the "/"
 * separator, and in public mode both stop at the first item that gives a result.
 */
using GaldaVio.Data;
using GaldaVio.SiTimingBase.BibNumberTypeConfig;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GaldaVio.SiTimingBase
{
    public struct BibNumberAndColour
    {
        public string Number;
        public Color? Colour;

        /// <summary>
        /// Empty number and no colour; BibNumberForDisplayConcatenate returns this when no bib is
        /// shown.
        /// </summary>
        public static BibNumberAndColour NoBib { get { return new BibNumberAndColour(string.Empty, null); } }

        public BibNumberAndColour(string number, Color? colour)
        {
            Number = number;
            Colour = colour;
        }
    }

    public abstract class BibNumberTypeValidatorBase
    {
        public const string NumericNotAllowedError = "You cannot change the event to use numberic bib numbers as non-numeric bib numbers exist.";
        public const string UniqueNotAllowedError = "You cannot change the event to use unique bib numbers as duplicates exist.";
        public const string RequiredNotAllowedError = "You cannot change the event to use compulsory bib numbers as there are entries without them.";

        /// <summary>
        /// A LIKE pattern in bracket syntax that matches any value holding at least one character
        /// outside 0-9.
        /// </summary>
        protected const string LikeNonNumericValue = "%[^0-9]%";

        public abstract bool AnyNonNumericBibNumbers();
        public abstract bool AnyDuplicateBibNumbers();
        public abstract bool AnyEntriesWithoutBibNumber();

        /// <summary>
        /// A null config passes. Each check runs only when its flag is set, in the order numeric,
        /// unique, required. The first check that fails throws InvalidOperationException with the
        /// matching message, so a call either returns true or throws.
        /// </summary>
        public bool FullValidateConfig(BibNumberTypeConfig.BibNumberTypeConfig bibNumberTypeConfig)
        {
            bool valid = true; // Everything OK for now

            if (bibNumberTypeConfig != null)
            {
                if (bibNumberTypeConfig.Numeric && AnyNonNumericBibNumbers())
                {
                    // Not valid for this to be a numberic bib type - there are non-numberic bib numbers
                    throw new InvalidOperationException(NumericNotAllowedError);
                }

                if (bibNumberTypeConfig.Unique && AnyDuplicateBibNumbers())
                {
                    // Not valid for this to be a unique bib type - there are duplicate bib numbers
                    throw new InvalidOperationException(UniqueNotAllowedError);
                }

                if (bibNumberTypeConfig.Required && AnyEntriesWithoutBibNumber())
                {
                    // Not valid for this to be a required bib type
                    throw new InvalidOperationException(RequiredNotAllowedError);
                }
            }

            return valid;
        }

        // This is overriden in Event and Entry - when a bib number is entered
        public abstract BibNumberTable[] CheckForDuplicateBibNumbers(BibNumberAndColour bibNumber);
    }

    public abstract class BibNumberTableBase : DataTable<SiTimingDatabase>
    {
        protected const string BibNumberTypeLabelRelay = "Bib Number";
        private const string BibNumberConcatenateSeparator = "/";

        /// <summary>
        /// Null configs are skipped. When not for the public, the Label of every config is joined,
        /// e.g. labels "A" and "B" give "A/B". For the public, the first config not hidden returns
        /// its ShortLabel, or its Label if the short one is empty, and the rest are ignored. An
        /// empty string comes back if nothing qualifies.
        /// </summary>
        protected static string BibNumberTypeLabelConcatenate(BibNumberTypeConfig.BibNumberTypeConfig[] bibNumberTypesApplicable, bool forPublic)
        {
            List<string> strings = new List<string>();
            foreach (BibNumberTypeConfig.BibNumberTypeConfig bibNumberType in bibNumberTypesApplicable)
            {
                if (bibNumberType == null)
                {
                    continue;
                }

                if (!forPublic)
                {
                    strings.Add(bibNumberType.Label);
                }
                else if (!bibNumberType.HideForPublic)
                {
                    return (!String.IsNullOrEmpty(bibNumberType.ShortLabel)) ? bibNumberType.ShortLabel : bibNumberType.Label;
                }
            }

            if (strings.Count == 0)
            {
                return string.Empty;
            }
            else
            {
                return String.Join(BibNumberConcatenateSeparator, strings.ToArray());
            }
        }

        /// <summary>
        /// Each inner array is one set of bibs. In a set, bibs with a type config, a non-empty
        /// number and, for the public, a type not hidden are joined with "/". For the public, the
        /// first set with any number is returned alone. Otherwise all sets are joined, e.g.
        /// ["1234","5678"] and ["99"] give "1234/5678/99".
        /// </summary>
        protected static BibNumberAndColour BibNumberForDisplayConcatenate(BibNumberTable[][] bibsApplicable, bool forPublic)
        {
            List<string> bibDisplayStrings = new List<string>();
            Color? colour = null;

            foreach (BibNumberTable[] subBibNumbersApplicable in bibsApplicable)
            {
                List<string> bibNumberStrings = new List<string>();

                foreach (BibNumberTable bibNumber in subBibNumbersApplicable)
                {
                    if (bibNumber.BibNumberTypeConfig != null)
                    {
                        if (!forPublic || !bibNumber.BibNumberTypeConfig.HideForPublic)
                        {
                            if (!string.IsNullOrEmpty(bibNumber.BibNumberAndColour.Number))
                            {
                                bibNumberStrings.Add(bibNumber.BibNumberAndColour.Number);
                                // Colour comes only from the first shown bib whose type config
                                // sets a colour, and only while no earlier set has been added, so
                                // later bibs never replace it.
                                if (bibNumber.BibNumberTypeConfig.Colour != null && bibDisplayStrings.Count == 0 && colour == null)
                                {
                                    colour = bibNumber.BibNumberAndColour.Colour;
                                }
                            }
                        }
                    }
                }

                if (bibNumberStrings.Count > 0)
                {
                    string displayString = String.Join(BibNumberConcatenateSeparator, bibNumberStrings.ToArray());

                    if (forPublic)
                    {
                        // Returning here skips every later set, so earlier sets take priority.
                        return new BibNumberAndColour(displayString, colour); // For the public we only want the highest bib displayed
                    }

                    bibDisplayStrings.Add(displayString); // We add each set of bibs together (i.e. "1234/5678" and "5555555/93939")
                }
            }

            if (bibDisplayStrings.Count == 0)
            {
                return BibNumberAndColour.NoBib;
            }
            else
            {
                return new BibNumberAndColour(String.Join(BibNumberConcatenateSeparator, bibDisplayStrings.ToArray()), colour);
            }
        }

        public BibNumberTableBase(Database database, string tableName)
            : base(database, tableName, true)
        { }
    }
}

using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using GaldaVio.Data;
using GaldaVio.Base;
using System.Drawing;
using GaldaVio.SiTimingBase.BibNumberTypeConfig;

namespace GaldaVio.SiTimingBase
{
	/// <summary>
	/// Encapsulates bib number validation.
	/// Note that a parameterless constructor <b>MUST</b> be defined to support table restoring.
	/// </summary>
	public abstract class BibNumberTable : BibNumberTableBase
	{
		/// <summary>
		/// Method to compare two bib numbers to allow sorting.
		/// Bib numbers are split up into numeric/non-numeric parts and compared in that way.
		/// Nulls can be first or last.
		/// </summary>
		public static int CompareBibNumbers(BibNumberAndColour x, BibNumberAndColour y, bool nullsFirst)
		{
			// Starts at 0 so that two empty numbers, or two numbers whose segments all match,
			// compare as equal.
			int result = 0;
			if (string.IsNullOrEmpty(x.Number) && string.IsNullOrEmpty(y.Number))
			{
				result = 0;
			}
			else if (string.IsNullOrEmpty(x.Number) && !string.IsNullOrEmpty(y.Number))
			{
				// An empty number is ordered against a non-empty one by nullsFirst alone, and its
				// colour is ignored; colour never affects ordering anywhere in this method.
				result = nullsFirst ? -1 : +1;
			}
			else if (!string.IsNullOrEmpty(x.Number) && string.IsNullOrEmpty(y.Number))
			{
				result = nullsFirst ? +1 : -1;
			}
			else
			{
				// split bib numbers into alphabetic and numeric sections
				string[] xSegments = CommonFunctions.StringSplitByCharacterType(x.Number, BibNumberSplitCharacterTypes);
				// Splitting on underscore, dash and other punctuation gives segments; for example
				// "A-12" gives "A" and "12", so "A-9" sorts before "A-12".
				string[] ySegments = CommonFunctions.StringSplitByCharacterType(y.Number, BibNumberSplitCharacterTypes);

				// identify mismatch and use that for comparison (assumes segment positions are the same in each number)
				for (int idx = 0; idx < Math.Min(xSegments.Length, ySegments.Length); idx++)
				{
					int xInt;
					// Each segment is tested separately, so "9" and "12" compare as numbers (9
					// before 12) rather than as text ("12" before "9").
					bool xIsInt = int.TryParse(xSegments[idx], out xInt);

					int yInt;
					bool yIsInt = int.TryParse(ySegments[idx], out yInt);

					if (xIsInt && yIsInt)
					{
						result = xInt.CompareTo(yInt);
					}
					else if (xIsInt && !yIsInt)
					{
						// At the same position a numeric segment always sorts before a non-numeric
						// one, so "5" comes before "B".
						result = -1;
					}
					else if (!xIsInt && yIsInt)
					{
						result = +1;
					}
					else
					{
						// Two non-numeric segments use culture-sensitive string comparison, so the
						// result can depend on the current culture.
						result = xSegments[idx].CompareTo(ySegments[idx]);
					}

					if (result != 0)
					{
						break;
					}
				}

				// compare based on shortest list if longest has matched so far
				if (result == 0)
				{
					// When every shared segment matches, the number with fewer segments sorts
					// first; for example "A" comes before "A-1".
					result = xSegments.Length.CompareTo(ySegments.Length);
				}
			}
			return result;
		}

		/// <summary>
		/// Validate the format according to config only (does not validate uniqueness).
		/// </summary>
		public static string ValidateBibNumberFormatOnly(BibNumberTypeConfig.BibNumberTypeConfig config, BibNumberAndColour bibNumber)
		{
			string message = null;
			// A null config means the table has no bib numbers, so any value at all is rejected,
			// while empty passes.
			if (config == null)
			{
				// bib numbers not permitted
				if (!string.IsNullOrEmpty(bibNumber.Number))
				{
					message = "Bib numbers not permitted.";
				}
			}
			else
			{
				// bib numbers permitted
				if (string.IsNullOrEmpty(bibNumber.Number))
				{
					// no value
					if (config.Required)
					{
						message = config.Label + " is required.";
					}
					else if (bibNumber.Colour != null)
					{
						// A colour with no number is rejected only when a number is optional; a
						// required number reports the missing number instead.
						message = config.Label + " cannot have a colour without a number.";
					}
				}
				else
				{
					// have a value
					if (config.Numeric && (!bibNumber.Number.IsInt32()))
					{
						message = config.Label + " is not numeric.";
					}
				}
			}
			return message;
		}



		/// <summary>
		/// Validate a bib record against config (null if it is both permitted and has a value),
		/// if config gives uniqueness, also validate this.
		/// </summary>
		public static string ValidateBibNumberFull(BibNumberTypeConfig.BibNumberTypeConfig config, BibNumberTypeValidatorBase validator, BibNumberAndColour bibNumber, BibNumberTable existing)
		{
			string message = ValidateBibNumberFormatOnly(config, bibNumber);
			// The uniqueness check runs only when format validation passed and a number is
			// present, so empty numbers never clash with each other.
			if (string.IsNullOrEmpty(message) && (config != null) && config.Unique && !string.IsNullOrEmpty(bibNumber.Number))
			{
				// check for other bib records that duplicate
				BibNumberTable[] duplicates = validator.CheckForDuplicateBibNumbers(bibNumber);
				bool isDuplicate = false;
				// Two or more matches are always a clash, even if one of them is this record.
				if (duplicates.Length > 1)
				{
					// multiple records with same number
					isDuplicate = true;
				}
				// A single match is allowed only when it is the record being validated, so
				// re-saving an unchanged record does not report itself as a duplicate.
				if ((duplicates.Length == 1) && (duplicates[0] != existing))
				{
					// is a duplicate unless it is the same record
					isDuplicate = true;
				}
				if (isDuplicate)
				{
					message = config.Label + " must be unique.";
				}
			}
			return message;
		}

		/// <summary>
		/// Convert a colour string to a Color (null if config colour string is empty or not found).
		/// </summary>
		public static Color? GetBibNumberColourFromColourString(BibNumberTypeConfig.BibNumberTypeConfig config, string colourString)
		{
			Color? result = null;
			if (!string.IsNullOrEmpty(colourString) && (config != null) && (config.Colour != null))
			{
				// has a non-empty colour string
				string colourStringLower = colourString.ToLower();
				// Colour names are matched case-insensitively, and the first matching entry in
				// config order wins.
				BibNumberTypeConfigColour configColour = Array.Find(config.Colour, findConfigColour => (findConfigColour.Name.ToLower() == colourStringLower));
				if (configColour != null)
				{
					result = Color.FromArgb(configColour.Value);
				}
			}
			return result;
		}

		/// <summary>
		/// Convert a Color to a colour string (null if config empty or colour not present).
		/// </summary>
		public static string GetBibNumberColourStringFromColour(BibNumberTypeConfig.BibNumberTypeConfig config, Color? colour)
		{
			string result = null;
			if ((colour != null) && (config != null) && (config.Colour != null))
			{
				// has a colour
				BibNumberTypeConfigColour configColour = Array.Find(config.Colour, findConfigColour => (findConfigColour.Value == colour.Value.ToArgb()));
				if (configColour != null)
				{
					result = configColour.Name;
				}
			}
			return result;
		}

		/// <summary>
		/// List of character types to use when splitting bib numbers for sorting (uses dot,connect,dash,other).
		/// </summary>
		private static readonly UnicodeCategory[] BibNumberSplitCharacterTypes = new UnicodeCategory[]
		{
			UnicodeCategory.ConnectorPunctuation,	// [Pc] Connector punctuation character, for example, an underscore.
			UnicodeCategory.DashPunctuation,		// [Pd] Dash or hyphen punctuation character.
			UnicodeCategory.OtherPunctuation,		// [Po] Other punctuation character.
		};

		/// <summary>
		/// Size of field to store bib number values in.
		/// </summary>
		public const int BibNumberSize = 10;
		/// <summary>
		/// Size of field to store bib number colour values in.
		/// </summary>
		public const int BibNumberColourSize = 20;

		protected DataFieldStringNullable bibNumber;
		protected DataFieldStringNullable bibNumberColour;

		/// <summary>
		/// Configuration for this table.
		/// </summary>
		public abstract BibNumberTypeConfig.BibNumberTypeConfig BibNumberTypeConfig { get; }

		/// <summary>
		/// Validator object for this table (if validation isn't in the table class itself);
		/// </summary>
		protected abstract BibNumberTypeValidatorBase BibNumberTypeValidator { get; }

		/// <summary>
		/// Constructor.
		/// </summary>
		public BibNumberTable(Database database, string tableName)
			: base(database, tableName)
		{
		}

		/// <summary>
		/// To be called by subclass fields that have bib number fields.
		/// </summary>
		protected void CreateBibNumberFields()
		{
			bibNumber = new DataFieldStringNullable(this, "BibNumber", BibNumberSize, false);
			bibNumberColour = new DataFieldStringNullable(this, "BibNumberColour", BibNumberColourSize, false);
		}

		/// <summary>
		/// Get/set combined bib number and colour object.
		/// </summary>
		public BibNumberAndColour BibNumberAndColour
		{
			get
			{
				// The stored colour string is resolved through the current config, so a name the
				// config no longer defines reads back as no colour.
				return new BibNumberAndColour(bibNumber.Value, GetBibNumberColourFromColourString(BibNumberTypeConfig, bibNumberColour.Value));
			}
			set
			{
				bibNumber.Value = value.Number;
				// A colour the config cannot name is stored as null, so an unknown colour is
				// dropped silently rather than rejected.
				bibNumberColour.Value = GetBibNumberColourStringFromColour(BibNumberTypeConfig, value.Colour);
			}
		}

		// internal validation

		/// <summary>
		/// Validate bib record before saving.
		/// </summary>
		protected override void SaveValidate()
		{
			// call super first to reset next index etc
			base.SaveValidate();

			// internal validation
			if (!IsRestoring)
			{
				// configure what is permitted/required in the table
				string validation = ValidateBibNumberFull(BibNumberTypeConfig, BibNumberTypeValidator, BibNumberAndColour, this);

				// results of validation - validation failed
				if (!string.IsNullOrEmpty(validation))
				{
					throw new InvalidOperationException(validation);
				}
			}
		}

		protected override void EnforceFieldValues()
		{
			base.EnforceFieldValues();
			// Runs on every field enforcement; with no config the bib and colour are blanked
			// before save validation would reject them.
			if (EnforceBibNumberBlank && (BibNumberTypeConfig == null))
			{
				BibNumberAndColour = BibNumberAndColour.NoBib;
			}
		}

		/// <summary>
		/// Subclasses override this to keep bib values when the config is null.
		/// </summary>
		protected virtual bool EnforceBibNumberBlank => true;

	}
}

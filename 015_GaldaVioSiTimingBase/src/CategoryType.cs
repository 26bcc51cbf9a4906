/*
 * Expands a category configuration into a dictionary that maps each category code to its gender
 * and age requirements. The dictionary is built only in the constructor, which expands fixed
 * codes, gender codes and age bands, and combines age codes with each gender where both are given.
 * Its keys are copied once into an array, which then drives validation, sorting and the choice
 * between a fixed dropdown and an editable combobox. Lookups run both ways: from genders and dates
 * of birth to the first matching category, and from a category back to the genders and date of
 * birth it implies. A nested field class rebuilds the category type each time its stored XML
 * config is set.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.SiTimingBase.CategoryTypeConfig;

namespace GaldaVio.SiTimingBase
{
	public class CategoryType
	{
		// fixed can't have too many, otherwise the grid editor will not show them all in a dropdown
        // if there are more than MaxCategoriesFixedList it must be an editable combobox
        private const int  MaxCategoriesFixedList = 30;

		private int maxLength;
		private string label;
		private string labelForPrinting;
		private bool capsLock;
		private RequiredField categoryRequired;
		private int openAge;
		private int openMinYears;
		private string autoConvertedFrom;
		/// <summary>
		/// Keys are the generated category codes. AddCategory rejects duplicates, so each code has
		/// exactly one Requirements entry.
		/// </summary>
		private Dictionary<string, Requirements> categoriesToRequirements = new Dictionary<string, Requirements>();
		/// <summary>
		/// Snapshot of the dictionary keys, taken at the end of the constructor and never changed
		/// afterwards.
		/// </summary>
		private string[] validCategories;

		/// <summary>
		/// Returns null when there is no config, so callers get no category type rather than an
		/// empty one.
		/// </summary>
		public static CategoryType GetCategoryType(CategoryTypeConfig.CategoryTypeConfig categoryTypeConfig, int maxLength)
		{
			if (categoryTypeConfig != null)
				return new CategoryType(categoryTypeConfig, maxLength);
			else
				return null;
		}

		/// <summary>
		/// Only the code arrays are compared, element by element and in order; labels, caps lock,
		/// open settings and requirements are ignored. For example, {"A","B"} and {"B","A"} count
		/// as different.
		/// </summary>
		public static bool CategoryTypesEqual(CategoryType x, CategoryType y)
		{
			if (x == null && y == null)
				return true;
			if (x != null && y == null)
				return false;
			if (x == null && y != null)
				return false;
			if (x.ValidCategories.Length != y.ValidCategories.Length)
				return false;
			for (int i = 0; i < x.ValidCategories.Length; i++)
			{
				if (x.ValidCategories[i] != y.ValidCategories[i])
					return false;
			}
			return true;
		}

		/// <summary>
		/// maxLength and capsLock are assigned before the mapping loop because AddCategory checks
		/// every generated code against them.
		/// </summary>
		private CategoryType(CategoryTypeConfig.CategoryTypeConfig config, int maxLength)
		{
			this.maxLength = maxLength;
			label = config.Label;
			labelForPrinting = config.LabelPrinting;
			capsLock = config.CapsLock;
			categoryRequired = config.CategoryRequired;
			openAge = config.OpenAge;
			openMinYears = config.OpenMinYears;
			autoConvertedFrom = config.AutoConvertedFrom;
			// A mapping takes one of four shapes: no age or gender mapping gives a single ad hoc
			// code, gender alone gives one code per gender, age alone gives the age codes, and age
			// with gender gives every age code for each gender.
			if (config.CategoryMapping != null)
			{
				foreach (CategoryMapping categoryMapping in config.CategoryMapping)
				{
					if (categoryMapping.AgeMappings == null)
					{
						if (categoryMapping.GenderMappings == null)
						{
							// An empty ad hoc code is skipped. A non-empty one gets all-null
							// requirements, so CategoryFromGenderDateOfBirths never selects it.
							if (!String.IsNullOrEmpty(categoryMapping.AdhocCategoryCode))
								AddCategory(categoryMapping.AdhocCategoryCode, new Requirements(null, null, null, null, null, null));
						}
						else
						{
							foreach (GenderMapping genderMapping in categoryMapping.GenderMappings.GenderMapping)
							{
								AddCategory(genderMapping.ResultingGenderCode, new Requirements(genderMapping.GenderRequirement, null, null, null, genderMapping.ResultingGenderCode, null));
							}
						}
					}
					else
					{
						if (categoryMapping.GenderMappings == null)
						{
							AddAgeCodes(categoryMapping.AgeMappings, null);
						}
						else
						{
							foreach (GenderMapping genderMapping in categoryMapping.GenderMappings.GenderMapping)
							{
								AddAgeCodes(categoryMapping.AgeMappings, genderMapping);
							}
						}
					}
				}
			}
			List<string> list = new List<string>();
			foreach (string category in categoriesToRequirements.Keys)
			{
				list.Add(category);
			}
			validCategories = list.ToArray();
		}

		/// <summary>
		/// A fixed code is added as it stands. A band is split into consecutive ranges of BandYears
		/// years, each becoming its own code.
		/// </summary>
		private void AddAgeCodes(AgeMappings ageMappings, GenderMapping gender)
		{
			foreach (AgeMapping ageMapping in ageMappings.AgeMapping)
			{
				AgeMappingAgeFixedCode ageMappingAgeFixedCode = ageMapping.Item as AgeMappingAgeFixedCode;
				if (ageMappingAgeFixedCode != null)
				{
					AddAgeCode(ageMappingAgeFixedCode.ResultingAgeCode, ageMappingAgeFixedCode.AgeRequirement, ageMappings.EntryAge, ageMappings.AgeAt, gender);
				}
				else
				{
					AgeMappingAgeBand ageMappingAgeBand = ageMapping.Item as AgeMappingAgeBand;
					if (ageMappingAgeBand != null)
					{
						// Example: MinAge 10, MaxAge 17, BandYears 5 gives ranges 10-14 and 15-19;
						// the last range can pass MaxAge. With Prefix "U", UseTopAge and Maths 1,
						// the codes are "U15" and "U20".
						for (int i = ageMappingAgeBand.AgeRequirement.MinAge; i <= ageMappingAgeBand.AgeRequirement.MaxAge; i += ageMappingAgeBand.BandYears)
						{
							AgeRequirement bandAgeRequirement = new AgeRequirement();
							bandAgeRequirement.MinAge = i;
							bandAgeRequirement.MaxAge = i + ageMappingAgeBand.BandYears - 1;
							int age = i;
							if (ageMappingAgeBand.UseTopAge)
								age += (ageMappingAgeBand.BandYears - 1);
							age += ageMappingAgeBand.Maths;
							AddAgeCode(String.Format("{0}{1}{2}", ageMappingAgeBand.Prefix, age, ageMappingAgeBand.Suffix), bandAgeRequirement, ageMappings.EntryAge, ageMappings.AgeAt, gender);
						}
					}
				}
			}
		}

		/// <summary>
		/// GenderCodeLast decides where the gender code goes: age code "U15" with gender "M"
		/// becomes "U15M" if it is set, otherwise "MU15". The separate gender and age parts are
		/// kept in Requirements for the open-category naming methods.
		/// </summary>
		private void AddAgeCode(string ageCode, AgeRequirement ageRequirement, EntryAge entryAge, AgeAt ageAt, GenderMapping gender)
		{
			GenderRequirement[] genderRequirements = null;
			string genderCode = null;
			string code = ageCode;
			if (gender != null)
			{
				genderRequirements = gender.GenderRequirement;
				genderCode = gender.ResultingGenderCode;
				if (gender.GenderCodeLast)
					code += gender.ResultingGenderCode;
				else
					code = gender.ResultingGenderCode + ageCode;
			}
			AddCategory(code, new Requirements(genderRequirements, ageRequirement, entryAge, ageAt, genderCode, ageCode));
		}

		/// <summary>
		/// Each code must be new, no longer than maxLength and, when CapsLock is on, already upper
		/// case. Otherwise the whole construction fails with an ApplicationException.
		/// </summary>
		private void AddCategory(string categoryCode, Requirements requirements)
		{
			if (categoriesToRequirements.ContainsKey(categoryCode))
				throw new ApplicationException(String.Format("Category configuration results in duplicate code {0} which is not permitted.", categoryCode));
			if (categoryCode.Length > maxLength)
				throw new ApplicationException(String.Format("Category configuration results in code {0} which is longer than {1}.", categoryCode, maxLength));
			if (CategoryCapsLock && (categoryCode != categoryCode.ToUpper()))
				throw new ApplicationException(String.Format("Category configuration results in code {0} but all categories specified to be CapsLock.", categoryCode));

			categoriesToRequirements.Add(categoryCode, requirements);
		}

		public int MaxLength
			{ get { return maxLength; } }

		public string Label
			{ get { return label; } }

		/// <summary>
		/// Falls back to Label when no print label is configured.
		/// </summary>
		public string LabelForPrinting
		{
			get
			{
				if (String.IsNullOrEmpty(labelForPrinting))
					return Label;
				else
					return labelForPrinting;
			}
		}

		public bool CategoryCapsLock
			{ get { return capsLock; } }

		public RequiredField CategoryRequired
			{ get { return categoryRequired; } }

		public string[] ValidCategories
			{ get { return validCategories; } }

		/// <summary>
		/// A null or empty category, or a type with no configured codes, is always accepted.
		/// </summary>
		public bool ValidCategory(string category)
		{
			if (String.IsNullOrEmpty(category) || (categoriesToRequirements.Count == 0))
				return true;
			return categoriesToRequirements.ContainsKey(category);
		}

		/// <summary>
		/// With no configured codes, the strings are compared directly. Otherwise they are ordered
		/// by their position in ValidCategories, and a code not in the list gets -1, so it sorts
		/// before every known code.
		/// </summary>
		public int CompareCategories(string x, string y)
		{
			if (validCategories.Length == 0)
				return x.CompareTo(y);
			// this is necessary to obey the order categories are specified in the CategoryType
			return Array.LastIndexOf(ValidCategories, x).CompareTo(Array.LastIndexOf(ValidCategories, y));
		}

		/// <summary>
		/// True only for 1 to MaxCategoriesFixedList codes.
		/// </summary>
		public bool ShouldUseFixedList
			{ get { return validCategories.Length > 0 && !(validCategories.Length > MaxCategoriesFixedList); } }

		public string AutoConvertedFrom
			{ get { return autoConvertedFrom; } }


		/// <summary>
		/// Wraps a single gender and date of birth as a one-entry array.
		/// </summary>
		public string CategoryFromGenderDateOfBirth(GaldaVio.Constants.Date eventDate, Gender? gender, GaldaVio.Constants.Date? dob)
		{
			return CategoryFromGenderDateOfBirths(eventDate, new GenderDateOfBirth[] { new GenderDateOfBirth(gender, dob) });
		}
		
		/// <summary>
		/// Walks the codes in dictionary key order and returns the first whose gender and age
		/// requirements are all met. Codes with neither kind of requirement are skipped, and
		/// String.Empty is returned when nothing matches.
		/// </summary>
		public string CategoryFromGenderDateOfBirths(GaldaVio.Constants.Date eventDate, GenderDateOfBirth[] genderDobs)
		{
			if (categoriesToRequirements.Count > 0)
			{
				foreach (string category in categoriesToRequirements.Keys)
				{
					Requirements requirements = categoriesToRequirements[category];
					if ((requirements.GenderRequirements != null) || (requirements.AgeRequirements != null))
					{
						bool metRequirements = true;
						if ((requirements.GenderRequirements != null) && !GenderAndAgeRequirementsHelper.GenderRequirementsMet(requirements.GenderRequirements, genderDobs))
							metRequirements = false;
						if (requirements.AgeRequirements != null)
						{
							// When the category has no entry age, the default EntryAge of a
							// freshly constructed AgeMappings is used.
							EntryAge entryAge = requirements.EntryAge != null ? (EntryAge)requirements.EntryAge : new AgeMappings().EntryAge;
							if (!GenderAndAgeRequirementsHelper.AgeRequirementsMet(requirements.AgeRequirements, genderDobs, eventDate, entryAge, requirements.AgeAt))
								metRequirements = false;
						}
						if (metRequirements)
							return category;
					}
				}
			}
			return String.Empty;
		}

		/// <summary>
		/// Result of mapping a category back to the people it implies: a list of genders and an
		/// optional date of birth.
		/// </summary>
		public struct GenderDateOfBirthCalculated
		{
			private Gender[] genders;
			private GaldaVio.Constants.Date? dateOfBirth;

			public GenderDateOfBirthCalculated(Gender[] genders, GaldaVio.Constants.Date? dateOfBirth)
			{
				this.genders = genders;
				this.dateOfBirth = dateOfBirth;
			}

			public Gender[] Genders
				{ get { return genders; } }
			
			public GaldaVio.Constants.Date? DateOfBirth
				{ get { return dateOfBirth; } }
		}

		/// <summary>
		/// Inverts a category: each gender requirement adds its gender MinNumber times, and the
		/// date of birth is the age-at date moved back MinAge years. An unknown code gives no
		/// genders and a null date of birth.
		/// </summary>
		public GenderDateOfBirthCalculated GetGenderDateOfBirthCalculatedFromCategory(GaldaVio.Constants.Date eventDate, string category)
		{
			List<Gender> genders = new List<Gender>();
			GaldaVio.Constants.Date? dob = null;
			if (categoriesToRequirements.ContainsKey(category))
			{
				Requirements requirements = categoriesToRequirements[category];
				if (requirements.GenderRequirements != null)
				{
					foreach (GenderRequirement genderRequirement in requirements.GenderRequirements)
					{
						int i;
						for (i = 0; i < genderRequirement.MinNumber; i++)
							genders.Add(genderRequirement.Gender);
					}
				}
				if (requirements.AgeRequirements != null)
					dob = AgeAtHelper.GetAgeAtDate(eventDate, requirements.AgeAt).AddYears(-requirements.AgeRequirements.MinAge);
			}
			return new GenderDateOfBirthCalculated(genders.ToArray(), dob);
		}

		/// <summary>
		/// With no relevant flags this returns true. The age flags need at least one code that
		/// yields a strict-gender open-age name, and GenderOpenPlusStrict needs at least one code
		/// that yields an open-gender strict-age name.
		/// </summary>
		public bool AllowedCategoryResultsType(CategoryResultsType catResultType)
		{
			bool valid = true;
			if ((catResultType & (CategoryResultsType.AgePlus | CategoryResultsType.AgeOpenAndStrict)) != 0)
			{
				valid = false;
				foreach (string category in ValidCategories)
				{
					if (!String.IsNullOrEmpty(StrictGenderOpenAgeCategory(category)))
					{
						valid = true;
						break;
					}
				}
			}
			if ((catResultType & CategoryResultsType.GenderOpenPlusStrict) != 0)
			{
				valid = false;
				foreach (string category in ValidCategories)
				{
					if (!String.IsNullOrEmpty(OpenGenderStrictAgeCategory(category)))
					{
						valid = true;
						break;
					}
				}
			}
			return valid;
		}
			
		/// <summary>
		/// The age range must contain openAge and span at least openMinYears. Example: openAge 20,
		/// openMinYears 10, range 18-39 with gender code "M" spans 21 and returns "M Open". Without
		/// a gender code it returns "Open", and in every other case it returns null.
		/// </summary>
		public string StrictGenderOpenAgeCategory(string category)
		{
			if (!categoriesToRequirements.ContainsKey(category))
				return null;
			Requirements requirements = categoriesToRequirements[category];
			if (requirements.AgeRequirements == null)
				return null;
			if ((requirements.AgeRequirements.MinAge > openAge) || (requirements.AgeRequirements.MaxAge < openAge))
				return null;
			if ((requirements.AgeRequirements.MaxAge - requirements.AgeRequirements.MinAge) < openMinYears)
				return null;
            if (String.IsNullOrEmpty(requirements.GenderCode))
                return "Open";
			return requirements.GenderCode + " Open";
		}

		/// <summary>
		/// Every gender requirement must be Gender.NONE, and an empty array passes. The result is
		/// the age code, or "Open" when there is none.
		/// </summary>
		public string OpenGenderStrictAgeCategory(string category)
		{
			if (!categoriesToRequirements.ContainsKey(category))
				return null;
			Requirements requirements = categoriesToRequirements[category];
			if (requirements.GenderRequirements == null)
				return null;
			foreach (GenderRequirement genderRequirement in requirements.GenderRequirements)
			{
				if (genderRequirement.Gender != Gender.NONE)
					return null;
			}
            if (String.IsNullOrEmpty(requirements.AgeCode))
                return "Open";
			return requirements.AgeCode;
		}

		// nested for internal use

		internal class CategoryTypeField
		{
			/// <summary>
			/// Holds the XML config stored in the table column.
			/// </summary>
			private DataFieldXml<CategoryTypeConfig.CategoryTypeConfig> field;
			private int categoryMaxLength;
			private CategoryType categoryType;

			/// <summary>
			/// Passes the schema name, the text-rewrite hook and the rebuild method to
			/// DataFieldXml.
			/// </summary>
			public CategoryTypeField(DataTable table, string fieldName, int categoryMaxLength)
			{
				field = new DataFieldXml<CategoryTypeConfig.CategoryTypeConfig>(table, fieldName, "CategoryTypeConfig.xsd", PreDeserialise, CreateCategoryType);
				this.categoryMaxLength = categoryMaxLength;
			}

			/// <summary>
			/// Rewrites each TeamAge=" attribute in the raw XML text to EntryAge=" before the text
			/// is read as a config.
			/// </summary>
			private string PreDeserialise(string configRaw)
			{
				if (!String.IsNullOrEmpty(configRaw) && configRaw.Contains("TeamAge=\""))
					configRaw = configRaw.Replace("TeamAge=\"", "EntryAge=\"");
				return configRaw;
			}

			/// <summary>
			/// A null config gives a null category type. Exceptions from AddCategory propagate to
			/// whoever set the value.
			/// </summary>
			private void CreateCategoryType()
			{
				if (field.Value == null)
					categoryType = null;
				else
					categoryType = new CategoryType(field.Value, categoryMaxLength);
			}
			
			/// <summary>
			/// Write-only setter: it stores the config and then rebuilds, so CategoryType reflects
			/// the value just set.
			/// </summary>
			public CategoryTypeConfig.CategoryTypeConfig Value
			{
				set
				{
					field.Value = value;
					CreateCategoryType();
				}
			}

			public string RawValue
				{ get { return field.RawValue; } }

			public CategoryType CategoryType
				{ get { return categoryType; } }

			internal void CreateField(DataTransaction transaction)
			{
				field.CreateField(transaction);
			}
		}

		/// <summary>
		/// Requirements for one code, plus the separate gender and age code parts that the
		/// open-category naming methods read. Null members mean that requirement does not apply.
		/// </summary>
		private class Requirements
		{
			private GenderRequirement[] genderRequirements;
			private AgeRequirement ageRequirement;
			private EntryAge? entryAge;
			private AgeAt ageAt;
			private string genderCode;
			private string ageCode;

			public Requirements(GenderRequirement[] genderRequirements, AgeRequirement ageRequirement, EntryAge? entryAge, AgeAt ageAt, string genderCode, string ageCode)
			{
				this.genderRequirements = genderRequirements;
				this.ageRequirement = ageRequirement;
				this.entryAge = entryAge;
				this.ageAt = ageAt;
				this.genderCode = genderCode;
				this.ageCode = ageCode;
			}

			public GenderRequirement[] GenderRequirements
				{ get { return genderRequirements; } }
			
			public AgeRequirement AgeRequirements
				{ get { return ageRequirement; } }

			public EntryAge? EntryAge
				{ get { return entryAge; } }

			public AgeAt AgeAt
				{ get { return ageAt; } }

			public string GenderCode
				{ get { return genderCode; } }

			public string AgeCode
				{ get { return ageCode; } }
		}
	}
}

/*
 * Builds CategoryTypeConfig objects that describe how an entrant's gender and age become a
 * category code, with one public factory per scheme: orienteering, schools orienteering, BMBO,
 * mountain marathon, generic gender/age, and unrestricted. Each config holds an array of
 * CategoryMapping entries. A mapping either carries a fixed ad hoc code or pairs GenderMappings
 * with AgeMappings built from fixed-code ranges and age bands. The private Create* helpers at the
 * bottom build those pieces, and the factories combine them in a set order. ConvertOldCategoryType
 * maps an integer type to one of these configs and stamps it with a formatted name through
 * ReturnConvertedCategoryType.
 */
namespace GaldaVio.SiTimingBase {
	using GaldaVio.SiTimingBase.CategoryTypeConfig;
	using System;
	using System.Collections.Generic;
	using System.Linq;

	public static class CategoryTypeConfigHelper {
		/// <summary>
		/// Age at which the open-ended bands begin. It also sets the top of the senior fixed code
		/// in CreateGenderAgeConfig, which ends at ageBandsStartAt - 1 (39 by default).
		/// </summary>
		public const int DefaultAgeBandsStartAt = 40;
		/// <summary>
		/// The same three country codes that CreateSchoolsCategoryMapping handles; any other code
		/// passed to CreateSchoolsOrienteeringConfig throws.
		/// </summary>
		public static readonly string[] SchoolsOrienteeringCountriesAllowed = { "ENG", "SCO", "WAL" };

		/// <summary>
		/// international swaps the M/W gender codes for H/D. local picks one-year junior bands up
		/// to 10 instead of a single "10" code. The result has exactly one mapping.
		/// </summary>
		public static CategoryTypeConfig.CategoryTypeConfig CreateOrienteeringConfig(bool international, bool local) {
			return new CategoryTypeConfig.CategoryTypeConfig() {
				Label = "Age Class",
				CategoryMapping = new CategoryMapping[] { CreateOrienteeringCategoryMapping(international ? "H" : "M", international ? "D" : "W", local ? OrienteeringCategoryMappingJuniorOption.Local : OrienteeringCategoryMappingJuniorOption.Championship) }
			};
		}

		/// <summary>
		/// The schools mapping always comes first. With includeSeniorEnglishOrienteering, an M/W
		/// orienteering mapping is appended that has only the 17–20 two-year junior bands, and the
		/// label becomes Age Class instead of the country's schools label. An unknown country code
		/// throws.
		/// </summary>
		public static CategoryTypeConfig.CategoryTypeConfig CreateSchoolsOrienteeringConfig(string countryCode, bool includeSeniorEnglishOrienteering) {
			var mapping = CreateSchoolsCategoryMapping(countryCode);

			return new CategoryTypeConfig.CategoryTypeConfig() {
				Label = includeSeniorEnglishOrienteering ? "Age Class" : mapping.Label,
				CategoryMapping = new List<CategoryMapping>() {
						mapping.CategoryMapping
					}
					.Concat(includeSeniorEnglishOrienteering ? new CategoryMapping[] { CreateOrienteeringCategoryMapping("M", "W", OrienteeringCategoryMappingJuniorOption.ExcludeSchoolAges) } : new CategoryMapping[0])
					.ToArray()
			};
		}

		/// <summary>
		/// Pairs a country-specific label with its mapping, so CreateSchoolsOrienteeringConfig can
		/// decide which label to use.
		/// </summary>
		private class SchoolsCategoryMapping {
			private string label;
			private CategoryMapping categoryMapping;

			public SchoolsCategoryMapping(string label, CategoryMapping categoryMapping) {
				this.label = label;
				this.categoryMapping = categoryMapping;
			}

			public string Label { get { return this.label; } }
			public CategoryMapping CategoryMapping { get { return this.categoryMapping; } }
		}

		#region BMBO

		/// <summary>
		/// Selects whether pair entries get a mixed gender code and matching ad hoc codes.
		/// PairsMixedOldCode uses G and X, PairsMixedNewCode uses GEN and MIX, and both add T21.
		/// </summary>
		private enum BMBOPairsOption {
			SolosOnly,
			PairsMixedOldCode,
			PairsMixedNewCode,
		}

		/// <summary>
		/// Always uses the "20" youth band for ages 15–20 and the GEN/MIX codes. PairsMixedOldCode
		/// and the Y18 mapping are reached only through ConvertOldCategoryType case 5.
		/// </summary>
		public static CategoryTypeConfig.CategoryTypeConfig CreateBMBOConfig(bool pairsAllowed) {
			return CreateBMBOConfigInternal(pairsAllowed ? BMBOPairsOption.PairsMixedNewCode : BMBOPairsOption.SolosOnly, true);
		}

		/// <summary>
		/// Mapping order: the optional pairs ad hoc code (G or GEN), EBIKE, the optional Y18
		/// mapping, the main gender/age mapping, then T21 for pairs. Main ages: the optional "20"
		/// code for 15–20, "21" for 21–39, then 10-year bands from 40.
		/// </summary>
		private static CategoryTypeConfig.CategoryTypeConfig CreateBMBOConfigInternal(BMBOPairsOption pairsOption, bool newYouthCategories) {
			var result = new CategoryTypeConfig.CategoryTypeConfig() {
				Label = "Age Class"
			};
			var mapping = new List<CategoryMapping>();

			switch (pairsOption) {
			case BMBOPairsOption.PairsMixedOldCode:
				mapping.Add(CreateAdhocCateogryCode("G"));
				break;
			case BMBOPairsOption.PairsMixedNewCode:
				mapping.Add(CreateAdhocCateogryCode("GEN"));
				break;
			}

			mapping.Add(CreateAdhocCateogryCode("EBIKE"));

			// When newYouthCategories is false, a separate mapping with no gender mappings gives
			// Y18 for any age up to 20. It sits before the main mapping, which then has no code
			// below 21.
			if (!newYouthCategories) {
				var youthCategoryMapping = new CategoryMapping();
				youthCategoryMapping.AgeMappings = new AgeMappings();
				youthCategoryMapping.AgeMappings.EntryAge = EntryAge.Average;
				youthCategoryMapping.AgeMappings.AgeAt = new AgeAt();
				youthCategoryMapping.AgeMappings.AgeAt.AgeAtMonthNumber = 12;
				youthCategoryMapping.AgeMappings.AgeMapping = new AgeMapping[] { CreateAgeMappingAgeFixedCode("Y18", null, 20) };
				mapping.Add(youthCategoryMapping);
			}

			var genderMappings = new List<GenderMapping>();
			genderMappings.Add(CreateGenderMapping("M", Gender.Male));
			genderMappings.Add(CreateGenderMapping("W", Gender.Female));

			switch (pairsOption) {
			case BMBOPairsOption.PairsMixedOldCode:
				// The mixed code requires one male and one female.
				genderMappings.Add(CreateGenderMapping("X", Gender.Male, Gender.Female));
				break;
			case BMBOPairsOption.PairsMixedNewCode:
				genderMappings.Add(CreateGenderMapping("MIX", Gender.Male, Gender.Female));
				break;
			}

			var mainCategoryMapping = new CategoryMapping();
			mainCategoryMapping.GenderMappings = new GenderMappings();
			mainCategoryMapping.GenderMappings.GenderMapping = genderMappings.ToArray();

			mainCategoryMapping.AgeMappings = new AgeMappings();
			mainCategoryMapping.AgeMappings.EntryAge = EntryAge.Average;
			mainCategoryMapping.AgeMappings.AgeAt = new AgeAt();
			mainCategoryMapping.AgeMappings.AgeAt.AgeAtMonthNumber = 12;
			var ageMappings = new List<AgeMapping>();

			if (newYouthCategories) {
				ageMappings.Add(CreateAgeMappingAgeFixedCode("20", 15, 20));
			}

			ageMappings.Add(CreateAgeMappingAgeFixedCode("21", 21, 39));
			// Open-ended 10-year bands starting at 40, with no prefix or suffix.
			ageMappings.Add(CreateAgeMappingAgeBand(10, DefaultAgeBandsStartAt));

			mainCategoryMapping.AgeMappings.AgeMapping = ageMappings.ToArray();
			mapping.Add(mainCategoryMapping);

			switch (pairsOption) {
			case BMBOPairsOption.PairsMixedOldCode:
			case BMBOPairsOption.PairsMixedNewCode:
				mapping.Add(CreateAdhocCateogryCode("T21"));
				break;
			}

			result.CategoryMapping = mapping.ToArray();

			return result;
		}

		#endregion

		/// <summary>
		/// Builds a single mapping with the word codes Male, Female and Mixed and no age mappings.
		/// CapsLock is set false and the printing label is Cat.
		/// </summary>
		public static CategoryTypeConfig.CategoryTypeConfig CreateMountainMarathonConfig() {
			var mainCategoryMapping = new CategoryMapping();
			mainCategoryMapping.GenderMappings = new GenderMappings();
			mainCategoryMapping.GenderMappings.GenderMapping = new GenderMapping[] {
				CreateGenderMapping("Male", Gender.Male),
				CreateGenderMapping("Female", Gender.Female),
				CreateGenderMapping("Mixed", Gender.Male, Gender.Female),
			};

			return new CategoryTypeConfig.CategoryTypeConfig() {
				Label = "Category",
				LabelPrinting = "Cat",
				CapsLock = false,
				CategoryMapping = new CategoryMapping[] { mainCategoryMapping }
			};
		}

		/// <summary>
		/// With the defaults, only M/F codes are built, ageBandSize is null, and the label is
		/// Gender. Example: ageBandSize 5, ageBandsStartAt 35, juniorAges {12, 14}, seniorCode
		/// "SEN", ageBandsFinishAt 70 and PrefixV give U12 (max 11), U14 (12–13), SEN (14–34),
		/// V-prefixed 5-year bands for 35–69, then V70 from 70.
		/// </summary>
		public static CategoryTypeConfig.CategoryTypeConfig CreateGenderAgeConfig(string maleCode = "M", string femaleCode = "F", string mixCode = null, int? ageBandSize = null, int ageBandsStartAt = DefaultAgeBandsStartAt, int? ageBandsFinishAt = null, VetPrefixSuffix vetPrefixSuffix = VetPrefixSuffix.None, string seniorCode = null, int[] juniorAges = null) {
			var config = new CategoryTypeConfig.CategoryTypeConfig();
			config.CategoryMapping = new CategoryMapping[1];
			config.CategoryMapping[0] = new CategoryMapping();
			var genderMappings = new List<GenderMapping>();

			if (!string.IsNullOrEmpty(maleCode)) {
				genderMappings.Add(CreateGenderMapping(maleCode, Gender.Male));

				// A code containing lower-case letters turns CapsLock off. This method only ever
				// clears CapsLock and never sets it true.
				if (maleCode.ToUpper() != maleCode) {
					config.CapsLock = false;
				}
			}

			if (!string.IsNullOrEmpty(femaleCode)) {
				genderMappings.Add(CreateGenderMapping(femaleCode, Gender.Female));

				if (femaleCode.ToUpper() != femaleCode) {
					config.CapsLock = false;
				}
			}

			if (!string.IsNullOrEmpty(mixCode)) {
				genderMappings.Add(CreateGenderMapping(mixCode, Gender.Male, Gender.Female));

				if (mixCode.ToUpper() != mixCode) {
					config.CapsLock = false;
				}
			}

			// With no gender codes, GenderMappings stays null; the senior check below relies on
			// that.
			if (genderMappings.Count > 0) {
				config.CategoryMapping[0].GenderMappings = new GenderMappings();
				config.CategoryMapping[0].GenderMappings.GenderMapping = genderMappings.ToArray();
			}

			if (ageBandSize != null) {
				config.CategoryMapping[0].AgeMappings = new AgeMappings();

				// Size 1 yields one band of single years with no age limits. juniorAges,
				// seniorCode, vetPrefixSuffix and ageBandsFinishAt are ignored on this path.
				if (ageBandSize == 1) {
					config.CategoryMapping[0].AgeMappings.AgeMapping = new AgeMapping[] { CreateAgeMappingAgeBand(1) };
				} else {
					var results = new List<AgeMapping>();
					int? from = null;

					// Each junior age becomes a U code covering the previous junior age up to one
					// year below it; the first has no minimum. juniorAges must be ascending for
					// the ranges to chain.
					if (juniorAges != null) {
						foreach (int age in juniorAges) {
							results.Add(CreateAgeMappingAgeFixedCode("U" + age.ToString(), from, age - 1));
							from = age;
						}
					}

					// The senior fixed code runs from the last junior age (or no minimum) to
					// ageBandsStartAt - 1. A null seniorCode becomes an empty code in
					// CreateAgeMappingAgeFixedCode. The senior code is left out when there are
					// neither gender codes nor a senior code.
					if (config.CategoryMapping[0].GenderMappings != null || !string.IsNullOrEmpty(seniorCode)) {
						results.Add(CreateAgeMappingAgeFixedCode(seniorCode, from, ageBandsStartAt - 1));

						if (!string.IsNullOrEmpty(seniorCode) && seniorCode.ToUpper() != seniorCode) {
							config.CapsLock = false;
						}
					}

					string prefix = null;
					string suffix = null;

					// "Vet" contains lower-case letters, so it also turns CapsLock off. None
					// leaves both prefix and suffix null.
					switch (vetPrefixSuffix) {
					case VetPrefixSuffix.PrefixV:
						prefix = "V";
						break;
					case VetPrefixSuffix.PrefixVet:
						prefix = "Vet";
						config.CapsLock = false;
						break;
					case VetPrefixSuffix.SuffixPlus:
						suffix = "+";
						break;
					}

					int? topAge = null;

					// The bands stop one year before ageBandsFinishAt, and a fixed code from
					// ageBandsFinishAt upward takes over. For example, 70 with SuffixPlus gives
					// bands up to 69 and then "70+".
					if (ageBandsFinishAt != null) {
						topAge = ageBandsFinishAt - 1;
					}

					results.Add(CreateAgeMappingAgeBand(ageBandSize.Value, ageBandsStartAt, topAge, prefix: prefix, suffix: suffix));

					if (ageBandsFinishAt != null) {
						string nextCode = ageBandsFinishAt.Value.ToString();

						if (prefix != null) {
							nextCode = prefix + nextCode;
						}

						if (suffix != null) {
							nextCode = nextCode + suffix;
						}

						results.Add(CreateAgeMappingAgeFixedCode(nextCode, ageBandsFinishAt));
					}

					config.CategoryMapping[0].AgeMappings.AgeMapping = results.ToArray();
				}
			}

			// The label follows the band size. No bands gives Gender, size 1 gives Gender/Age, and
			// larger sizes give Age when there are no gender codes, otherwise Category (printed
			// Cat).
			if (ageBandSize == null) {
				config.Label = "Gender";
			} else if (ageBandSize == 1) {
				config.Label = "Gender/Age";
			} else {
				if (genderMappings.Count == 0) {
					config.Label = "Age";
				} else {
					config.Label = "Category";
					config.LabelPrinting = "Cat";
				}
			}

			// With no gender codes and no senior code, the category may be left blank.
			if (genderMappings.Count == 0 && string.IsNullOrEmpty(seniorCode)) {
				config.CategoryRequired = RequiredField.BlankOK;
			}

			return config;
		}

		/// <summary>
		/// Returns a config with no mappings, so no code is derived; only CapsLock and the labels
		/// are set.
		/// </summary>
		public static CategoryTypeConfig.CategoryTypeConfig CreateNoRestrictionConfig(bool capsLock) {
			var result = new CategoryTypeConfig.CategoryTypeConfig();
			result = new CategoryTypeConfig.CategoryTypeConfig();
			result.CapsLock = capsLock;
			result.Label = "Category";
			result.LabelPrinting = "Cat";
			return result;
		}

		/// <summary>
		/// Copies any existing mappings, appends the ad hoc mapping last, and replaces the array on
		/// the passed config. A null array is treated as empty.
		/// </summary>
		public static void AddAdhocCode(CategoryTypeConfig.CategoryTypeConfig config, string adhocCode) {
			var mapping = new List<CategoryMapping>();

			if (config.CategoryMapping != null) {
				mapping.AddRange(config.CategoryMapping);
			}

			mapping.Add(CreateAdhocCateogryCode(adhocCode));
			config.CategoryMapping = mapping.ToArray();
		}

		/// <summary>
		/// Chooses the junior age handling used by CreateOrienteeringCategoryMapping.
		/// </summary>
		private enum OrienteeringCategoryMappingJuniorOption {
			Championship,
			Local,
			ExcludeSchoolAges,
		}

		/// <summary>
		/// Ages are taken at month 12 and EntryAge is not set. Example for Championship: "10" for
		/// 0–10, two-year bands 11–20 with UseTopAge, "21" for 21–34, then five-year bands from 35.
		/// Local replaces "10" with one-year bands 0–10. ExcludeSchoolAges keeps only the 17–20
		/// junior bands.
		/// </summary>
		private static CategoryMapping CreateOrienteeringCategoryMapping(string maleCode, string femaleCode, OrienteeringCategoryMappingJuniorOption juniorOption) {
			var result = new CategoryMapping();
			result.GenderMappings = new GenderMappings();
			result.GenderMappings.GenderMapping = new GenderMapping[] { CreateGenderMapping(maleCode, Gender.Male), CreateGenderMapping(femaleCode, Gender.Female) };
			result.AgeMappings = new AgeMappings();
			result.AgeMappings.AgeAt = new AgeAt();
			result.AgeMappings.AgeAt.AgeAtMonthNumber = 12;
			var mapping = new List<AgeMapping>();

			switch (juniorOption) {
			case OrienteeringCategoryMappingJuniorOption.Championship:
				mapping.Add(CreateAgeMappingAgeFixedCode("10", 0, 10));
				mapping.Add(CreateAgeMappingAgeBand(2, 11, 20, true));
				break;
			case OrienteeringCategoryMappingJuniorOption.Local:
				mapping.Add(CreateAgeMappingAgeBand(1, 0, 10));
				mapping.Add(CreateAgeMappingAgeBand(2, 11, 20, true));
				break;
			case OrienteeringCategoryMappingJuniorOption.ExcludeSchoolAges:
				mapping.Add(CreateAgeMappingAgeBand(2, 17, 20, true));
				break;
			}

			mapping.Add(CreateAgeMappingAgeFixedCode("21", 21, 34));
			mapping.Add(CreateAgeMappingAgeBand(5, 35));

			result.AgeMappings.AgeMapping = mapping.ToArray();
			return result;
		}

		/// <summary>
		/// ENG and WAL share one mapping; SCO adds a second, prefixed band set. Any other code
		/// throws ApplicationException, with the code formatted by FormatEnumName.
		/// </summary>
		private static SchoolsCategoryMapping CreateSchoolsCategoryMapping(string countryCode) {
			switch (countryCode) {
			case "ENG":
			case "WAL":
				return new SchoolsCategoryMapping("B/G Year", CreateSchoolsCategoryMapping(false, 8, 9));
			case "SCO":
				return new SchoolsCategoryMapping("P/S Year B/G", CreateSchoolsCategoryMapping(true, 2, 8, 13));
			default:
				throw new ApplicationException("Don't know how to create schools category mapping for " + GaldaVio.Base.CommonFunctions.FormatEnumName(countryCode));
			}
		}

		/// <summary>
		/// Sets EntryAge Maximum and both AgeAt months from the arguments. Without
		/// secondarySchoolAge the result is one-year bands 5–18 with Maths -5 and no prefix. With
		/// 13, as for SCO, it gives P bands 5–12 with Maths -5, then S bands 13–18 with Maths 1 -
		/// 13 = -12. genderCodeLast applies to both the B and G codes.
		/// </summary>
		private static CategoryMapping CreateSchoolsCategoryMapping(bool genderCodeLast, int ageAtMonthNumber, int eventYearStartsMonthNumber, int? secondarySchoolAge = null) {
			var result = new CategoryMapping();
			result.GenderMappings = new GenderMappings();
			result.GenderMappings.GenderMapping = new GenderMapping[] { CreateGenderMapping("B", genderCodeLast, Gender.Male), CreateGenderMapping("G", genderCodeLast, Gender.Female) };
			result.AgeMappings = new AgeMappings();
			result.AgeMappings.EntryAge = EntryAge.Maximum;
			result.AgeMappings.AgeAt = new AgeAt();
			result.AgeMappings.AgeAt.AgeAtMonthNumber = ageAtMonthNumber;
			result.AgeMappings.AgeAt.EventYearStartsMonthNumber = eventYearStartsMonthNumber;
			string prefix = null;
			int from = 18;

			if (secondarySchoolAge != null) {
				prefix = "P";
				from = secondarySchoolAge.Value - 1;
			}

			var ageMappings = new List<AgeMapping>();
			ageMappings.Add(CreateAgeMappingAgeBand(1, 5, from, maths: -5, prefix: prefix));

			if (secondarySchoolAge != null) {
				ageMappings.Add(CreateAgeMappingAgeBand(1, secondarySchoolAge.Value, 18, maths: 1 - secondarySchoolAge.Value, prefix: "S"));
			}

			result.AgeMappings.AgeMapping = ageMappings.ToArray();
			return result;
		}

		/// <summary>
		/// Shorthand that passes genderCodeLast as false.
		/// </summary>
		private static GenderMapping CreateGenderMapping(string resultingCode, params Gender[] genders) {
			return CreateGenderMapping(resultingCode, false, genders);
		}

		/// <summary>
		/// Repeated genders collapse into one requirement, whose MinNumber gains 1 for each repeat.
		/// For example, (Male, Female) gives two requirements, while (Male, Male) gives one whose
		/// MinNumber is raised once. Requirements keep the order in which each gender first
		/// appears.
		/// </summary>
		private static GenderMapping CreateGenderMapping(string resultingCode, bool genderCodeLast, params Gender[] genders) {
			var requirements = new List<GenderRequirement>();
			bool foundMatch;

			foreach (Gender gender in genders) {
				foundMatch = false;

				foreach (GenderRequirement req in requirements) {
					if (req.Gender == gender) {
						req.MinNumber += 1;
						foundMatch = true;
						break;
					}
				}

				if (!foundMatch) {
					var req = new GenderRequirement();
					req.Gender = gender;
					requirements.Add(req);
				}
			}

			return new GenderMapping() {
				ResultingGenderCode = resultingCode,
				GenderCodeLast = genderCodeLast,
				GenderRequirement = requirements.ToArray()
			};
		}

		/// <summary>
		/// A null bound leaves that AgeRequirement limit unset, so the range is open on that side.
		/// A null code becomes an empty string. The fixed-code item is wrapped in an AgeMapping.
		/// </summary>
		private static AgeMapping CreateAgeMappingAgeFixedCode(string resultingCode, int? minAge = null, int? maxAge = null) {
			var mapping = new AgeMappingAgeFixedCode();
			mapping.ResultingAgeCode = resultingCode ?? string.Empty;
			mapping.AgeRequirement = new AgeRequirement();

			if (minAge != null) {
				mapping.AgeRequirement.MinAge = minAge.Value;
			}

			if (maxAge != null) {
				mapping.AgeRequirement.MaxAge = maxAge.Value;
			}

			return new AgeMapping() {
				Item = mapping
			};
		}

		/// <summary>
		/// Wraps a band the same way. Null optional arguments leave their properties as
		/// constructed, while Prefix and Suffix are always assigned, possibly to null.
		/// </summary>
		private static AgeMapping CreateAgeMappingAgeBand(int bandYears, int? minAge = null, int? maxAge = null, bool? useTopAge = null, int? maths = null, string prefix = null, string suffix = null) {
			var mapping = new AgeMappingAgeBand();
			mapping.BandYears = bandYears;

			if (useTopAge != null) {
				mapping.UseTopAge = useTopAge.Value;
			}

			if (maths != null) {
				mapping.Maths = maths.Value;
			}

			mapping.Prefix = prefix;
			mapping.Suffix = suffix;
			mapping.AgeRequirement = new AgeRequirement();

			if (minAge != null) {
				mapping.AgeRequirement.MinAge = minAge.Value;
			}

			if (maxAge != null) {
				mapping.AgeRequirement.MaxAge = maxAge.Value;
			}

			return new AgeMapping() {
				Item = mapping
			};
		}

		public enum VetPrefixSuffix {
			None,
			PrefixV,
			PrefixVet,
			SuffixPlus
		}

		/// <summary>
		/// A mapping that carries only an ad hoc code, with no gender or age mappings.
		/// </summary>
		private static CategoryMapping CreateAdhocCateogryCode(string code) {
			return new CategoryMapping() {
				AdhocCategoryCode = code
			};
		}

		/// <summary>
		/// Maps types 0–11 and 13–16 to configs. Type 10 returns null, and 12 or any other value
		/// throws. Every config returned is stamped through ReturnConvertedCategoryType. Some cases
		/// reuse the public factories; others merge mappings taken from several
		/// CreateGenderAgeConfig results.
		/// </summary>
		internal static CategoryTypeConfig.CategoryTypeConfig ConvertOldCategoryType(int categoryType) {
			switch (categoryType) {
			case 0:
				return ReturnConvertedCategoryType(CreateNoRestrictionConfig(false), "NoRestriction");
			case 1:
				return ReturnConvertedCategoryType(CreateOrienteeringConfig(false, true), "EnglishSpeakingOrienteering");
			case 2:
				return ReturnConvertedCategoryType(CreateSchoolsOrienteeringConfig("ENG", false), "EnglishAndWelshSchools");
			case 3:
				return ReturnConvertedCategoryType(CreateSchoolsOrienteeringConfig("ENG", true), "BOFSchoolsHybrid");
			case 4:
				return ReturnConvertedCategoryType(CreateNoRestrictionConfig(true), "TCAOld");
			case 5:
				return ReturnConvertedCategoryType(CreateBMBOConfigInternal(BMBOPairsOption.PairsMixedOldCode, false), "BMBO");
			case 6:
				var genderAgeConfig = CreateGenderAgeConfig("M", "W", "X", 1, DefaultAgeBandsStartAt);
				// Keeps the M/W/X mapping and adds a second mapping taken from an F-only config,
				// so both W and F are accepted for women. The first config's label stays.
				genderAgeConfig.CategoryMapping = new CategoryMapping[] { genderAgeConfig.CategoryMapping[0], CreateGenderAgeConfig(null, "F", null, 1, DefaultAgeBandsStartAt).CategoryMapping[0] };
				return ReturnConvertedCategoryType(genderAgeConfig, "GenderAge");
			case 7:
				// Age only: 10-year bands from 40 with a + suffix. With no genders and no senior
				// code, the category may be left blank.
				return ReturnConvertedCategoryType(CreateGenderAgeConfig(null, null, null, 10, DefaultAgeBandsStartAt, null, VetPrefixSuffix.SuffixPlus), "AgeBandsOnly");
			case 8:
				var ageBandMapping = new List<CategoryMapping>();

				// Two passes over four gender variants produce eight mappings. Pass 0 uses
				// V-prefixed bands, the senior code SEN and U bands under 25. Pass 1 uses
				// unprefixed bands and an empty senior code.
				for (int type = 0; type < 2; type++) {
					VetPrefixSuffix ageBandsVetStyle;
					string ageSenior;

					switch (type) {
					case 0: //first loop will be for SENIOR
						ageBandsVetStyle = VetPrefixSuffix.PrefixV;
						ageSenior = "SEN";
						break;
					case 1:
						ageBandsVetStyle = VetPrefixSuffix.None;
						ageSenior = "";
						break;
					default:
						throw new ApplicationException("Cannot do more than 2 loops!");
					}

					for (int gender = 0; gender < 4; gender++) { //of 0=M X, 1=F, 2=W, 3=L
						string genderM, genderF, genderX;
						genderM = genderF = genderX = null;

						switch (gender) {
						case 0:
							genderM = "M";
							genderX = "X";
							break;
						case 1:
							genderF = "F";
							break;
						case 2:
							genderF = "W";
							break;
						case 3:
							genderF = "L";
							break;
						}

						// Gives 5-year bands from 35 and a senior code up to 34. Because gender
						// codes exist, AgeMapping[0] is that senior fixed code, and its minimum is
						// then raised to 25.
						var config = CreateGenderAgeConfig(genderM, genderF, genderX, 5, 35, null, ageBandsVetStyle, ageSenior).CategoryMapping[0];
						var ageMapping = new List<AgeMapping>();

						if (type == 0) { //junior
							// One-year U bands up to 24 with Maths 1, placed ahead of the senior
							// code.
							ageMapping.Add(CreateAgeMappingAgeBand(1, null, 24, prefix: "U", maths: 1));
						}

						AgeMappingAgeFixedCode ageFixedCode = config.AgeMappings.AgeMapping[0].Item as AgeMappingAgeFixedCode; //The next age mapping will always be a fixed one

						if (ageFixedCode != null) {
							ageFixedCode.AgeRequirement.MinAge = 25;
						}

						ageMapping.AddRange(config.AgeMappings.AgeMapping);
						config.AgeMappings.AgeMapping = ageMapping.ToArray();
						ageBandMapping.Add(config);
					}
				}

				return ReturnConvertedCategoryType(new CategoryTypeConfig.CategoryTypeConfig() {
					Label = "Category",
					LabelPrinting = "Cat",
					CategoryMapping = ageBandMapping.ToArray()
				}, "GenderAgeBands");
			case 9:
				var mainGenderAgeCategory = new CategoryMapping();
				mainGenderAgeCategory.GenderMappings = new GenderMappings();
				mainGenderAgeCategory.GenderMappings.GenderMapping = new GenderMapping[] { CreateGenderMapping("M", Gender.Male), CreateGenderMapping("F", Gender.Female), CreateGenderMapping("MIX", Gender.Male, Gender.Female) };
				mainGenderAgeCategory.AgeMappings = new AgeMappings();
				// An empty code up to age 44 and V from 45; the WALK ad hoc mapping is appended
				// after the main mapping.
				mainGenderAgeCategory.AgeMappings.AgeMapping = new AgeMapping[] { CreateAgeMappingAgeFixedCode("", null, 44), CreateAgeMappingAgeFixedCode("V", 45, null) };
				var mmConfig = new CategoryTypeConfig.CategoryTypeConfig();
				mmConfig.Label = "Category";
				mmConfig.LabelPrinting = "Cat";
				mmConfig.CategoryMapping = new CategoryMapping[] { mainGenderAgeCategory };
				AddAdhocCode(mmConfig, "WALK");
				return ReturnConvertedCategoryType(mmConfig, "MountainMarathon");
			case 10:
				return null;
			case 11:
				var tcaGenderConfig = CreateGenderAgeConfig("M", "F", "X");
				// An M/F/X gender-only mapping followed by a W-only one, with no ages.
				tcaGenderConfig.CategoryMapping = new CategoryMapping[] { tcaGenderConfig.CategoryMapping[0], CreateGenderAgeConfig(null, "W", null).CategoryMapping[0] };
				return ReturnConvertedCategoryType(tcaGenderConfig, "Gender");
			case 13:
				var tcaGenderAgeConfig = CreateGenderAgeConfig("M", "W", "X", 1, DefaultAgeBandsStartAt);
				// Four mappings: the two gender/age ones from case 6, then the two gender-only
				// ones from case 11, so the age-coded mappings come first.
				tcaGenderAgeConfig.CategoryMapping = new CategoryMapping[] { tcaGenderAgeConfig.CategoryMapping[0], CreateGenderAgeConfig(null, "F", null, 1, DefaultAgeBandsStartAt).CategoryMapping[0], CreateGenderAgeConfig("M", "W", "X").CategoryMapping[0], CreateGenderAgeConfig(null, "F", null).CategoryMapping[0] };
				return ReturnConvertedCategoryType(tcaGenderAgeConfig, "GenderAgeOptional");
			case 14:
				return ReturnConvertedCategoryType(CreateOrienteeringConfig(true, false), "InternationalOrienteering");
			case 15:
				return ReturnConvertedCategoryType(CreateSchoolsOrienteeringConfig("SCO", false), "ScottishSchools");
			case 16:
				return ReturnConvertedCategoryType(CreateOrienteeringConfig(false, true), "UKUrbanLeague");
			default:
				throw new ApplicationException($"Cannot convert Category Type config for type: {categoryType}");
			}
		}

		/// <summary>
		/// Changes and returns the same config, recording the type name after FormatEnumName
		/// formats it.
		/// </summary>
		private static CategoryTypeConfig.CategoryTypeConfig ReturnConvertedCategoryType(CategoryTypeConfig.CategoryTypeConfig categoryTypeConfig, string oldCategoryTypeName) {
			categoryTypeConfig.AutoConvertedFrom = GaldaVio.Base.CommonFunctions.FormatEnumName(oldCategoryTypeName);
			return categoryTypeConfig;
		}
	}
}

/*
 * Shows a form of template questions and turns the answers into a category type config for a
 * combined event. DelayedBuild creates the controls and OpenViewShowData fills in default codes
 * and ages. ConfigureControls shows or hides each control and sets whether it is required; it runs
 * again whenever the template, gender or age choice changes. NewCategoryTypeConfig picks a factory
 * method for the chosen template, takes values only from the controls that apply to it, and
 * appends any ad-hoc codes. ExtraValidation checks the vet age range and then tries to build a
 * CategoryType from that config using the field size the subclass supplied.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using static GaldaVio.SiTimingBase.CategoryTypeConfigHelper;
using CategoryTypeConfig = GaldaVio.SiTimingBase.CategoryTypeConfig;

namespace GaldaVio.SiTiming
{
    public abstract class ModifyCategoryTypeConfigQuestionsViewBase<T> : View<SiTiming, SiTimingDatabase, T> where T : DataTableCacheGetCombinedEvent
    {
        /// <summary>
        /// Ad-hoc text is split on each character of this string, so CR, LF and CRLF all end a
        /// code; the empty entry left between CR and LF is dropped by RemoveEmptyEntries.
        /// </summary>
        private const string AdhocCodeDelimiter = "\r\n";

        /// <summary>
        /// Set once by the subclass constructor and passed to CategoryType.GetCategoryType in
        /// ExtraValidation.
        /// </summary>
        private readonly int categoryFieldSize;

        private DropDownList<CategoryTemplate> categoryTemplate;
        private CheckBox internationalGender;
        private CheckBox localEvent;
        private DropDownList<string> country;
        private CheckBox includeSeniorCategories;
        private CheckBox useGender;
        private TextBoxText femaleCode;
        private TextBoxText maleCode;
        private TextBoxText mixedCode;
        private DropDownList<UseAgeType> useAge;
        private DropDownList<int> vetAgeBandSize;
        private TextBoxInteger vetStartAt;
        private TextBoxInteger vetFinshAt;
        private DropDownList<VetPrefixSuffix> vetPrefixSuffix;
        private DropDownList<string> seniorCode;
        private TextBoxInteger juniorAge;
        private CheckBox capsLock;
        private CheckBox blankOK;
        private TextBoxText adhocCategories;

        public ModifyCategoryTypeConfigQuestionsViewBase(SiTiming application, View parentView, int categoryFieldSize) : base(application, parentView, false)
        {
            this.categoryFieldSize = categoryFieldSize;
        }

        protected override void DelayedBuild()
        {
            categoryTemplate = new DropDownList<CategoryTemplate>(this);
            categoryTemplate.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            categoryTemplate.Label = "Template";
            // Changing the template reruns ConfigureControls so the questions for that template
            // appear.
            categoryTemplate.ChangeDelegate = ChangeTemplate;
            // The options are every CategoryTemplate value, in declaration order.
            categoryTemplate.SetDataDirect((CategoryTemplate[])Enum.GetValues(typeof(CategoryTemplate)));

            internationalGender = new CheckBox(this);
            internationalGender.Text = "Use International Gender Prefixes?";

            localEvent = new CheckBox(this);
            localEvent.Text = "Local Event? (Allows juniors under 10 to show actual age)";

            country = new DropDownList<string>(this);
            country.Label = "Country";
            List<DropDownList<string>.DropDownListData> d = new List<DropDownList<string>.DropDownListData>();
            // Only the countries in SchoolsOrienteeringCountriesAllowed are offered; each is shown
            // as FlagsHelper.CountryName(s) and holds s itself as its value.
            foreach (string s in SchoolsOrienteeringCountriesAllowed)
            {
                d.Add(new DropDownList<string>.DropDownListData(FlagsHelper.CountryName(s), s));
            }
            country.Data = d.ToArray();

            includeSeniorCategories = new CheckBox(this);
            includeSeniorCategories.Text = "Include conventional orienteering Age Classes for adults?";

            useGender = new CheckBox(this);
            // Toggling gender reruns ConfigureControls to show or hide the gender code boxes.
            useGender.ChangeDelegate = delegate { ConfigureControls(); };
            useGender.Text = "Use Gender in Codes?";

            femaleCode = new TextBoxText(this);
            femaleCode.Label = "Female Code";
            // The female and male codes are one character each, while the mixed code below allows
            // three.
            femaleCode.Length = 1;
            femaleCode.CapsLock = true;

            maleCode = new TextBoxText(this);
            maleCode.Label = "Male Code";
            maleCode.Length = 1;
            maleCode.CapsLock = true;

            mixedCode = new TextBoxText(this);
            mixedCode.Label = "Mixed Code";
            mixedCode.Length = 3;
            mixedCode.CapsLock = true;

            useAge = new DropDownList<UseAgeType>(this);
            useAge.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            useAge.Label = "Use Age in Codes?";
            // Changing the age mode reruns ConfigureControls; the vet, senior and junior fields
            // are shown only for AgeBands.
            useAge.ChangeDelegate = delegate { ConfigureControls(); };
            useAge.SetDataDirect((UseAgeType[])Enum.GetValues(typeof(UseAgeType)));

            vetAgeBandSize = new DropDownList<int>(this);
            vetAgeBandSize.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            vetAgeBandSize.Label = "Vet Age Band Years";
            // The only band sizes offered are 10 and 5 years.
            vetAgeBandSize.SetDataDirect(new [] { 10, 5 });

            vetStartAt = new TextBoxInteger(this);
            vetStartAt.Label = "Vet Age Min";

            vetFinshAt = new TextBoxInteger(this);
            vetFinshAt.Label = "Vet Age Max";
            // The maximum is optional: a blank value passes null as vetAgeTo and skips the range
            // check in ExtraValidation.
            vetFinshAt.Required = false;

            vetPrefixSuffix = new DropDownList<VetPrefixSuffix>(this);
            vetPrefixSuffix.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            vetPrefixSuffix.Label = "Vet Prefix/Suffix";
            vetPrefixSuffix.SetDataDirect((VetPrefixSuffix[])Enum.GetValues(typeof(VetPrefixSuffix)));

            seniorCode = new DropDownList<string>(this);
            // Unlike the other lists, this one has a blank option and is not required.
            seniorCode.BlankMode = DropDownListBlankMode.AddBlankOption;
            seniorCode.Label = "Senior Code";
            seniorCode.Required = false;
            seniorCode.SetDataDirect(new[] { "SEN", "Open" });

            juniorAge = new TextBoxInteger(this);
            juniorAge.Label = "Junior Age Under";
            juniorAge.Required = false;

            capsLock = new CheckBox(this);
            capsLock.Text = "All codes should be capitals?";

            blankOK = new CheckBox(this);
            blankOK.Text = "Blank code is considered valid?";

            adhocCategories = new TextBoxText(this);
            adhocCategories.Label = "Ad-Hoc Codes";
            // There is no length limit; codes are entered one per line and split in
            // NewCategoryTypeConfig.
            adhocCategories.Length = int.MaxValue;
            adhocCategories.Height = 200;
            adhocCategories.Required = false;
        }

        /// <summary>
        /// Runs after the base view has shown its data and sets the default codes and ages each
        /// time the view opens; ConfigureControls then matches visibility to the current
        /// selections.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            femaleCode.Value = "F";
            maleCode.Value = "M";
            mixedCode.Value = "MIX";
            vetStartAt.Value = 40;
            juniorAge.Value = 21;
            ConfigureControls();
        }

        /// <summary>
        /// These values fill the template dropdown and drive the switch in NewCategoryTypeConfig.
        /// AdhocCategoriesOnly and NoDefinedList build the same config; the only difference is that
        /// NoDefinedList hides the ad-hoc codes box, so no ad-hoc codes are added.
        /// </summary>
        private enum CategoryTemplate
        {
            Orienteering,
            BMBO,
            SchoolsOrienteering,
            MountainMarathon,
            GenderAndOrAge,
            AdhocCategoriesOnly,
            NoDefinedList
        }

        /// <summary>
        /// Sets how ages enter the codes: No gives a null age band, ActualAge a band of 1 year, and
        /// AgeBands the band size chosen in vetAgeBandSize.
        /// </summary>
        private enum UseAgeType
        {
            No,
            ActualAge,
            AgeBands
        }

        /// <summary>
        /// Builds a fresh config from the form on every read. It returns null when no template is
        /// selected, when Schools Orienteering has no country, or when the chosen factory returns
        /// null.
        /// </summary>
        protected CategoryTypeConfig.CategoryTypeConfig NewCategoryTypeConfig
        {
            get
            {
                CategoryTypeConfig.CategoryTypeConfig config = null;
                if (categoryTemplate.ValueSelected)
                {
                    switch (categoryTemplate.Value)
                    {
                        case CategoryTemplate.Orienteering:
                            config = CreateOrienteeringConfig(internationalGender.Value, localEvent.Value);
                            break;

                        case CategoryTemplate.BMBO:
                            // The BMBO config receives whether the combined event's
                            // MaxNumberCompetitors is above 1.
                            config = CreateBMBOConfig(DataTableCacheGet.CombinedEvent.MaxNumberCompetitors > 1);
                            break;

                        case CategoryTemplate.SchoolsOrienteering:
                            // Without a country the config stays null, which makes ExtraValidation
                            // fail; the country is also marked required while this template is
                            // shown.
                            if (country.ValueSelected)
                            {
                                config = CreateSchoolsOrienteeringConfig(country.Value, includeSeniorCategories.Value);
                            }
                            break;

                        case CategoryTemplate.MountainMarathon:
                            config = CreateMountainMarathonConfig();
                            break;

                        case CategoryTemplate.GenderAndOrAge:
                            int? ageBand;
                            // For example, AgeBands with a 5-year band gives ageBand 5, ActualAge
                            // gives 1, and No gives null; with No, the vet, senior and junior
                            // controls are hidden, so their fallbacks are passed instead of their
                            // values.
                            switch (useAge.Value)
                            {
                                case UseAgeType.ActualAge:
                                    ageBand = 1;
                                    break;
                                case UseAgeType.AgeBands:
                                    ageBand = vetAgeBandSize.Value;
                                    break;
                                case UseAgeType.No:
                                default:
                                    ageBand = null;
                                    break;
                            }
                            int[] juniorAgeArray = null;
                            // The junior age is passed as a one-element array, so 21 becomes {21};
                            // a hidden or blank box gives null.
                            if (juniorAge.Visible && juniorAge.Value != null)
                            {
                                juniorAgeArray = new[] { juniorAge.Value.Value };
                            }

                            // Hidden gender boxes give null codes even though OpenViewShowData
                            // filled them: this happens when gender is unused, and for the mixed
                            // code also when MaxNumberCompetitors is 1 or less.
                            string male = maleCode.Visible ? maleCode.Value : null;
                            string female = femaleCode.Visible ? femaleCode.Value : null;
                            string mixed = mixedCode.Visible ? mixedCode.Value : null;
                            int? ageBandNullable = ageBand;
                            // The vet minimum falls back to 40 when hidden or blank, the same
                            // value OpenViewShowData sets by default.
                            int vetAgeFrom = vetStartAt.Visible && vetStartAt.Value != null ? vetStartAt.Value.Value : 40;
                            int? vetAgeTo = vetFinshAt.Visible ? vetFinshAt.Value : null;
                            VetPrefixSuffix vetPrefixSuffixEnum = vetPrefixSuffix.Visible ? vetPrefixSuffix.Value : VetPrefixSuffix.None;
                            config = CreateGenderAgeConfig(male, female, mixed, ageBandNullable, vetAgeFrom, vetAgeTo, vetPrefixSuffixEnum, seniorCode.Visible ? seniorCode.Value : null, juniorAgeArray);
                            break;

                        case CategoryTemplate.AdhocCategoriesOnly:
                        case CategoryTemplate.NoDefinedList:
                            // CategoryRequired is set after the factory call and replaces whatever
                            // the factory chose: BlankOK when blank codes are allowed, otherwise
                            // ShouldHave.
                            config = CreateNoRestrictionConfig(capsLock.Value);
                            config.CategoryRequired = blankOK.Value ? RequiredField.BlankOK : RequiredField.ShouldHave;
                            break;
                    }
                }

                if (config == null)
                {
                    return null;
                }

                // Ad-hoc codes are added for every template except NoDefinedList, where the box is
                // hidden. For example, with CapsLock, "ab\r\n cd \r\n" becomes AB and CD after
                // uppercasing, splitting and trimming; a line containing only spaces reaches
                // AddAdhocCode as an empty string.
                if (adhocCategories.Visible && !string.IsNullOrEmpty(adhocCategories.Value))
                {
                    string s = adhocCategories.Value;
                    // Uppercasing follows the CapsLock of the built config, not the capsLock
                    // checkbox, so non-ad-hoc templates apply their own setting.
                    if (config.CapsLock)
                    {
                        s = s.ToUpper();
                    }
                    string[] codes = s.Split(AdhocCodeDelimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                    foreach (string code in codes)
                    {
                        AddAdhocCode(config, code.Trim());
                    }
                }

                return config;
            }
        }

        /// <summary>
        /// Checks the vet range first, then builds the config and tries to turn it into a
        /// CategoryType; any failure from that step is reported on the template dropdown.
        /// </summary>
        protected override bool ExtraValidation()
        {
            bool ok = base.ExtraValidation();
            // The range is checked only when age bands are in use and both bounds are filled in.
            if (vetAgeBandSize.Visible && vetStartAt.Visible && vetFinshAt.Visible && vetStartAt.Value != null && vetFinshAt.Value != null)
            {
                // For example, with a band of 10: min 40 and max 70 pass because 30 % 10 is 0; max
                // 65 fails because 25 % 10 is 5; max 35 fails because it is below the minimum.
                if (vetFinshAt.Value.Value < vetStartAt.Value.Value)
                {
                    vetFinshAt.ValidationError = "Cannot be less than min value.";
                    ok = false;
                }
                else if ((vetFinshAt.Value.Value - vetStartAt.Value.Value) % vetAgeBandSize.Value > 0)
                {
                    vetFinshAt.ValidationError = "Has to be multiple of the band size.";
                    ok = false;
                }
            }
            // A null config fails validation without setting a message of its own.
            CategoryTypeConfig.CategoryTypeConfig config = NewCategoryTypeConfig;
            if (config == null)
            {
                ok = false;
            }
            else
            {
                try
                {
                    // Building the CategoryType with the subclass's field size tests whether the
                    // config is usable; a null result or any exception is shown on the template
                    // dropdown.
                    CategoryType categoryType = CategoryType.GetCategoryType(config, categoryFieldSize);
                    if (categoryType == null)
                    {
                        categoryTemplate.ValidationError = "Failed to create Category Type object.";
                        ok = false;
                    }
                }
                catch (Exception e)
                {
                    categoryTemplate.ValidationError = Application.ExceptionMessage(e);
                    ok = false;
                }
            }
            return ok;
        }

        private void ChangeTemplate()
        {
            ConfigureControls();
        }

        /// <summary>
        /// Sets each control's visibility from the template, gender and age choices, and makes the
        /// key inputs required only while they are visible. NewCategoryTypeConfig reads these
        /// Visible flags, so this method must run after any change to those choices.
        /// </summary>
        private void ConfigureControls()
        {
            internationalGender.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.Orienteering;
            localEvent.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.Orienteering;
            country.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.SchoolsOrienteering;
            country.Required = country.Visible;
            includeSeniorCategories.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.SchoolsOrienteering;
            useGender.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.GenderAndOrAge;
            femaleCode.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && useGender.Value;
            femaleCode.Required = femaleCode.Visible;
            maleCode.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && useGender.Value;
            maleCode.Required = maleCode.Visible;
            // The mixed code also requires MaxNumberCompetitors above 1 on the combined event.
            mixedCode.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && useGender.Value && DataTableCacheGet.CombinedEvent.MaxNumberCompetitors > 1;
            mixedCode.Required = mixedCode.Visible;
            useAge.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.GenderAndOrAge;
            // All age-band controls, including senior code and junior age, appear only for
            // AgeBands; ActualAge shows none of them.
            vetAgeBandSize.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && useAge.Value == UseAgeType.AgeBands;
            vetStartAt.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && useAge.Value == UseAgeType.AgeBands;
            vetStartAt.Required = vetStartAt.Visible;
            vetFinshAt.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && useAge.Value == UseAgeType.AgeBands;
            vetPrefixSuffix.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && useAge.Value == UseAgeType.AgeBands;
            seniorCode.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && useAge.Value == UseAgeType.AgeBands;
            juniorAge.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && useAge.Value == UseAgeType.AgeBands;
            capsLock.Visible = categoryTemplate.ValueSelected && (categoryTemplate.Value == CategoryTemplate.AdhocCategoriesOnly || categoryTemplate.Value == CategoryTemplate.NoDefinedList);
            blankOK.Visible = categoryTemplate.ValueSelected && (categoryTemplate.Value == CategoryTemplate.AdhocCategoriesOnly || categoryTemplate.Value == CategoryTemplate.NoDefinedList);
            // The ad-hoc box is shown and enabled for every selected template except
            // NoDefinedList.
            adhocCategories.Visible = categoryTemplate.ValueSelected && categoryTemplate.Value != CategoryTemplate.NoDefinedList;
            adhocCategories.Enabled = adhocCategories.Visible;
        }
    }
}

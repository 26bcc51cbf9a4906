/*
 * Lets the user turn category codes on or off for an event, and define them either as raw XML or
 * through template-driven questions. DelayedBuild creates the controls. OpenView resets defaults,
 * RefreshData loads the saved state into the controls, and ConfigureControls derives visibility,
 * enabled and required flags from the shared showQuestions flag and the current control values.
 * ExtraValidation and Save both rebuild the configuration through NewCategoryTypeConfig, so what
 * is validated is built the same way as what is saved. The isRelayCategoryConfig flag switches
 * storage between the Event relay configuration and the CombinedEvent configuration; only the
 * non-relay case has the results type and splits print option controls.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.CategoryTypeConfig;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
   /// <summary>
   /// The save button routes through Application.DoAction(WinAction.Save) rather than calling Save
   /// directly, and SaveQuestions can add a delete confirmation before that save runs.
   /// </summary>
   public class ModifyCategoryTypeConfigView : View<SiTiming>, ISaveView
   {
      /// <summary>
      /// Only stores the relay flag here; DelayedBuild reads it later to decide whether the results
      /// type and splits print option controls are created at all.
      /// </summary>
      public ModifyCategoryTypeConfigView(SiTiming application, View parentView, bool isRelayCategoryConfig) : base(application, parentView, false)
      {
         this.isRelayCategoryConfig = isRelayCategoryConfig;
      }

      protected override void DelayedBuild()
      {
         // The panel held in the variable named width groups the Use Categories checkbox with the
         // mode toggle button; ConfigureControls sets the button's text, because the label depends
         // on the current mode.
         LayoutPanel width = new LayoutPanel(this, true);
         this.useCategories = new CheckBox(width);
         this.useCategories.Text = "Use Categories?";
         this.useCategories.ChangeDelegate = new CheckBox.CheckBoxChangeDelegate(this.ChangeUseCategories);
         this.toggleMode = new Button(width);
         this.toggleMode.ClickDelegate = new Button.ButtonClickDelegate(this.ToggleMode);
         // In XML mode the editor's text is the configuration itself, checked against the named
         // schema file and deserialised by NewCategoryTypeConfig.
         this.categoryTypeConfig = new XmlEditor<CategoryTypeConfig>(this, "CategoryTypeConfig.xsd");
         this.categoryTypeConfig.Label = "Category Type";
         this.categoryTemplate = new ComboBox<CategoryTemplate>(this);
         this.categoryTemplate.BlankMode = ComboBoxBlankMode.None;
         this.categoryTemplate.Label = "Template";
         this.categoryTemplate.ChangeDelegate = new ComboBox<CategoryTemplate>.ComboBoxChangeDelegate(this.ChangeTemplate);
         // The combo lists every CategoryTemplate value in declaration order; ConfigureControls
         // decides which of the question controls below appear for the chosen template.
         this.categoryTemplate.SetDataDirect((CategoryTemplate[])Enum.GetValues(typeof(CategoryTemplate)));
         this.internationalGender = new CheckBox(this);
         this.internationalGender.Text = "Use International Gender Prefixes?";
         this.localEvent = new CheckBox(this);
         this.localEvent.Text = "Local Event? (Allows juniors under 10 to show actual age)";
         this.homeNation = new ComboBox<CategoryTypeConfigHelper.HomeNation>(this);
         this.homeNation.Label = "Schools Years";
         this.homeNation.SetDataDirect((CategoryTypeConfigHelper.HomeNation[])Enum.GetValues(typeof(CategoryTypeConfigHelper.HomeNation)));
         this.includeSeniorCategories = new CheckBox(this);
         this.includeSeniorCategories.Text = "Include conventional orienteering Age Classes for adults?";
         this.useGender = new CheckBox(this);
         // Changing gender or age usage re-runs ConfigureControls, because the code fields and the
         // vet band fields are shown only for particular answers.
         this.useGender.ChangeDelegate = delegate
         {
            this.ConfigureControls();
         };
         this.useGender.Text = "Use Gender in Codes?";
         this.femaleCode = new TextBoxText(this);
         this.femaleCode.Label = "Female Code";
         // The gender codes are limited to one character and the mixed code to three; the F, M and
         // MIX defaults are written in OpenView, not here.
         this.femaleCode.Length = 1;
         this.femaleCode.CapsLock = true;
         this.maleCode = new TextBoxText(this);
         this.maleCode.Label = "Male Code";
         this.maleCode.Length = 1;
         this.maleCode.CapsLock = true;
         this.mixedCode = new TextBoxText(this);
         this.mixedCode.Label = "Mixed Code";
         this.mixedCode.Length = 3;
         this.mixedCode.CapsLock = true;
         this.useAge = new ComboBox<UseAgeType>(this);
         this.useAge.BlankMode = ComboBoxBlankMode.P1;
         this.useAge.Label = "Use Age in Codes?";
         this.useAge.ChangeDelegate = delegate
         {
            this.ConfigureControls();
         };
         this.useAge.SetDataDirect((UseAgeType[])Enum.GetValues(typeof(UseAgeType)));
         this.vetAgeBandSize = new ComboBox<int>(this);
         this.vetAgeBandSize.BlankMode = ComboBoxBlankMode.P1;
         this.vetAgeBandSize.Label = "Vet Age Band Years";
         // Only 10 or 5 year bands are offered; ExtraValidation requires that the vet max minus
         // the vet min is a multiple of the chosen size.
         this.vetAgeBandSize.SetDataDirect(new int[] { 10, 5 });
         this.vetStartAt = new TextBoxInteger(this);
         this.vetStartAt.Label = "Vet Age Min";
         this.vetFinshAt = new TextBoxInteger(this);
         this.vetFinshAt.Label = "Vet Age Max";
         // The max is optional; when empty, null is passed as finishAt to CreateGenderAgeConfig.
         this.vetFinshAt.Required = false;
         this.vetPrefixSuffix = new ComboBox<CategoryTypeConfigHelper.VetPrefixSuffix>(this);
         this.vetPrefixSuffix.BlankMode = ComboBoxBlankMode.P1;
         this.vetPrefixSuffix.Label = "Vet Prefix/Suffix";
         this.vetPrefixSuffix.SetDataDirect((CategoryTypeConfigHelper.VetPrefixSuffix[])Enum.GetValues(typeof(CategoryTypeConfigHelper.VetPrefixSuffix)));
         this.seniorCode = new ComboBox<string>(this);
         this.seniorCode.BlankMode = ComboBoxBlankMode.P0;
         this.seniorCode.Label = "Senior Code";
         this.seniorCode.Required = false;
         this.seniorCode.SetDataDirect(new string[]
         {
            "SEN",
            "Open"
         });
         this.juniorAge = new TextBoxInteger(this);
         this.juniorAge.Label = "Junior Age Under";
         this.juniorAge.Required = false;
         this.capsLock = new CheckBox(this);
         this.capsLock.Text = "All codes should be capitals?";
         this.blankOK = new CheckBox(this);
         this.blankOK.Text = "Blank code is considered valid?";
         this.adhocCategories = new TextBoxText(this);
         this.adhocCategories.Label = "Ad-Hoc Codes";
         // The length is set to int.MaxValue, so the box sets no practical limit; codes are
         // entered one per line and split on AdhocCodeDelimiter when the configuration is built.
         this.adhocCategories.Length = 2147483647;
         this.adhocCategories.Height = 100;
         this.adhocCategories.Required = false;
         // For relay configuration these two controls are never created and their fields stay
         // null; every later use is guarded either by this flag or by a null check.
         if (!this.isRelayCategoryConfig)
         {
            this.categoryResultsType = new ComboBox<CategoryResultsType?>(this);
            this.categoryResultsType.BlankMode = ComboBoxBlankMode.P0;
            this.categoryResultsType.Label = "Category Results";
            this.categoryResultsType.Required = false;
            this.categoryResultsType.ChangeDelegate = new ComboBox<CategoryResultsType?>.ComboBoxChangeDelegate(this.ChangeCategoryResults);
            // Each display label maps to a CategoryResultsType; with a P0 blank and Required false
            // the user can leave this null, which also keeps splitsPrintOptions disabled.
            this.categoryResultsType.Data = new ComboBox<CategoryResultsType?>.ComboBoxData[]
            {
               new ComboBox<CategoryResultsType?>.ComboBoxData("Strict", new CategoryResultsType?(CategoryResultsType.Strict)),
               new ComboBox<CategoryResultsType?>.ComboBoxData("Gender Strict, Age Plus", new CategoryResultsType?(CategoryResultsType.GenderStrict)),
               new ComboBox<CategoryResultsType?>.ComboBoxData("Gender Strict, Age Open and Strict", new CategoryResultsType?(CategoryResultsType.GenderStrictAgeStrict)),
               new ComboBox<CategoryResultsType?>.ComboBoxData("Gender Open, Age Plus", new CategoryResultsType?(CategoryResultsType.GenderOpen)),
               new ComboBox<CategoryResultsType?>.ComboBoxData("Gender Open, Age Open and Strict", new CategoryResultsType?(CategoryResultsType.GenderOpenAgeStrict))
            };
            this.splitsPrintOptions = new CheckBoxList<SplitsPrintOptions>(this, CheckBoxListStyle.Vertical);
            this.splitsPrintOptions.Label = "Category Splits Print Options";
         }
         Button button = new Button(this);
         button.Text = "Save & Generate Category List";
         button.SetImage("Save.gif");
         button.ClickDelegate = delegate
         {
            base.Application.DoAction(WinAction.Save);
         };
         new Label(this).Text = "Valid Categories:";
         // A one-column grid that lists the valid codes of the saved category type; RefreshData
         // sets its title and rows.
         this.categories = new GridNoData(this, 1);
      }

      public override string GetName()
      {
         // The name differs so the relay and normal instances of this view can be told apart.
         if (this.isRelayCategoryConfig)
         {
            return "Relay Category Type";
         }
         return "Category Type";
      }

      protected override bool CanShowView()
      {
         bool result = base.CanShowView();
         // The relay instance is hidden whenever the cached event is not a relay, even if the base
         // check would allow it.
         if (this.isRelayCategoryConfig && !base.DataTableCacheGet<Event>().IsRelay)
         {
            result = false;
         }
         return result;
      }

      protected override void OpenView(bool closingChildView)
      {
         base.OpenView(closingChildView);
         // Each open starts in XML mode; the question controls are not filled from the saved
         // configuration.
         this.showQuestions = false;
         if (!this.isRelayCategoryConfig)
         {
            // The option list is rebuilt before values are loaded, so RefreshData can apply the
            // saved flags to the current set of options.
            this.RefreshSplitsPrintOptions();
         }
         base.ClearView();
         // These defaults are written after ClearView so it does not wipe them; they are what the
         // question controls show when the user first switches modes.
         this.femaleCode.Value = "F";
         this.maleCode.Value = "M";
         this.mixedCode.Value = "MIX";
         this.vetStartAt.Value = new int?(40);
         this.juniorAge.Value = new int?(21);
         // RefreshData must run before ConfigureControls, because enabled and visible states
         // depend on the loaded useCategories and results type values.
         this.RefreshData();
         this.ConfigureControls();
      }

      /// <summary>
      /// Offers splits print options only for a single event: an option is kept when its position
      /// exists, is a category option, is not a combined-event option, and, if it is a handicap
      /// option, the event has a handicap type. For a multi-event CombinedEvent the list is empty
      /// and the control is hidden.
      /// </summary>
      private void RefreshSplitsPrintOptions()
      {
         CombinedEvent combinedEvent = base.DataTableCacheGet<CombinedEvent>();
         List<CheckBoxList<SplitsPrintOptions>.CheckBoxListData> list = new List<CheckBoxList<SplitsPrintOptions>.CheckBoxListData>();
         if (combinedEvent.IsSingleEvent)
         {
            foreach (SplitsPrintOptions splitsPrintOptions in SplitsPrintOptionsConstants.StandardOrder(combinedEvent.Events[0]))
            {
               SplitsPrintOptionPosition splitsPrintOptionPosition = SplitsPrintOptionPosition.FromSplitsPrintOption(combinedEvent.Events[0], splitsPrintOptions);
               if (!(splitsPrintOptionPosition == null) && splitsPrintOptionPosition.IsCategory && !splitsPrintOptionPosition.IsCombinedEvent && (!splitsPrintOptionPosition.IsHandicap || combinedEvent.HandicapType != null))
               {
                  list.Add(new CheckBoxList<SplitsPrintOptions>.CheckBoxListData(SplitsPrintOptionsConstants.ToString(combinedEvent.Events[0], splitsPrintOptions), splitsPrintOptions, false));
               }
            }
         }
         this.splitsPrintOptions.Data = list.ToArray();
         this.splitsPrintOptions.Visible = (list.Count > 0);
      }

      /// <summary>
      /// Builds the configuration from whichever mode is active. XML mode deserialises the editor
      /// text. Question mode builds from the chosen template and returns null when no template is
      /// picked, or when SchoolsOrienteering has no home nation; ad-hoc codes are then appended.
      /// </summary>
      private CategoryTypeConfig NewCategoryTypeConfig
      {
         get
         {
            if (!this.showQuestions)
            {
               return XmlSerialisationHelper.Deserialise<CategoryTypeConfig>(this.categoryTypeConfig.Value);
            }
            CategoryTypeConfig categoryTypeConfig = null;
            if (this.categoryTemplate.ValueSelected)
            {
               switch (this.categoryTemplate.Value)
               {
                  case CategoryTemplate.Orienteering:
                     categoryTypeConfig = CategoryTypeConfigHelper.CreateOrienteeringConfig(this.internationalGender.Value, this.localEvent.Value);
                     break;
                  case CategoryTemplate.BMBO:
                     // The BMBO template only learns whether the event allows teams of more than
                     // one.
                     categoryTypeConfig = CategoryTypeConfigHelper.CreateBMBOConfig(base.DataTableCacheGet<CombinedEvent>().MaxTeamSize > 1);
                     break;
                  case CategoryTemplate.SchoolsOrienteering:
                     if (this.homeNation.ValueSelected)
                     {
                        categoryTypeConfig = CategoryTypeConfigHelper.CreateSchoolsOrienteeringConfig(this.homeNation.Value, this.includeSeniorCategories.Value);
                     }
                     break;
                  case CategoryTemplate.MountainMarathon:
                     categoryTypeConfig = CategoryTypeConfigHelper.CreateMountainMarathonConfig();
                     break;
                  case CategoryTemplate.GenderAndOrAge:
                  {
                     // Age usage maps to a band width: ActualAge gives 1, AgeBands gives the
                     // selected size (for example 5), and No or any other value gives null.
                     int? ageBands;
                     switch (this.useAge.Value)
                     {
                        case UseAgeType.ActualAge:
                           ageBands = new int?(1);
                           break;
                        case UseAgeType.AgeBands:
                           ageBands = new int?(this.vetAgeBandSize.Value);
                           break;
                        default:
                           ageBands = null;
                           break;
                     }
                     int[] juniorAge = null;
                     // Every hidden question is ignored. Junior age is used only when visible,
                     // which means AgeBands, and is passed as a one-element array.
                     if (this.juniorAge.Visible && this.juniorAge.Value != null)
                     {
                        juniorAge = new int[]
                        {
                           this.juniorAge.Value.Value
                        };
                     }
                     // When gender is not used these boxes are hidden, so null codes are passed
                     // rather than the F, M and MIX defaults.
                     string maleCode = this.maleCode.Visible ? this.maleCode.Value : null;
                     string femaleCode = this.femaleCode.Visible ? this.femaleCode.Value : null;
                     string mixedCode = this.mixedCode.Visible ? this.mixedCode.Value : null;
                     int? ageBands2 = ageBands;
                     // Falls back to 40 when the vet min is hidden or empty, which matches the
                     // default that OpenView writes into the box.
                     int startAt = 40;
                     if (this.vetStartAt.Visible && this.vetStartAt.Value != null)
                     {
                        startAt = this.vetStartAt.Value.Value;
                     }
                     int? finishAt = this.vetFinshAt.Visible ? this.vetFinshAt.Value : null;
                     // A hidden prefix/suffix choice defaults to Prefix, and a hidden senior code
                     // defaults to null.
                     CategoryTypeConfigHelper.VetPrefixSuffix vetAgeOutputType = this.vetPrefixSuffix.Visible ? this.vetPrefixSuffix.Value : CategoryTypeConfigHelper.VetPrefixSuffix.Prefix;
                     string overallCode = this.seniorCode.Visible ? this.seniorCode.Value : null;
                     categoryTypeConfig = CategoryTypeConfigHelper.CreateGenderAgeConfig(maleCode, femaleCode, mixedCode, ageBands2, startAt, finishAt, vetAgeOutputType, overallCode, juniorAge);
                     break;
                  }
                  case CategoryTemplate.AdhocCategoriesOnly:
                  case CategoryTemplate.NoDefinedList:
                     // Both free-form templates share one unrestricted configuration; the caps
                     // choice is passed in, and the blank-OK box decides whether a category is
                     // required.
                     categoryTypeConfig = CategoryTypeConfigHelper.CreateNoRestrictionConfig(this.capsLock.Value);
                     categoryTypeConfig.CategoryRequired = (this.blankOK.Value ? RequiredField.NotRequired : RequiredField.Required);
                     break;
               }
            }
            if (categoryTypeConfig == null)
            {
               return null;
            }
            // The ad-hoc box is hidden for NoDefinedList, so no codes are added there. The text is
            // upper-cased first when the configuration uses capitals.
            if (this.adhocCategories.Visible && !string.IsNullOrEmpty(this.adhocCategories.Value))
            {
               string text = this.adhocCategories.Value;
               if (categoryTypeConfig.CapsLock)
               {
                  text = text.ToUpper();
               }
               // The delimiter is split into its separate CR and LF characters with empty entries
               // removed, so "A\r\n\r\nB" yields just A and B; each piece is trimmed before it is
               // added.
               foreach (string text2 in text.Split(ModifyCategoryTypeConfigView.AdhocCodeDelimiter.ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
               {
                  CategoryTypeConfigHelper.AddAdhocCode(categoryTypeConfig, text2.Trim());
               }
            }
            return categoryTypeConfig;
         }
      }

      /// <summary>
      /// Adds the vet range rules and the category checks to the base validation; failures set a
      /// message on the relevant control and return false.
      /// </summary>
      protected override bool ExtraValidation()
      {
         bool flag = base.ExtraValidation();
         // All three vet fields are visible only for GenderAndOrAge with AgeBands. Example: min
         // 40, max 65, band 10 gives 25 % 10 = 5, which is rejected; a max of 70 passes.
         if (this.vetAgeBandSize.Visible && this.vetStartAt.Visible && this.vetFinshAt.Visible && this.vetStartAt.Value != null && this.vetFinshAt.Value != null)
         {
            if (this.vetFinshAt.Value.Value < this.vetStartAt.Value.Value)
            {
               this.vetFinshAt.ValidationError = "Cannot be less than min value.";
               flag = false;
            }
            else if ((this.vetFinshAt.Value.Value - this.vetStartAt.Value.Value) % this.vetAgeBandSize.Value > 0)
            {
               this.vetFinshAt.ValidationError = "Has to be multiple of the band size.";
               flag = false;
            }
         }
         if (this.useCategories.Value)
         {
            // A null configuration fails validation without a message being set here; the required
            // flags that ConfigureControls sets on the missing fields are left to report it.
            CategoryTypeConfig categoryTypeConfig = this.NewCategoryTypeConfig;
            if (categoryTypeConfig == null)
            {
               flag = false;
            }
            else
            {
               string text = null;
               CategoryType categoryType = null;
               try
               {
                  // The second argument is 50 for relay configuration and 6 otherwise. Any
                  // exception from building the category type is turned into a message instead of
                  // being thrown.
                  categoryType = CategoryType.GetCategoryType(categoryTypeConfig, this.isRelayCategoryConfig ? 50 : 6);
               }
               catch (Exception ex)
               {
                  text = base.Application.ExceptionMessage(ex);
                  flag = false;
               }
               if (categoryType == null)
               {
                  flag = false;
                  if (string.IsNullOrEmpty(text))
                  {
                     text = "Failed to create Category Type object.";
                  }
               }
               else if (this.categoryResultsType != null && this.categoryResultsType.Value != null && !categoryType.AllowedCategoryResultsType(this.categoryResultsType.Value.Value))
               {
                  this.categoryResultsType.ValidationError = "This is not an allowed type for the category configuration.";
                  flag = false;
               }
               // The message goes to the control the user is working in: the template combo in
               // question mode, the XML editor otherwise.
               if (!string.IsNullOrEmpty(text))
               {
                  if (this.showQuestions)
                  {
                     this.categoryTemplate.ValidationError = text;
                  }
                  else
                  {
                     this.categoryTypeConfig.ValidationError = text;
                  }
               }
            }
         }
         return flag;
      }

      /// <summary>
      /// Turning categories off while a raw configuration is already saved adds a delete
      /// confirmation. Relay mode checks the event's relay configuration; otherwise it checks the
      /// combined event's configuration.
      /// </summary>
      public override MultipleQuestion[] SaveQuestions
      {
         get
         {
            List<MultipleQuestion> list = new List<MultipleQuestion>(base.SaveQuestions);
            if (!this.useCategories.Value)
            {
               bool flag;
               if (this.isRelayCategoryConfig)
               {
                  flag = !string.IsNullOrEmpty(base.DataTableCacheGet<Event>().RelayCategoryTypeConfigRaw);
               }
               else
               {
                  flag = !string.IsNullOrEmpty(base.DataTableCacheGet<CombinedEvent>().CategoryTypeConfigRaw);
               }
               if (flag)
               {
                  list.Add(new MultipleQuestion(CommonFunctions.FullDeleteQuestion("Delete previously saved configuration?"), true, null, null));
               }
            }
            return list.ToArray();
         }
      }

      /// <summary>
      /// Writes inside one database transaction: relay mode sets or clears the event's relay
      /// configuration, while normal mode sets the configuration, the results type and the splits
      /// options. On success RefreshData reloads the controls and the grid; on failure the
      /// exception is logged.
      /// </summary>
      public void Save()
      {
         base.Application.Database.RunTransaction(delegate(DataTransaction transaction)
         {
            if (this.isRelayCategoryConfig)
            {
               Event @event = base.DataTableCacheGet<Event>();
               if (this.useCategories.Value)
               {
                  // NewCategoryTypeConfig is rebuilt here, so the saved value comes from the
                  // controls as they are at save time.
                  @event.RelayCategoryTypeConfig = this.NewCategoryTypeConfig;
               }
               else
               {
                  @event.RelayCategoryTypeConfig = null;
               }
               @event.Save(transaction, false, false);
               return;
            }
            CombinedEvent combinedEvent = base.DataTableCacheGet<CombinedEvent>();
            // The options start with no flags set, so when categories are off or no results type
            // is chosen, every listed option is cleared by the loop below.
            SplitsPrintOptions splitsPrintOptions = default(SplitsPrintOptions);
            if (this.useCategories.Value)
            {
               combinedEvent.CategoryTypeConfig = this.NewCategoryTypeConfig;
               combinedEvent.CategoryResultsType = this.categoryResultsType.Value;
               if (combinedEvent.IsSingleEvent && this.categoryResultsType.Value != null)
               {
                  splitsPrintOptions = this.splitsPrintOptions.ValueFlags;
               }
            }
            else
            {
               combinedEvent.CategoryTypeConfig = null;
               combinedEvent.CategoryResultsType = null;
            }
            combinedEvent.Save(transaction, false, false);
            if (combinedEvent.IsSingleEvent)
            {
               foreach (CheckBoxList<SplitsPrintOptions>.CheckBoxListData checkBoxListData in this.splitsPrintOptions.Data)
               {
                  // An option is switched on when its flag overlaps the selected flags. For
                  // example, if option X is ticked, then X & flags equals X, which is greater than
                  // 0, so it is set. Only options listed in the control are changed.
                  combinedEvent.Events[0].SetSplitsPrintOption(checkBoxListData.Data, (checkBoxListData.Data & splitsPrintOptions) > 0);
               }
               combinedEvent.Events[0].Save(transaction, false, false);
            }
         }, new Database.TransactionSuccessDelegate(this.RefreshData), new Database.TransactionFailDelegate(base.Application.LogException));
      }

      /// <summary>
      /// Turning categories off forces XML mode, and ConfigureControls also disables the toggle, so
      /// question mode can only be entered with categories on.
      /// </summary>
      private void ChangeUseCategories()
      {
         if (!this.useCategories.Value)
         {
            this.showQuestions = false;
         }
         this.ConfigureControls();
      }

      private void ChangeCategoryResults()
      {
         this.ConfigureControls();
      }

      /// <summary>
      /// Switching modes copies nothing between the XML editor and the questions; each mode keeps
      /// its own values.
      /// </summary>
      private void ToggleMode()
      {
         this.showQuestions = !this.showQuestions;
         this.ConfigureControls();
      }

      private void ChangeTemplate()
      {
         this.ConfigureControls();
      }

      /// <summary>
      /// Recomputes every control's state from the current values. Hidden question fields are also
      /// made not required, so validation skips them, and NewCategoryTypeConfig checks Visible to
      /// decide whether a field's value is used.
      /// </summary>
      private void ConfigureControls()
      {
         this.toggleMode.Enabled = this.useCategories.Value;
         this.toggleMode.Text = (this.showQuestions ? "Show XML" : "Show Questions");
         this.categoryTypeConfig.Visible = !this.showQuestions;
         this.categoryTypeConfig.Enabled = (this.useCategories.Value && !this.showQuestions);
         this.categoryTypeConfig.Required = this.categoryTypeConfig.Enabled;
         this.categoryTemplate.Visible = this.showQuestions;
         this.categoryTemplate.Enabled = this.categoryTemplate.Visible;
         this.categoryTemplate.Required = this.categoryTemplate.Visible;
         this.internationalGender.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.Orienteering);
         this.localEvent.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.Orienteering);
         this.homeNation.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.SchoolsOrienteering);
         this.homeNation.Required = this.homeNation.Visible;
         this.includeSeniorCategories.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.SchoolsOrienteering);
         this.useGender.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.GenderAndOrAge);
         this.femaleCode.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && this.useGender.Value);
         this.femaleCode.Required = this.femaleCode.Visible;
         this.maleCode.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && this.useGender.Value);
         this.maleCode.Required = this.maleCode.Visible;
         // The mixed code is asked for only when the event allows teams larger than one.
         this.mixedCode.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && this.useGender.Value && base.DataTableCacheGet<CombinedEvent>().MaxTeamSize > 1);
         this.mixedCode.Required = this.mixedCode.Visible;
         this.useAge.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.GenderAndOrAge);
         // The band fields appear only for AgeBands; with ActualAge they are hidden, so the
         // builder uses the fallbacks, such as a start age of 40.
         this.vetAgeBandSize.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && this.useAge.Value == UseAgeType.AgeBands);
         this.vetStartAt.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && this.useAge.Value == UseAgeType.AgeBands);
         this.vetStartAt.Required = this.vetStartAt.Visible;
         this.vetFinshAt.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && this.useAge.Value == UseAgeType.AgeBands);
         this.vetPrefixSuffix.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && this.useAge.Value == UseAgeType.AgeBands);
         this.seniorCode.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && this.useAge.Value == UseAgeType.AgeBands);
         this.juniorAge.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value == CategoryTemplate.GenderAndOrAge && this.useAge.Value == UseAgeType.AgeBands);
         this.capsLock.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && (this.categoryTemplate.Value == CategoryTemplate.AdhocCategoriesOnly || this.categoryTemplate.Value == CategoryTemplate.NoDefinedList));
         this.blankOK.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && (this.categoryTemplate.Value == CategoryTemplate.AdhocCategoriesOnly || this.categoryTemplate.Value == CategoryTemplate.NoDefinedList));
         // Ad-hoc codes can be entered for every selected template except NoDefinedList.
         this.adhocCategories.Visible = (this.showQuestions && this.categoryTemplate.ValueSelected && this.categoryTemplate.Value != CategoryTemplate.NoDefinedList);
         this.adhocCategories.Enabled = this.adhocCategories.Visible;
         if (!this.isRelayCategoryConfig)
         {
            this.categoryResultsType.Enabled = this.useCategories.Value;
            // Splits options are enabled only when a results type is chosen, matching Save, which
            // reads the ticked flags only in that case.
            this.splitsPrintOptions.Enabled = (this.useCategories.Value && this.categoryResultsType.Value != null);
         }
      }

      /// <summary>
      /// Loads the saved state: useCategories is on when a category type exists, the raw XML fills
      /// the editor, and the grid shows the type's label and one row per valid code. With no
      /// category type the grid gets an empty title and no rows.
      /// </summary>
      private void RefreshData()
      {
         CategoryType categoryType;
         if (this.isRelayCategoryConfig)
         {
            Event @event = base.DataTableCacheGet<Event>();
            categoryType = @event.RelayCategoryType;
            this.useCategories.Value = (@event.RelayCategoryType != null);
            this.categoryTypeConfig.Value = @event.RelayCategoryTypeConfigRaw;
         }
         else
         {
            CombinedEvent combinedEvent = base.DataTableCacheGet<CombinedEvent>();
            categoryType = combinedEvent.CategoryType;
            this.useCategories.Value = (combinedEvent.CategoryType != null);
            this.categoryTypeConfig.Value = combinedEvent.CategoryTypeConfigRaw;
            this.categoryResultsType.Value = combinedEvent.CategoryResultsType;
            if (combinedEvent.IsSingleEvent)
            {
               this.splitsPrintOptions.ValueFlags = combinedEvent.Events[0].AllSplitsPrintOptions;
            }
         }
         // The titles array is sized from the grid's column count, which is 1 as built, so only
         // titles[0] is filled.
         string[] titles = new string[this.categories.getColumnCount()];
         List<GridNoData.GridNoDataRow> list = new List<GridNoData.GridNoDataRow>();
         if (categoryType != null)
         {
            titles[0] = categoryType.Label;
            foreach (string rowData in categoryType.ValidCategories)
            {
               list.Add(new GridNoData.GridNoDataRow(new string[]
               {
                  rowData
               }));
            }
         }
         this.categories.SetTitles(titles);
         this.categories.SetData(list.ToArray());
      }

      /// <summary>
      /// Used as a character array, so a line break of CR, LF or CRLF separates codes.
      /// </summary>
      private const string AdhocCodeDelimiter = "\r\n";

      /// <summary>
      /// Fixed at construction; it picks between relay Event storage and CombinedEvent storage.
      /// </summary>
      private bool isRelayCategoryConfig;

      /// <summary>
      /// False means XML mode and true means question mode; it is read by NewCategoryTypeConfig,
      /// ExtraValidation and ConfigureControls.
      /// </summary>
      private bool showQuestions;

      private CheckBox useCategories;

      private Button toggleMode;

      private XmlEditor<CategoryTypeConfig> categoryTypeConfig;

      private ComboBox<CategoryTemplate> categoryTemplate;

      private CheckBox internationalGender;

      private CheckBox localEvent;

      private ComboBox<CategoryTypeConfigHelper.HomeNation> homeNation;

      private CheckBox includeSeniorCategories;

      private CheckBox useGender;

      private TextBoxText femaleCode;

      private TextBoxText maleCode;

      private TextBoxText mixedCode;

      private ComboBox<UseAgeType> useAge;

      private ComboBox<int> vetAgeBandSize;

      private TextBoxInteger vetStartAt;

      private TextBoxInteger vetFinshAt;

      private ComboBox<string> seniorCode;

      private TextBoxInteger juniorAge;

      private ComboBox<CategoryTypeConfigHelper.VetPrefixSuffix> vetPrefixSuffix;

      private CheckBox capsLock;

      private CheckBox blankOK;

      private TextBoxText adhocCategories;

      private ComboBox<CategoryResultsType?> categoryResultsType;

      private CheckBoxList<SplitsPrintOptions> splitsPrintOptions;

      private GridNoData categories;

      /// <summary>
      /// The template combo lists these in this order, and each value selects one builder in
      /// NewCategoryTypeConfig.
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
      /// Each value picks the ageBands passed to CreateGenderAgeConfig: null for No, 1 for
      /// ActualAge, and the band size for AgeBands.
      /// </summary>
      private enum UseAgeType
      {
         No,
         ActualAge,
         AgeBands
      }
   }
}

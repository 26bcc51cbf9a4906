/*
 * Provides the shared form for adding or changing one control on a course variant; subclasses
 * supply the duplicate-number test and whether the number changed. DelayedBuild creates the
 * widgets, and OpenViewShowData fills choice lists, time formats and visibility from the variant,
 * its course and its event. RefreshControlTypes and ConfigureControls keep dependent fields
 * enabled, required or visible in step as the number, type or exclusion changes. ExtraValidation
 * and SaveQuestions check the entry and gather confirmation prompts. UpdateCourseControl then
 * writes everything to the control master and course control in one transaction, renumbering
 * neighbours when needed, and Recalc starts an event or course recalculation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using GaldaVio.Data;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase;
using GaldaVio.Constants;

using PdfSharp.Drawing;
using PdfSharp.Pdf;
using System.Web;
using System.IO.Compression;



using System.Runtime.InteropServices;
using ComplexScoringConfig = GaldaVio.SiTimingBase.ComplexScoringConfig;
using ControlMasterConfig = GaldaVio.SiTimingBase.ControlMasterConfig;
using CourseControlConfig = GaldaVio.SiTimingBase.CourseControlConfig;
using CourseVariantConfig = GaldaVio.SiTimingBase.CourseVariantConfig;


namespace GaldaVio.SiTiming
{
    /// <summary>
    /// T supplies the course variant being edited through DataTableCacheGet, and every lookup in
    /// this class goes through that variant.
    /// </summary>
    public abstract class AddModifyControlViewBase<T> : View<SiTiming, SiTimingDatabase, T> where T : DataTableCacheGetCourseVariant
    {
        /// <summary>
        /// Holds the number text as it was when the number box gained focus, so ExitNumber can tell
        /// whether the user actually changed it.
        /// </summary>
        private string enterControlNumberValue;

        /// <summary>
        /// Holds the control number in presentation form; every reader converts it with
        /// CourseControl.ConvertNumberFromPresentation, which yields null for text it cannot read.
        /// </summary>
        protected TextBoxText _objNumber;

        protected ControlMasterBasicDetailsControl<T> controlMaster;
        protected DropDownList<ControlType> controlType;
        protected TextBoxInteger publishedNumber;
        protected TextBoxText overrideDescription;
        protected DropDownList<CourseControl.LegTimeExcluded> exclude;
        protected TextBoxTime excludedLimit;
        protected TextBoxInteger scorePoints;
        protected TextBoxTime missedPenalty;
        protected TextBoxTime visitedBonus;
        protected DropDownList<string> discipline;
        protected ActivitiesEditControl activities;
        protected CheckBox liveUpdates;
        protected TextBoxTime minLegTime;
        protected TextBoxText stageName;
        protected TextBoxText sectorName;
        protected TextBoxInteger stageRunsToCount;
        protected TextBoxInteger stageMaximumRuns;
        protected TextBoxInteger numberToPunch;
        protected CheckBox identifierControl;
        protected TextBoxTime blockPunchesBefore;
        protected TextBoxTime blockPunchesAfter;

        protected TimePrecedenceEditor<T> timePrecedenceEditor;
        protected ScorePenaltyEditor<T> scorePenaltyEditor;

        protected XmlEditor<ComplexScoringConfig.ControlSettings> complexScoringConfig;

        /// <summary>
        /// Called for each control of the variant that already has the entered number. A true
        /// result becomes a validation error for numbers outside 1 to 999, and drives the cascade
        /// prompt and renumbering for numbers inside that range.
        /// </summary>
        protected abstract bool IsDuplicateCourseControl(CourseControl duplicateFound);

        /// <summary>
        /// When true, UpdateCourseControl shifts neighbours down from the old number, and
        /// SaveQuestions asks about renumbering instead of asking about a duplicate.
        /// </summary>
        protected abstract bool ChangedNumber { get; }

        public AddModifyControlViewBase(SiTiming application, View parentView)
            : base(application, parentView, false) { }

        /// <summary>
        /// Creates and labels every widget. Choices that depend on the course variant, such as
        /// control types, exclusions and disciplines, are filled later by OpenViewShowData.
        /// </summary>
        protected override void DelayedBuild()
        {
            _objNumber = new TextBoxText(this);
            _objNumber.Label = "Number";
            _objNumber.CapsLock = true;
            // The entry and exit pair lets ExitNumber compare the number before and after editing.
            _objNumber.EntryDelegate = EnterNumber;
            _objNumber.ExitDelegate = ExitNumber;

            Label controlMasterLabel = new Label(this);
            controlMasterLabel.SetFont(Label.FontType.Title);
            controlMasterLabel.Text = "Control Master:";
            // The control master panel calls back into ChangePublishedCode whenever its published
            // code changes.
            controlMaster = new ControlMasterBasicDetailsControl<T>(this, new ControlMasterBasicDetailsControl<T>.ChangePublishedCode(ChangePublishedCode));

            Label ccLabel = new Label(this);
            ccLabel.SetFont(Label.FontType.Title);
            ccLabel.Text = "Course Control Details:";
            controlType = new DropDownList<ControlType>(this);
            controlType.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            controlType.Label = "Control Type";
            controlType.ChangeDelegate = ChangeControlType;
            publishedNumber = new TextBoxInteger(this);
            publishedNumber.Label = "Published Number";
            publishedNumber.Required = false;
            overrideDescription = new TextBoxText(this);
            overrideDescription.Label = "Description (Override)";
            overrideDescription.Length = 50;
            overrideDescription.Required = false;
            exclude = new DropDownList<CourseControl.LegTimeExcluded>(this);
            exclude.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            exclude.Label = "Leg Excluded from Total Time";
            exclude.ChangeDelegate = ChangeExcluded;
            excludedLimit = new TextBoxTime(this);
            excludedLimit.Label = "Maximum Excluded Time";
            excludedLimit.Required = false;
            scorePoints = new TextBoxInteger(this);
            scorePoints.Label = "Score Points";
            missedPenalty = new TextBoxTime(this);
            missedPenalty.Label = "Penalty for Missing";
            visitedBonus = new TextBoxTime(this);
            visitedBonus.Label = "Bonus for Visiting";
            discipline = new DropDownList<string>(this);
            // Discipline may be left empty, so it gets a blank option. Control type and exclusion
            // instead pick their first entry when cleared.
            discipline.BlankMode = DropDownListBlankMode.AddBlankOption;
            discipline.Label = "Discipline";
            discipline.Required = false;
            activities = new ActivitiesEditControl(this);
            liveUpdates = new CheckBox(this);
            liveUpdates.Text = "Live Event send SMS/Tweet/Facebook when participant punches?";
            minLegTime = new TextBoxTime(this);
            minLegTime.Label = "Min Leg Time";
            minLegTime.Required = false;
            stageName = new TextBoxText(this);
            stageName.Label = "Stage Name";
            stageName.Required = false;
            sectorName = new TextBoxText(this);
            sectorName.Label = "Sector Name";
            sectorName.Required = false;
            stageRunsToCount = new TextBoxInteger(this);
            stageRunsToCount.Label = "Runs to Count";
            stageRunsToCount.Required = false;
            stageMaximumRuns = new TextBoxInteger(this);
            stageMaximumRuns.Label = "Maximum Runs";
            stageMaximumRuns.Required = false;
            numberToPunch = new TextBoxInteger(this);
            numberToPunch.Label = "Number to Punch";
            numberToPunch.Required = false;
            identifierControl = new CheckBox(this);
            identifierControl.Text = "Identifier Control?";
            blockPunchesBefore = new TextBoxTime(this);
            blockPunchesBefore.Label = "Block Punches Before";
            blockPunchesBefore.Required = false;
            blockPunchesAfter = new TextBoxTime(this);
            blockPunchesAfter.Label = "Block Punches After";
            blockPunchesAfter.Required = false;

            this.timePrecedenceEditor = new TimePrecedenceEditor<T>(this);
            this.scorePenaltyEditor = new ScorePenaltyEditor<T>(this);

            // The editor is bound to the ComplexScoringConfig.xsd schema and edits the
            // control-level settings. OpenViewShowData shows it only for courses with complex
            // scoring.
            this.complexScoringConfig = new XmlEditor<ComplexScoringConfig.ControlSettings>(this, "ComplexScoringConfig.xsd");
            this.complexScoringConfig.Text = "Complex Scoring Config";

        }

        /// <summary>
        /// Captures the value that ExitNumber compares against.
        /// </summary>
        private void EnterNumber(TextBox textBox)
        {
            enterControlNumberValue = _objNumber.Value;
        }

        /// <summary>
        /// A plain integer entry fills an empty, enabled published number; typing 31 with no
        /// published number sets it to 31, while a non-integer entry leaves it alone. For the start
        /// or finish number, an empty score box that is visible and enabled is set to 0.
        /// </summary>
        private void ExitNumber(TextBox textBox)
        {
            if (CommonFunctions.IsInt32(_objNumber.Value))
            {
                if (publishedNumber.Value == null && publishedNumber.Enabled)
                {
                    publishedNumber.Value = int.Parse(_objNumber.Value);
                }
            }
            // Rebuilding the type list here adds or removes the number-dependent types (time
            // penalty, time bonus, optional) for the new number.
            RefreshControlTypes();

            int? number = CourseControl.ConvertNumberFromPresentation(_objNumber.Value);
            if (number != null)
            {
                if (number == CourseControl.StartControlNumber || number == CourseControl.FinishControlNumber)
                {
                    if (scorePoints.Visible && scorePoints.Enabled)
                    {
                        if (scorePoints.Value == null)
                        {
                            scorePoints.Value = 0;
                        }
                    }
                    // The type is forced to Transition only when the text differs from its value
                    // on entry, so tabbing through the box keeps a saved type on a start or finish
                    // control.
                    if (enterControlNumberValue != _objNumber.Value)
                    {
                        controlType.Value = ControlType.Transition;
                    }
                }
            }
        }

        /// <summary>
        /// An empty code does nothing. A code that matches an event control master shows its
        /// description, short description and stations. Otherwise a new master is staged: a numeric
        /// code such as 45 gets one Control station with electronic code 45. A non-numeric code
        /// gets a Start station when the control number is 0, a Finish station when it is 1000, and
        /// no station otherwise.
        /// </summary>
        private void ChangePublishedCode()
        {
            if (!string.IsNullOrEmpty(controlMaster.PublishedCode))
            {
                // The local controlMaster is the stored record, while this.controlMaster is the
                // editing panel.
                ControlMaster controlMaster = DataTableCacheGet.CourseVariant.Course.Event.GetControlMasterByPublishedCode(this.controlMaster.PublishedCode);
                if (controlMaster != null)
                {
                    this.controlMaster.ShowControlMaster(controlMaster.PublishedCode, controlMaster.Description, controlMaster.ShortDescription, controlMaster.StationsConfig);
                    Application.ShowMessage("Control master " + controlMaster.PublishedCode + " found.");
                }
                else
                {
                    // Stations staged here go only to the panel; the record is created on save by
                    // ControlMaster.FindOrCreate in UpdateCourseControl.
                    List<ControlMasterConfig.Station> stations = new List<ControlMasterConfig.Station>();
                    int electronicCode;
                    if (int.TryParse(this.controlMaster.PublishedCode, out electronicCode))
                    {
                        ControlMasterConfig.Station station = new ControlMasterConfig.Station();
                        station.StationMode = StationMode.Control;
                        station.ElectronicCode = electronicCode;
                        stations.Add(station);
                    }
                    else
                    {
                        int? presentationNumber = CourseControl.ConvertNumberFromPresentation(_objNumber.Value);
                        if (presentationNumber != null)
                        {
                            if (presentationNumber == 0)
                            {
                                ControlMasterConfig.Station station = new ControlMasterConfig.Station();
                                station.StationMode = StationMode.Start;
                                stations.Add(station);
                            }
                        }
                        if (presentationNumber != null)
                        {
                            if (presentationNumber == 1000)
                            {
                                ControlMasterConfig.Station station = new ControlMasterConfig.Station();
                                station.StationMode = StationMode.Finish;
                                stations.Add(station);
                            }
                        }
                    }

                    this.controlMaster.ShowControlMaster(this.controlMaster.PublishedCode, null, null, stations.ToArray());
                    // When no station was staged, ClearStationRows runs after ShowControlMaster so
                    // the panel ends with no station rows.
                    if (stations.Count == 0)
                    {
                        this.controlMaster.ClearStationRows();
                    }
                    Application.ShowMessage("No control master found for code " + this.controlMaster.PublishedCode + " - saving will add a new one.");
                }
            }
        }

        /// <summary>
        /// Runs each time the view opens, after the base has run. It configures the master panel,
        /// clears its station rows and rebuilds the type list before the exclusion and discipline
        /// choices and field visibility are set.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            CourseVariant courseVariant = DataTableCacheGet.CourseVariant;

            controlMaster.Configure();
            controlMaster.ClearStationRows();
            RefreshControlTypes();

            // LiaisonWithLimit is offered only on staged courses; ConfigureControls makes the
            // maximum excluded time required for that choice.
            List<DropDownList<CourseControl.LegTimeExcluded>.DropDownListData> excludes = new List<DropDownList<CourseControl.LegTimeExcluded>.DropDownListData>();
            excludes.Add(new DropDownList<CourseControl.LegTimeExcluded>.DropDownListData(CourseControl.LegTimeExcluded.No));
            excludes.Add(new DropDownList<CourseControl.LegTimeExcluded>.DropDownListData(CourseControl.LegTimeExcluded.Excluded));
            if (courseVariant.Course.UseStages)
            {
                excludes.Add(new DropDownList<CourseControl.LegTimeExcluded>.DropDownListData(CourseControl.LegTimeExcluded.LiaisonWithLimit));
            }
            exclude.Data = excludes.ToArray();

            // Discipline names come from the variant's multi-discipline score config. With no
            // config the list stays empty and the field is hidden below.
            List<string> discs = new List<string>();
            if (courseVariant.CourseVariantConfig.MultiDisciplineScoreConfig != null)
            {
                foreach (CourseVariantConfig.MultiDisciplineScoreConfigDiscipline disc in courseVariant.CourseVariantConfig.MultiDisciplineScoreConfig.Discipline)
                {
                    discs.Add(disc.Name);
                }
            }
            discipline.SetDataDirect(discs.ToArray());

            // Durations use the event's display time format. The two block-punch fields use its
            // time-of-day format instead.
            excludedLimit.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Display);
            missedPenalty.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Display);
            visitedBonus.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Display);
            minLegTime.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.Display);
            blockPunchesBefore.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
            blockPunchesAfter.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);

            overrideDescription.Visible = courseVariant.Course.Event.ControlNamingModel.AllowCourseControlDescription;
            discipline.Visible = courseVariant.CourseVariantConfig.MultiDisciplineScoreConfig != null;
            activities.Visible = courseVariant.Course.Event.GetActivityOption(ActivityOptions.UseActivityReporting);
            // Live updates are offered only when the active licence includes the Web product.
            liveUpdates.Visible = Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.Web);
            numberToPunch.Visible = courseVariant.Course.Event.LazyPunching;
            complexScoringConfig.Visible = courseVariant.Course.ComplexScoring;
            stageName.Visible = courseVariant.Course.UseStages;
            sectorName.Visible = courseVariant.Course.UseStages;

            scorePenaltyEditor.Configure();
        }

        /// <summary>
        /// Recomputes dependent fields from the selected type, the exclusion choice and the course.
        /// With exclusion No the limit is disabled, with Excluded it is enabled but optional, and
        /// with LiaisonWithLimit it is enabled and required.
        /// </summary>
        protected void ConfigureControls()
        {
            CourseVariant courseVariant = DataTableCacheGet.CourseVariant;

            excludedLimit.Enabled = exclude.Value != CourseControl.LegTimeExcluded.No;
            excludedLimit.Required = exclude.Value == CourseControl.LegTimeExcluded.LiaisonWithLimit;

            // Stages are marked by stage name, not by a control type, so every type carries a
            // published number.
            publishedNumber.Enabled = controlType.ValueSelected;
            // With no type chosen, the published number is emptied so no leftover value is saved.
            if (!publishedNumber.Enabled)
            {
                publishedNumber.Value = default(int?);
            }

            // The penalty field is shown when any offered type has the TimePenalty flag, but it is
            // enabled and required only when the selected type has it. If a penalty type is
            // offered but a plain type is chosen, the field shows greyed out and empty.
            missedPenalty.Visible = Array.Find<DropDownList<ControlType>.DropDownListData>(controlType.Data, delegate(DropDownList<ControlType>.DropDownListData data) { return (data.Data & ControlType.TimePenalty) > 0; }) != null;
            missedPenalty.Enabled = missedPenalty.Visible && (controlType.ValueSelected && (controlType.Value & ControlType.TimePenalty) > 0);
            missedPenalty.Required = missedPenalty.Enabled;
            if (!missedPenalty.Enabled)
            {
                missedPenalty.Value = default(TimeSpan?);
            }

            // Follows the same rule as the penalty field, using the TimeBonus flag.
            visitedBonus.Visible = Array.Find<DropDownList<ControlType>.DropDownListData>(controlType.Data, delegate(DropDownList<ControlType>.DropDownListData data) { return (data.Data & ControlType.TimeBonus) > 0; }) != null;
            visitedBonus.Enabled = visitedBonus.Visible && (controlType.ValueSelected && (controlType.Value & ControlType.TimeBonus) > 0);
            visitedBonus.Required = visitedBonus.Enabled;
            if (!visitedBonus.Enabled)
            {
                visitedBonus.Value = default(TimeSpan?);
            }

            // Score points are shown only for points-based courses and enabled when
            // CourseControl.CanHavePoints accepts the selected type. Unlike penalty and bonus, a
            // disabled score box keeps its text, and UpdateCourseControl stores 0 for it.
            scorePoints.Visible = courseVariant.Course.ResultMethod == ResultMethod.Points;
            scorePoints.Enabled = scorePoints.Visible && (controlType.ValueSelected && CourseControl.CanHavePoints(controlType.Value));
            scorePoints.Required = scorePoints.Visible && scorePoints.Enabled;

            // The run-count fields appear only on staged courses and only when the selected type
            // has the Segment flag; otherwise they are hidden but keep their values.
            bool stageRunsVisible = courseVariant.Course.UseStages && (controlType.ValueSelected && (controlType.Value & ControlType.Segment) > 0);
            stageRunsToCount.Visible = stageRunsVisible;
            stageMaximumRuns.Visible = stageRunsVisible;
        }

        /// <summary>
        /// Builds the type list from the variant's allowed types. Any type carrying the
        /// TimePenalty, TimeBonus or Optional flag is dropped when the number is missing,
        /// unreadable or 1000 or more, so number 5 keeps an optional type and number 1000 drops it.
        /// </summary>
        protected void RefreshControlTypes()
        {
            int? number = CourseControl.ConvertNumberFromPresentation(_objNumber.Value);

            List<DropDownList<ControlType>.DropDownListData> types = new List<DropDownList<ControlType>.DropDownListData>();
            // The selection is read before Data is replaced, and it is restored below only if the
            // same type survives into the new list.
            ControlType? previousControlType = controlType.ValueSelected ? new ControlType?(controlType.Value) : null;
            ControlType? newControlType = null;
            // The loop variable hides the controlType field, so the field is reached through
            // this.controlType after the loop.
            foreach (ControlType controlType in DataTableCacheGet.CourseVariant.AllowedControlTypes)
            {
                bool add = true;
                if ((controlType & (ControlType.TimePenalty | ControlType.TimeBonus | ControlType.Optional)) > 0)
                {
                    if (number == null || number >= 1000)
                    {
                        add = false;
                    }
                }

                if (add)
                {
                    types.Add(new DropDownList<ControlType>.DropDownListData(ControlTypeHelper.ControlTypeToString(controlType), controlType));
                    if (previousControlType != null && previousControlType == controlType)
                    {
                        newControlType = previousControlType;
                    }
                }
            }
            this.controlType.Data = types.ToArray();
            if (newControlType != null)
            {
                this.controlType.Value = newControlType.Value;
            }

            // While the view is opening, dependent field state is not recomputed here. At any
            // other time, each rebuild of the type list re-applies it.
            if (!IsOpening)
            {
                ConfigureControls();
            }
        }

        private void ChangeControlType()
        {
            ConfigureControls();
        }

        private void ChangeExcluded()
        {
            ConfigureControls();
        }

        /// <summary>
        /// Collects the start control of every variant of every course in the event except the one
        /// being edited, skipping variants without a start control. SaveQuestions compares their
        /// time precedence with the one entered.
        /// </summary>
        protected CourseControl[] OtherStartControls()
        {
            CourseVariant thisCourseVariant = DataTableCacheGet.CourseVariant;
            List<CourseControl> result = new List<CourseControl>();
            foreach (Course course in Course.GetCoursesForEvent(thisCourseVariant.Course.Event))
            {
                foreach (CourseVariant courseVariant in course.Variants)
                {
                    if (courseVariant != thisCourseVariant)
                    {
                        CourseControl courseControl = courseVariant.StartControl;
                        if (courseControl != null)
                        {
                            result.Add(courseControl);
                        }
                    }
                }
            }
            return result.ToArray();
        }

        /// <summary>
        /// Checks every rule without stopping at the first failure, so each field can show its own
        /// error, and combines the results with the base result. An empty number skips the number
        /// checks.
        /// </summary>
        protected override bool ExtraValidation()
        {
            bool flag = base.ExtraValidation();
            // Stays null when the number is empty or unreadable, which also skips the time
            // precedence check at the end.
            int? number = null;
            if (!string.IsNullOrEmpty(this._objNumber.Value))
            {
                number = CourseControl.ConvertNumberFromPresentation(this._objNumber.Value);
                if (number == null)
                {
                    _objNumber.ValidationError = "Invalid value.";
                    flag = false;
                }
                else if (number <= 0 || number >= 1000)
                {
                    // Only numbers at or below 0 or at or above 1000 must be unique. Entering 1000
                    // when IsDuplicateCourseControl accepts another control with 1000 fails, while
                    // a duplicate between 1 and 999 passes here and is handled by cascading on
                    // save.
                    foreach (CourseControl courseControl in DataTableCacheGet.CourseVariant.Controls)
                    {
                        int courseControlNumber = courseControl.Number;
                        if (courseControlNumber == number.Value && this.IsDuplicateCourseControl(courseControl))
                        {
                            _objNumber.ValidationError = "Control " + this._objNumber.Value + " already exists.";
                            flag = false;
                        }
                    }
                }
            }

            if (!controlMaster.Validate(null))
            {
                flag = false;
            }

            // Runs to count may not exceed maximum runs; 3 to count with a maximum of 2 fails.
            if (stageRunsToCount.Value != null && stageMaximumRuns.Value != null && stageRunsToCount.Value > stageMaximumRuns.Value)
            {
                stageRunsToCount.ValidationError = "Cannot be higher than " + stageMaximumRuns.Label + ".";
                flag = false;
            }

            // These rules apply only to staged courses. A sector name, or a visible runs-to-count
            // value, requires a stage name.
            if (DataTableCacheGet.CourseVariant.Course.UseStages)
            {
                if (string.IsNullOrEmpty(this.stageName.Value) && !string.IsNullOrEmpty(this.sectorName.Value))
                {
                    this.sectorName.ValidationError = "You may not enter a value if you do not have a Stage Name.";
                    flag = false;
                }

                if ((string.IsNullOrEmpty(this.stageName.Value)) && (stageRunsToCount.Visible) && (stageRunsToCount.Value != null))
                {
                    flag = false;

                    // An earlier error on this field, such as the maximum-runs check, is kept
                    // rather than overwritten.
                    if (string.IsNullOrEmpty(this.stageRunsToCount.ValidationError))
                        this.stageRunsToCount.ValidationError = "You may not enter a value if you do not have a Stage Name.";
                }

                // Maximum runs without runs to count is refused, because UpdateCourseControl
                // builds the multi-run config only when runs to count is set.
                if ((stageMaximumRuns.Visible) && (stageMaximumRuns.Value != null))
                {
                    if (stageRunsToCount.Value == null)
                    {

                        flag = false;
                        if (string.IsNullOrEmpty(this.stageMaximumRuns.ValidationError))
                            this.stageMaximumRuns.ValidationError = "You may not enter a value without also entering how many runs to count.";
                    }
                }
            }

            // Time precedence is checked only when a number was read and a type is selected. The
            // second argument is true when the selected type lacks the Segment flag.
            if (number != null && controlType.ValueSelected && !timePrecedenceEditor.Validate(number.Value, ((controlType.Value & ControlType.Segment) == 0)))
            {
                flag = false;
            }

            return flag;
        }

        /// <summary>
        /// True when the number is between 1 and 999 and IsDuplicateCourseControl accepts a control
        /// of the variant with that number. The number text must convert, because its result is
        /// read with Value.
        /// </summary>
        protected bool CascadeDuplicate
        {
            get
            {
                int number = CourseControl.ConvertNumberFromPresentation(this._objNumber.Value).Value;
                if (number > 0 && number < 1000)
                {
                    foreach (CourseControl courseControl in DataTableCacheGet.CourseVariant.Controls)
                    {
                        if (number == courseControl.Number && IsDuplicateCourseControl(courseControl))
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Collects the confirmation prompts in this order: base and control master questions, one
        /// combined warning prompt, one renumbering prompt, then a start-control precedence prompt.
        /// The number text must convert, since it is read with Value.
        /// </summary>
        public override MultipleQuestion[] SaveQuestions
        {
            get
            {
                List<MultipleQuestion> questions = new List<MultipleQuestion>(base.SaveQuestions);

                questions.AddRange(this.controlMaster.SaveQuestions(true));

                // Blank activity boxes are dropped before warnings are computed.
                List<string> activitiesList = new List<string>();
                foreach (string activity in activities.Value)
                {
                    if (!string.IsNullOrEmpty(activity))
                    {
                        activitiesList.Add(activity);
                    }
                }

                CourseVariant courseVariant = DataTableCacheGet.CourseVariant;
                Class[] classes = Class.GetClassesForCourse(courseVariant.Course);
                TimeSpan? miniStartWindow = null;
                bool stopControl = false;

                // The mini mass-start window and stop-control flag come from the existing master
                // for the code. For a new code they stay null and false.
                ControlMaster controlMaster = courseVariant.Course.Event.GetControlMasterByPublishedCode(this.controlMaster.PublishedCode);
                if (controlMaster != null)
                {
                    miniStartWindow = controlMaster.BeaconMiniMassStartWindow;
                    stopControl = controlMaster.StopControl;
                }

                // The score counts as zero when the box is empty or holds 0.
                CourseControl.Warning[] warnings = CourseControl.GetWarnings(courseVariant, classes, CourseControl.ConvertNumberFromPresentation(this._objNumber.Value).Value, this.controlType.Value, this.controlMaster.StationsConfig, miniStartWindow, this.exclude.Value, activitiesList.ToArray(), !scorePoints.Value.HasValue || scorePoints.Value.Value == 0, this.timePrecedenceEditor.Value, stopControl);

                if (warnings.Length > 0)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("The following warnings have been generated. Continue anyway?");
                    sb.AppendLine();
                    foreach (CourseControl.Warning warning in warnings)
                    {
                        sb.AppendLine(warning.FullMessage);
                    }

                    questions.Add(new MultipleQuestion(sb.ToString(), true));
                }

                // A changed number takes precedence, so the duplicate prompt is considered only
                // when the number is unchanged.
                if (ChangedNumber)
                {
                    questions.Add(new MultipleQuestion("You have changed the control number, this means other control numbers will be adjusted. Continue?", true));
                }
                else if (CascadeDuplicate)
                {
                    questions.Add(new MultipleQuestion("This is a duplicate control number, this means the later controls will be moved up one number. Continue?", true));
                }

                // The check compares presentation text with that of 0, so only the start number
                // triggers it. A prompt is added only when the other start controls share a common
                // precedence and it differs from the entered one.
                if (this._objNumber.Value == CourseControl.ConvertNumberForPresentation(0))
                {
                    CourseControl[] otherStartControls = OtherStartControls();

                    if (otherStartControls.Length > 0)
                    {
                        CourseControlConfig.CourseControlTimePrecedence[] timePrecedence = TimePrecedenceHelper.CommonPrecedence(otherStartControls);

                if ((timePrecedence != null) && (!TimePrecedenceHelper.PrecedencesEqual(timePrecedence, timePrecedenceEditor.Value)))
                {
                    questions.Add(new MultipleQuestion("The Time Precedence Order you have entered doesn't match all the other start controls. Continue?", true));
                }
                    }
                }

                return questions.ToArray();
            }
        }

        /// <summary>
        /// Writes the form into the course control and its control master within the caller's
        /// transaction. The master is saved before the renumbering calls run and before the control
        /// itself is saved.
        /// </summary>
        protected void UpdateCourseControl(DataTransaction transaction, bool cascadeDuplicate, CourseControl courseControl)
        {
            ControlMaster controlMaster = ControlMaster.FindOrCreate(courseControl.CourseVariant.Course.Event, this.controlMaster.PublishedCode);

            this.controlMaster.UpdateControlMaster(controlMaster);
            courseControl.ControlMaster = controlMaster;

            // The old number is captured before it is overwritten with -999 below, and only when
            // ChangedNumber is true.
            int? existingNumber = null;
            if (ChangedNumber)
            {
                existingNumber = courseControl.Number;
            }

            // The control is parked at -999 until both renumbering calls finish, keeping it clear
            // of the numbers being shifted; the final number is set just before saving.
            courseControl.Number = -999;
            courseControl.ControlType = controlType.Value;
            courseControl.PublishedNumber = publishedNumber.Value;
            courseControl.ExcludeFromTime = exclude.Value;
            courseControl.ExcludedLimit = excludedLimit.Value;
            // A disabled score box is stored as 0. When the box is enabled, ConfigureControls made
            // it required, so Value is expected to be present.
            if (!scorePoints.Enabled)
            {
                courseControl.ScorePoints = 0;
            }
            else
            {
                courseControl.ScorePoints = scorePoints.Value.Value;
            }
            courseControl.MissedPenalty = missedPenalty.Value;
            courseControl.VisitedBonus = visitedBonus.Value;
            courseControl.Discipline = discipline.Value;
            courseControl.Description = overrideDescription.Value;
            courseControl.Activities = activities.Value;
            courseControl.LiveEventUpdate = liveUpdates.Value;
            courseControl.MinLegTime = minLegTime.Value;
            courseControl.NumberToPunch = numberToPunch.Value;
            courseControl.IdentifierControl = identifierControl.Value;
            courseControl.BlockPunchesBefore = blockPunchesBefore.Value;
            courseControl.BlockPunchesAfter = blockPunchesAfter.Value;

            // Stage fields are written only on staged courses; on other courses the stored stage
            // values are left as they were.
            if (DataTableCacheGet.CourseVariant.Course.UseStages)
            {
                courseControl.StageName = stageName.Value;
                courseControl.StageConfig.SectorName = sectorName.Value;

                // Hidden or empty runs-to-count removes any multi-run config; otherwise one is
                // built with the entered counts.
                if (!stageRunsToCount.Visible || stageRunsToCount.Value == null)
                {
                    courseControl.MultiRunConfig = null;
                }
                else
                {
                    courseControl.MultiRunConfig = new CourseControlConfig.CourseControlMultiRun();
                    courseControl.MultiRunConfig.RunsToCount = stageRunsToCount.Value.Value;
                    courseControl.MultiRunConfig.MaximumRuns = stageMaximumRuns.Value;

                }
            }

            courseControl.TimePrecedence = this.timePrecedenceEditor.Value;
            courseControl.TimeLimitConfig = this.scorePenaltyEditor.ValueForSave();

            courseControl.ComplexScoringConfigRaw = this.complexScoringConfig.Value;

            controlMaster.SaveAndCheckStopControl(transaction);

            int number = CourseControl.ConvertNumberFromPresentation(this._objNumber.Value).Value;

            // Moving a control from 5 to 8 first passes 6 and -1 for the old position. When
            // cascadeDuplicate is set, it then passes 8 and +1 for the new position. Both calls
            // pass this control's ID.
            if (existingNumber != null)
            {
                CourseControl.CascadeControlNumbers(transaction, courseControl.CourseVariant, existingNumber.Value + 1, -1, courseControl.ID);
            }
            if (cascadeDuplicate)
            {
                CourseControl.CascadeControlNumbers(transaction, courseControl.CourseVariant, number, +1, courseControl.ID);
            }   
            

            courseControl.Number = number;
            courseControl.Save(transaction);
        }

        /// <summary>
        /// An event-wide recalculation check runs when the event reports a recalc is required;
        /// otherwise only the course is checked. Either way successDelegate is passed on.
        /// </summary>
        protected void Recalc(WinApplication.WorkerSuccessDelegate successDelegate)
        {
            if (DataTableCacheGet.CourseVariant.Course.Event.RecalcRequired)
            {
                Recalculator.RecalcCheckEvent(this, successDelegate);
            }
            else
            {
                Recalculator.RecalcCheckCourse(this, successDelegate);
            }
        }

        /// <summary>
        /// Groups three optional text boxes of up to 20 characters each; only the first box carries
        /// the Activities label.
        /// </summary>
        protected class ActivitiesEditControl : LayoutPanel
        {
            private List<TextBoxText> activities = new List<TextBoxText>();

            public ActivitiesEditControl(View view)
                : base(view, true)
            {
                for (int n = 0; n < 3; n++)
                {
                    TextBoxText text = new TextBoxText(this);
                    if (n == 0)
                    {
                        text.Label = "Activities";
                    }
                    text.Required = false;
                    text.Length = 20;
                    activities.Add(text);
                }
            }

            /// <summary>
            /// The getter returns all three boxes, empty ones included; SaveQuestions filters
            /// blanks out itself.
            /// </summary>
            public string[] Value
            {
                get
                {
                    List<string> result = new List<string>();
                    foreach (TextBoxText activity in activities)
                    {
                        result.Add(activity.Value);
                    }
                    return result.ToArray();
                }
                // Fills boxes from the start of the array and clears the rest, so setting one
                // entry fills the first box and clears the other two. Entries beyond the third are
                // ignored.
                set
                {
                    for (int n = 0; n < 3; n++)
                    {
                        if (value.Length > n)
                        {
                            activities[n].Value = value[n];
                        }
                        else
                        {
                            activities[n].Clear();
                        }
                    }
                }
            }

            /// <summary>
            /// Write-only: the value is applied to each of the three boxes.
            /// </summary>
            public bool Visible
            {
                set
                {
                    foreach (TextBoxText activity in activities)
                    {
                        activity.Visible = value;
                    }
                }
            }
        }
    }
}

/*
 * Builds three "Results Options" editing screens: one for a combined event, one for a single
 * event, and one for an event inside a combined event. The screens share two helper classes.
 * CombinedEventControl edits the combined-event settings and EventControl edits the event-level
 * settings. Each view creates its helpers in DelayedBuild, which puts their widgets on the view.
 * It then merges their sample-file actions into its own and forwards the load, validate and save
 * steps to them. Every helper re-reads the current record from the view's DataTableCacheGet and
 * writes its settings back to that record inside the transaction the view's Save opens.
 */
using System.Collections.Generic;

using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public static class ModifyEventResultsOptionsView
    {
        /**
		 * @brief Modify Combined Event Results Options View
		 * @ingroup ViewsSiTiming
		 */
        public class ModifyEventResultsOptionsCombinedEventView : View<SiTiming, SiTimingDatabase, DataTableCacheGetCombinedEvent>, ISaveView
        {
            /// <summary>
            /// Null until DelayedBuild runs, and Actions, OpenViewShowData, ExtraValidation and
            /// Save all dereference it, so they rely on DelayedBuild having run first.
            /// </summary>
            private CombinedEventControl<DataTableCacheGetCombinedEvent> combinedEventControl;

            public ModifyEventResultsOptionsCombinedEventView(SiTiming application, View parentView) :
                base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                // The control's constructor creates its widgets on this view, so building it here
                // is what places the time format, non-competitive, category, special formats and
                // class configuration fields on the screen.
                combinedEventControl = new CombinedEventControl<DataTableCacheGetCombinedEvent>(this);
            }

            protected override View.Action[] Actions
            {
                get
                {
                    // The list is rebuilt on every read, with the base actions first and then the
                    // control's sample files, which are present only while the class configuration
                    // applies to the current data.
                    List<View.Action> actions = new List<View.Action>(base.Actions);
                    actions.AddRange(combinedEventControl.Actions);

                    return actions.ToArray();
                }
            }

            public override string GetName()
            {
                return "Results Options";
            }

            protected override void OpenViewShowData()
            {
                // The base load runs first, then the control fills its own widgets from the cached
                // combined event.
                base.OpenViewShowData();
                combinedEventControl.OpenViewShowData();
            }

            protected override bool ExtraValidation()
            {
                // The control's result is combined without short-circuiting, so its checks still
                // run, and can mark fields in error, even when the base validation has already
                // failed.
                bool validationResult = base.ExtraValidation();
                if (!combinedEventControl.Validate())
                {
                    validationResult = false;
                }

                return validationResult;
            }

            public void Save()
            {
                bool timeFormatChanged = false;
                // The control copies every widget value onto the combined event and saves it
                // within the transaction supplied to the lambda.
                RunTransactionShowError(transaction =>
                {
                    timeFormatChanged = combinedEventControl.UpdateCombinedEvent(transaction);
                }, null);
            }
        }

        /**
		 * @brief Modify Single Event Results Options View
		 * @ingroup ViewsSiTiming
		 */
        public class ModifyEventResultsOptionsSingleEventView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
        {
            /// <summary>
            /// Generic over the event cache type, which the CombinedEventControl constraint
            /// requires to derive from DataTableCacheGetCombinedEvent, so this view edits the
            /// combined-event settings and the event settings side by side.
            /// </summary>
            private CombinedEventControl<DataTableCacheGetEvent> combinedEventControl;
            private EventControl eventControl;

            public ModifyEventResultsOptionsSingleEventView(SiTiming application, View parentView) :
                base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                // Construction order sets widget order: the combined-event fields are placed
                // first, then the event fields.
                combinedEventControl = new CombinedEventControl<DataTableCacheGetEvent>(this);
                eventControl = new EventControl(this);
            }

            protected override View.Action[] Actions
            {
                get
                {
                    List<View.Action> actions = new List<View.Action>(base.Actions);
                    actions.AddRange(combinedEventControl.Actions);
                    // The actions are the base actions, then the class configuration samples, then
                    // the inter-club and other event samples, each added only when its own
                    // condition holds.
                    actions.AddRange(eventControl.Actions);
                    return actions.ToArray();
                }
            }

            public override string GetName()
            {
                return "Results Options";
            }

            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();
                combinedEventControl.OpenViewShowData();
                eventControl.OpenViewShowData();
            }

            protected override bool ExtraValidation()
            {
                // EventControl has no validation method, so only the combined-event checks can
                // turn a passing base result into a failure here.
                bool validationResult = base.ExtraValidation();
                if (!combinedEventControl.Validate())
                {
                    validationResult = false;
                }

                return validationResult;
            }

            public void Save()
            {
                bool timeFormatChanged = false;
                // Both records are written in the same transaction, the combined event first and
                // then the event.
                RunTransactionShowError(transaction =>
                {
                    timeFormatChanged = combinedEventControl.UpdateCombinedEvent(transaction);
                    eventControl.UpdateEvent(transaction);
                }, null);
            }
        }

        /**
		 * @brief Modify Event Inside Of Combined Event Results Options View
		 * @ingroup ViewsSiTiming
		 */
        public class ModifyEventResultsOptionsEventInCombinedEventView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
        {
            /// <summary>
            /// Only the event-level options are edited by this view, so it holds no
            /// CombinedEventControl and adds no validation of its own.
            /// </summary>
            private EventControl eventControl;

            public ModifyEventResultsOptionsEventInCombinedEventView(SiTiming application, View parentView) :
                base(application, parentView, false)
            {
            }

            protected override void DelayedBuild()
            {
                eventControl = new EventControl(this);
            }

            protected override View.Action[] Actions
            {
                get
                {
                    List<View.Action> actions = new List<View.Action>(base.Actions);
                    actions.AddRange(eventControl.Actions);

                    return actions.ToArray();
                }
            }

            public override string GetName()
            {
                return "Results Options";
            }

            protected override void OpenViewShowData()
            {
                base.OpenViewShowData();
                eventControl.OpenViewShowData();
            }

            /// <summary>
            /// No ExtraValidation override exists in this class, so only the base validation runs
            /// before this save of the event settings.
            /// </summary>
            public void Save()
            {
                RunTransactionShowError(transaction =>
                {
                    eventControl.UpdateEvent(transaction);
                }, null);
            }
        }

        /// <summary>
        /// Shared by the combined-event and single-event views. Each read goes through
        /// view.DataTableCacheGet.CombinedEvent, so it always works on whatever combined event the
        /// view currently caches.
        /// </summary>
        private class CombinedEventControl<T> where T : DataTableCacheGetCombinedEvent
        {
            private View<SiTiming, SiTimingDatabase, T> view;
            /// <summary>
            /// Display format field. Its label switches between "Time Format" and "Time Format
            /// Display" in ConfigureTimeFormats.
            /// </summary>
            private TimeFormatControl timeFormatDisplay;
            /// <summary>
            /// Shown and validated only while the IOFSubSecond special format is ticked; otherwise
            /// the display format is saved in its place.
            /// </summary>
            private TimeFormatControl timeFormatCalculation;
            private CheckBox nonCompetitiveEvent;
            private DropDownList<NonCompetitiveEventSortOrder> nonCompetitiveEventSortOrder;
            private CheckBox onlineResultsHideEvent;
            /// <summary>
            /// Nullable so the blank option maps to null, which is saved as no category results
            /// type.
            /// </summary>
            private DropDownList<CategoryResultsType?> categoryResultsType;
            private CheckBoxList<SpecialResultsFormats> specialResultsFormats;
            private XmlEditor<SiTimingBase.CombinedEventClassConfig.CombinedEventClassConfig> classConfig;

            public CombinedEventControl(View<SiTiming, SiTimingDatabase, T> view)
            {
                this.view = view;
                timeFormatDisplay = new TimeFormatControl(view);
                timeFormatCalculation = new TimeFormatControl(view);
                // The display control gets no label here because ConfigureTimeFormats sets it from
                // the special formats selection.
                timeFormatCalculation.Label = "Time Format Calculation";

                // The non-competitive check box and its sort order list are created inside this
                // panel rather than on the view directly, so they are laid out together.
                LayoutPanel col = new LayoutPanel(view, true);
                {
                    nonCompetitiveEvent = new CheckBox(col);
                    nonCompetitiveEvent.Text = "Non-Competitive Event? (results are not allocated positions or sorted in result order)";
                    // Ticking or unticking the box shows or hides the sort order list through
                    // ConfigureNonCompetitiveEvent.
                    nonCompetitiveEvent.ChangeDelegate = ChangeNonCompetitiveEvent;

                    nonCompetitiveEventSortOrder = new DropDownList<NonCompetitiveEventSortOrder>(col);
                    nonCompetitiveEventSortOrder.Label = "Sort by";
                    nonCompetitiveEventSortOrder.BlankMode = DropDownListBlankMode.PickFirstOnClear;
                    // The sort list is filled directly with every value of the enum, in
                    // declaration order.
                    nonCompetitiveEventSortOrder.SetDataDirect((NonCompetitiveEventSortOrder[])System.Enum.GetValues(typeof(NonCompetitiveEventSortOrder)));
                }

                onlineResultsHideEvent = new CheckBox(view);
                onlineResultsHideEvent.Text = "Online Results Hide Event?";

                categoryResultsType = new DropDownList<CategoryResultsType?>(view);
                categoryResultsType.BlankMode = DropDownListBlankMode.AddBlankOption;
                categoryResultsType.Label = "Category Results";
                categoryResultsType.Required = false;
                // Only these five types are offered, the first being the enum's default value.
                // Validate also checks the chosen type against the event's category configuration.
                CategoryResultsType[] displayOnlyTypes = new CategoryResultsType[]
                {
                     default(CategoryResultsType)
                    ,CategoryResultsType.Strict
                    ,CategoryResultsType.AgePlus
                    ,CategoryResultsType.AgeOpenAndStrict
                    ,CategoryResultsType.GenderOpenPlusStrict
                };

                List<DropDownList<CategoryResultsType?>.DropDownListData> data = new List<DropDownList<CategoryResultsType?>.DropDownListData>();
                foreach (CategoryResultsType category in displayOnlyTypes)
                {
                    // Each entry pairs the helper's display text with the value, which converts to
                    // the nullable type the list holds.
                    data.Add(new DropDownList<CategoryResultsType?>.DropDownListData(CategoryResultsTypeHelper.CategoryResultsTypeToString(category), category));
                }

                categoryResultsType.Data = data.ToArray();

                // The options are not set here; OpenViewShowData fills them because the licensed
                // formats come from the database.
                specialResultsFormats = new CheckBoxList<SpecialResultsFormats>(view, CheckBoxListStyle.Vertical);
                specialResultsFormats.Label = "Special Results Formats";
                specialResultsFormats.ChangeDelegate = ChangeSpecialResultsFormats;

                // The editor is given a schema file name for the class configuration XML.
                classConfig = new XmlEditor<SiTimingBase.CombinedEventClassConfig.CombinedEventClassConfig>(view, "CombinedEventClassConfig.xsd");
                classConfig.Text = "Custom Class Configuration";
            }

            /// <summary>
            /// Offers three sample class configuration files, and only while ClassConfigApplicable
            /// holds; otherwise the array is empty.
            /// </summary>
            public View.Action[] Actions
            {
                get
                {
                    List<View.Action> actions = new List<View.Action>();

                    if (ClassConfigApplicable)
                    {
                        actions.Add(view.Application.ShowSampleFile("CombinedEventClassesDay1AgeDay2Colour.xml", "Day 1 age classes and Day 2 colour coded"));
                        actions.Add(view.Application.ShowSampleFile("CombinedEventClassesABUltraSprint.xml", "AB Ultra Sprint"));
                        actions.Add(view.Application.ShowSampleFile("CombinedEventClassNoCombinedResults.xml", "No Overall (Combined) Results"));
                    }

                    return actions.ToArray();
                }
            }

            public void OpenViewShowData()
            {
                // Read fresh from the view cache each time, so the widgets show the currently
                // cached combined event.
                CombinedEvent combinedEvent = view.DataTableCacheGet.CombinedEvent;

                // The display format is configured with the database's thousandths licence flag,
                // while the calculation format below is always configured with true.
                timeFormatDisplay.Configure( view.Application.Database.TimeFormatDisplayThousandthsLicensed);
                timeFormatDisplay.Value = combinedEvent.TimeFormat(TimeFormatType.Display);
                timeFormatCalculation.Configure(true);
                timeFormatCalculation.Value = combinedEvent.TimeFormat(TimeFormatType.Calculation);
                // Runs after both values are loaded; it runs again once the special formats list
                // is filled, and ChangeSpecialResultsFormats updates it when the user ticks a box.
                ConfigureTimeFormats();

                // The check box is visible only when the licence includes the online results
                // product, but its value is loaded here and saved by UpdateCombinedEvent whether
                // or not it is visible.
                onlineResultsHideEvent.Visible = view.Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.OnlineResults);
                onlineResultsHideEvent.Value = combinedEvent.OnlineResultsHideEvent;

                // The list is visible only when the combined event has a category type, yet its
                // value is still loaded and written back when hidden.
                categoryResultsType.Visible = (combinedEvent.CategoryType != null);
                categoryResultsType.Value = combinedEvent.CategoryResultsType;

                // The box is ticked exactly when a sort order is stored; with none stored, the
                // sort list keeps whatever selection it already had.
                nonCompetitiveEvent.Value = combinedEvent.NonCompetitiveEventSortOrder.HasValue;
                if (combinedEvent.NonCompetitiveEventSortOrder.HasValue)
                {
                    nonCompetitiveEventSortOrder.Value = combinedEvent.NonCompetitiveEventSortOrder.Value;
                }

                // Called directly so the sort list's visibility matches the value just loaded into
                // the check box.
                ConfigureNonCompetitiveEvent();

                List<CheckBoxList<SpecialResultsFormats>.CheckBoxListData> data = new List<CheckBoxList<SpecialResultsFormats>.CheckBoxListData>();
                // Builds the options from the enum, skipping None and any format the database
                // reports as unlicensed. For example, the UTMB flag gets its formatted enum name
                // with "/ITRA" appended.
                foreach (SpecialResultsFormats flag in System.Enum.GetValues(typeof(SpecialResultsFormats)))
                {
                    if (flag == SpecialResultsFormats.None || !view.Application.Database.SpecialResultsFormatIsLicensed(flag))
                    {
                        continue;
                    }

                    // FormatEnumName turns the flag's identifier into the display text, and the
                    // switch below adds extra text for specific flags.
                    string option = CommonFunctions.FormatEnumName(flag.ToString());
                    switch (flag)
                    {
                        case SpecialResultsFormats.UTMB: option += "/ITRA"; break;
                    }

                    data.Add(new CheckBoxList<SpecialResultsFormats>.CheckBoxListData(option, flag, false));
                }

                specialResultsFormats.Data = data.ToArray();
                // Ticks the stored set of formats after the options exist, because setting the
                // options replaces the list's contents.
                specialResultsFormats.ValueFlags = combinedEvent.AllSpecialResultsFormats;
                ConfigureTimeFormats();

                // When the class configuration does not apply, the editor is hidden and not
                // loaded, and UpdateCombinedEvent leaves ClassConfigRaw untouched.
                classConfig.Visible = ClassConfigApplicable;
                if (ClassConfigApplicable)
                {
                    classConfig.Value = combinedEvent.ClassConfigRaw;
                }
            }

            private void ChangeNonCompetitiveEvent()
            {
                ConfigureNonCompetitiveEvent();
            }

            private void ConfigureNonCompetitiveEvent()
            {
                nonCompetitiveEventSortOrder.Visible = nonCompetitiveEvent.Value;
            }

            /// <summary>
            /// False only for a combined event with exactly one event that is a single event with a
            /// single course per entry. Two events give true. Zero events also give true, and the
            /// short-circuit on Length keeps Events[0] from being read in that case.
            /// </summary>
            private bool ClassConfigApplicable
            {
                get
                {
                    CombinedEvent combinedEvent = view.DataTableCacheGet.CombinedEvent;
                    return ((combinedEvent.Events.Length != 1) || !combinedEvent.Events[0].IsSingleEventAndSingleCoursePerEntry);
                }
            }

            private void ChangeSpecialResultsFormats()
            {
                ConfigureTimeFormats();
            }

            /// <summary>
            /// Runs on load and on every special formats change, so the label and the calculation
            /// field always follow the current ticks rather than the stored value.
            /// </summary>
            private void ConfigureTimeFormats()
            {
                timeFormatDisplay.Label = (ShowTimeFormatForCalculation ? "Time Format Display" : "Time Format");
                timeFormatCalculation.Visible = ShowTimeFormatForCalculation;
            }

            /// <summary>
            /// A bitwise test on the ticked flags. For example, IOFSubSecond together with UTMB
            /// gives a non-zero result, so this returns true; any set without IOFSubSecond gives
            /// zero and returns false.
            /// </summary>
            private bool ShowTimeFormatForCalculation => ((specialResultsFormats.ValueFlags & SpecialResultsFormats.IOFSubSecond) > 0);

            /// <summary>
            /// Every check runs even after one fails, so each field can show its own error at the
            /// same time.
            /// </summary>
            public bool Validate()
            {
                bool validationResult = true;

                CombinedEvent combinedEvent = view.DataTableCacheGet.CombinedEvent;
                if (!timeFormatDisplay.Validate())
                {
                    validationResult = false;
                }
                // The calculation format is checked only while it is visible, and its Validate is
                // passed the display value.
                if (ShowTimeFormatForCalculation && !timeFormatCalculation.Validate(timeFormatDisplay.Value))
                {
                    validationResult = false;
                }
                // A blank selection, or a combined event without a category type, skips this
                // check, so null always passes.
                if ((categoryResultsType.Value.HasValue) && combinedEvent.CategoryType != null)
                {
                    if (!combinedEvent.CategoryType.AllowedCategoryResultsType(categoryResultsType.Value.Value))
                    {
                        categoryResultsType.ValidationError = "This is not an allowed type for the category configuration.";
                        validationResult = false;
                    }
                }

                return validationResult;
            }

            public bool UpdateCombinedEvent(DataTransaction transaction)
            {
                // Set when either stored format differs from the value about to be saved. Both
                // comparisons must read the old formats before SetTimeFormats overwrites them.
                bool timeFormatChanged = false;
                CombinedEvent combinedEvent = view.DataTableCacheGet.CombinedEvent;
                string timeFormatDisplayValue = timeFormatDisplay.Value;
                if (combinedEvent.TimeFormat(TimeFormatType.Display) != timeFormatDisplayValue)
                {
                    timeFormatChanged = true;
                }
                // With IOFSubSecond unticked, the calculation format is saved equal to the display
                // format, whatever the hidden calculation field holds. For example, display format
                // X with the box unticked stores X for both.
                string timeFormatCalculationValue = (ShowTimeFormatForCalculation ? timeFormatCalculation.Value : timeFormatDisplayValue);
                if (combinedEvent.TimeFormat(TimeFormatType.Calculation) != timeFormatCalculationValue)
                {
                    timeFormatChanged = true;
                }
                combinedEvent.SetTimeFormats(timeFormatDisplayValue, timeFormatCalculationValue);

                combinedEvent.OnlineResultsHideEvent = onlineResultsHideEvent.Value;
                combinedEvent.CategoryResultsType = categoryResultsType.Value;
                // Unticked clears the sort order to null; ticked stores the selected order, so
                // null is what marks a competitive event.
                if (!nonCompetitiveEvent.Value)
                {
                    combinedEvent.NonCompetitiveEventSortOrder = null;
                }
                else
                {
                    combinedEvent.NonCompetitiveEventSortOrder = nonCompetitiveEventSortOrder.Value;
                }

                combinedEvent.AllSpecialResultsFormats = specialResultsFormats.ValueFlags;

                // When the class configuration is not applicable, the stored raw value is kept,
                // matching OpenViewShowData, which did not load it.
                if (ClassConfigApplicable)
                {
                    combinedEvent.ClassConfigRaw = classConfig.Value;
                }

                // Saved within the caller's transaction; the return value tells the caller whether
                // either time format changed.
                combinedEvent.Save(transaction);

                return timeFormatChanged;
            }
        }

        /// <summary>
        /// Edits the event-level results options: relay sort order, activity options, inter-club,
        /// handicap and series configuration, and which results are included.
        /// </summary>
        private class EventControl
        {
            private View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view;
            private DropDownList<RelayTeam.ResultsSort> relayResultsSortOrder;
            private CheckBoxList<ActivityOptions> activityOptions;
            private XmlEditor<SiTimingBase.InterClubConfig.InterClubConfig> interClubConfig;
            private XmlEditor<SiTimingBase.HandicapTypeConfig.HandicapTypeConfig> handicapType;
            private XmlEditor<SiTimingBase.SeriesResultCalculatorConfig.SeriesResultCalculatorConfig> seriesConfig;
            private DropDownList<ResultsInclude> resultsInclude;

            public EventControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view)
            {
                this.view = view;
                relayResultsSortOrder = new DropDownList<RelayTeam.ResultsSort>(view);
                relayResultsSortOrder.Label = "Relay Results Sort Order";
                // Filled directly with every value of the relay sort enum.
                relayResultsSortOrder.SetDataDirect((RelayTeam.ResultsSort[])System.Enum.GetValues(typeof(RelayTeam.ResultsSort)));

                activityOptions = new CheckBoxList<ActivityOptions>(view, CheckBoxListStyle.Vertical);
                activityOptions.Label = "Activity Options";
                // Any tick or untick rebuilds the option list from the current ticks through
                // RefreshActivityOptions.
                activityOptions.ChangeDelegate = ChangeActivityOptions;

                interClubConfig = new XmlEditor<SiTimingBase.InterClubConfig.InterClubConfig>(view, "InterClubConfig.xsd");
                interClubConfig.Text = "Inter-Club Configuration";

                handicapType = new XmlEditor<SiTimingBase.HandicapTypeConfig.HandicapTypeConfig>(view, "HandicapTypeConfig.xsd");
                handicapType.Text = "Handicap Results Configuration";

                seriesConfig = new XmlEditor<SiTimingBase.SeriesResultCalculatorConfig.SeriesResultCalculatorConfig>(view, "SeriesResultCalculatorConfig.xsd");
                seriesConfig.Text = "Series Results Configuration";

                resultsInclude = new DropDownList<ResultsInclude>(view);
                resultsInclude.Label = "Results Include";
                resultsInclude.SetDataDirect((ResultsInclude[])System.Enum.GetValues(typeof(ResultsInclude)));
            }

            /// <summary>
            /// Offers fourteen sample configuration files, all or none, depending only on whether
            /// the combined event has a club type.
            /// </summary>
            public View.Action[] Actions
            {
                get
                {
                    List<View.Action> actions = new List<View.Action>();

                    if (InterClubApplicable)
                    {
                        actions.Add(view.Application.ShowSampleFile("CSCConfig2026.xml", "Compass Sport Cup/Trophy"));
                        actions.Add(view.Application.ShowSampleFile("YBTFinalConfig2026.xml", "Yvette Baker Trophy/Shield - Final"));
                        actions.Add(view.Application.ShowSampleFile("YBTQualConfig2026.xml", "Yvette Baker Trophy/Shield - Qualifier"));
                        actions.Add(view.Application.ShowSampleFile("LaurieBradley2026.xml", "Laurie Bradley Trophy"));
                        actions.Add(view.Application.ShowSampleFile("JSTConfig2010.xml", "Jamie Stevenson Trophy"));
                        actions.Add(view.Application.ShowSampleFile("JHIIndividual.xml", "Junior Home Internationals"));
                        actions.Add(view.Application.ShowSampleFile("SHIIndividual.xml", "Senior Home Internationals"));
                        actions.Add(view.Application.ShowSampleFile("BritishSchoolsScoreChampionships.xml", "British Schools Score Championships"));
                        actions.Add(view.Application.ShowSampleFile("BritishSchoolsOrienteeringChampionships.xml", "British Schools Orienteering Championships"));
                        actions.Add(view.Application.ShowSampleFile("FellRaceTeamResults.xml", "Fell Race Teams - Based on Time Taken"));
                        actions.Add(view.Application.ShowSampleFile("FellRaceTeamResultsPosition.xml", "Fell Race Teams - Based on Position"));
                        actions.Add(view.Application.ShowSampleFile("TeamEnduro.xml", "Team Enduro"));
                        actions.Add(view.Application.ShowSampleFile("MountainMarathonVeteransHandicap.xml", "Mountain Marathon Veterans Handicap"));
                        actions.Add(view.Application.ShowSampleFile("BasicSeriesConfig.xml", "Series Results Example"));
                    }

                    return actions.ToArray();
                }
            }

            public void OpenViewShowData()
            {
                // Read fresh from the view cache, so the widgets show the currently cached event.
                Event evt = view.DataTableCacheGet.Event;
                // Visible only for relay events, though the value is loaded here and written back
                // by UpdateEvent in every case.
                relayResultsSortOrder.Visible = (evt.IsRelay);
                relayResultsSortOrder.Value = evt.RelayResultsSortOrder;

                // The stored flags are passed in because the check box list holds no ticks yet,
                // and the option set depends on whether UseActivityReporting is among them.
                RefreshActivityOptions(evt.AllActivityOptions);

                interClubConfig.Visible = (InterClubApplicable);
                if (InterClubApplicable)
                {
                    interClubConfig.Value = evt.InterClubConfigRaw;
                }

                // The handicap editor has no applicability condition: it is always loaded here and
                // always written back in UpdateEvent.
                handicapType.Value = evt.HandicapTypeConfigRaw;

                // Hidden and not loaded when the event has no series name, and UpdateEvent then
                // keeps the stored series configuration.
                seriesConfig.Visible = (SeriesApplicable);
                if (SeriesApplicable)
                {
                    seriesConfig.Value = evt.SeriesConfigRaw;
                }

                resultsInclude.Value = evt.ResultsInclude;
            }

            private void ChangeActivityOptions()
            {
                RefreshActivityOptions();
            }

            /// <summary>
            /// On load, the stored flags decide the options. On a change, the flags currently
            /// ticked decide them. For example, stored flags holding UseActivityReporting list that
            /// box and every other real option, while flags without it list only the
            /// UseActivityReporting box.
            /// </summary>
            private void RefreshActivityOptions(ActivityOptions? initialValue = null)
            {
                ActivityOptions refreshOptions = (initialValue != null ? initialValue.Value : activityOptions.ValueFlags);

                // Build data.
                List<CheckBoxList<ActivityOptions>.CheckBoxListData> data = new List<CheckBoxList<ActivityOptions>.CheckBoxListData>();
                foreach (ActivityOptions activityOption in System.Enum.GetValues(typeof(ActivityOptions)))
                {
                    bool include;
                    switch (activityOption)
                    {
                        case ActivityOptions.Off:
                            {
                                include = false;
                                break;
                            }
                        case ActivityOptions.UseActivityReporting:
                            {
                                include = true;
                                break;
                            }
                        default:
                            {
                                // Every real option is listed only while the UseActivityReporting bit is
                                // set in the current flags; with it cleared, only the UseActivityReporting
                                // box remains, so unticking it hides the rest until it is ticked
                                // again. Off is never listed.
                                include = ((refreshOptions & ActivityOptions.UseActivityReporting) > 0);
                                break;
                            }
                    }

                    if (include)
                    {
                        data.Add(new CheckBoxList<ActivityOptions>.CheckBoxListData(activityOption));
                    }
                }

                activityOptions.Data = data.ToArray();
                // The flags are set again after the options are replaced, so the ticks carry over
                // into the rebuilt list.
                activityOptions.ValueFlags = refreshOptions;
            }

            /// <summary>
            /// Inter-club configuration applies only when the combined event that owns this event
            /// has a club type.
            /// </summary>
            private bool InterClubApplicable => (view.DataTableCacheGet.Event.CombinedEvent.ClubType != null);
            /// <summary>
            /// Series configuration applies only when the event has a non-empty series name.
            /// </summary>
            private bool SeriesApplicable => (!string.IsNullOrEmpty(view.DataTableCacheGet.Event.SeriesName));

            /// <summary>
            /// Copies every widget value onto the cached event and saves it in the given
            /// transaction. Inter-club and series values are written only when applicable, so
            /// hidden editors never overwrite stored configuration.
            /// </summary>
            public void UpdateEvent(DataTransaction transaction)
            {
                Event evt = view.DataTableCacheGet.Event;
                evt.RelayResultsSortOrder = relayResultsSortOrder.Value;

                // Whatever flags are ticked are saved as they stand.
                evt.AllActivityOptions = activityOptions.ValueFlags;
                if (InterClubApplicable)
                {
                    evt.InterClubConfigRaw = interClubConfig.Value;
                }

                evt.HandicapTypeConfigRaw = handicapType.Value;

                if (SeriesApplicable)
                {
                    evt.SeriesConfigRaw = seriesConfig.Value;
                }

                evt.ResultsInclude = resultsInclude.Value;

                evt.Save(transaction);
            }
        }
    }
}

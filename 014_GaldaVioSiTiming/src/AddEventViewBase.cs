/*
 * Provides the shared form for adding an event: a name, an event type and the settings that depend
 * on it. These are turned into an EventTemplateHelper.TemplateDetails and handed to a subclass's
 * CreateEvent. DelayedBuild creates every control once, calling BuildControlsAfterName right after
 * the name box so a subclass can add its own controls. ConfigureTemplate reruns whenever the event
 * type, BMBO type, options, safety checkbox or punch-registration checkbox changes; it sets which
 * fields are visible and required and rebuilds the dependent lists. Save reads only the values
 * that apply to the current choices, and the subclass finishes through AfterCreateCombinedEvent or
 * AfterCreateEvent, which show any messages and close the view.
 */
namespace GaldaVio.SiTiming
{
    using System;
    using System.Collections.Generic;
    using GaldaVio.Constants;
    using GaldaVio.Data;
    using GaldaVio.Base;
    using GaldaVio.SiTimingBase;
    using GaldaVio.WinBase;

    public abstract class AddEventViewBase<T> : View<SiTiming, SiTimingDatabase, T>, ISaveView where T : DataTableCacheGetSingleton
    {
        /// <summary>
        /// This callback may be null. Only AfterCreateCombinedEvent invokes it, passing the created
        /// combined event.
        /// </summary>
        private RestoreView<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>.AfterRestoreDelegate afterAddDelegate;
        /// <summary>
        /// Protected so that subclasses can pass the entered name on when they create the event.
        /// </summary>
        protected TextBoxText name;
        private DropDownList<EventTemplateHelper.EventType> eventType;
        private DropDownList<EventTemplateHelper.CardTypesAllowed> cardTypesAllowed;
        private TextBoxInteger lappedEnduroMaxCompetitors;

        private CheckBox createSafetyControl;
        private TextBoxInteger safetyControlCode;

        private DropDownList<string> country;
        private DropDownList<EventTemplateHelper.BMBOEventType> bmboEventType;
        private CheckBoxList<EventTemplateHelper.Options> checkBoxOptions;

        private TextBoxTime timeLimit;
        private DropDownList<int?> controlNumberRange;

        private CheckBox punchRegWithSafety;
        private DropDownList<StationMode> punchRegMode;

        /// <summary>
        /// Called by DelayedBuild after the Name box is created and before the event type list, so
        /// subclass controls are built between them.
        /// </summary>
        protected abstract void BuildControlsAfterName();

        public AddEventViewBase(SiTiming application, View parentView, RestoreView<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>.AfterRestoreDelegate afterAddDelegate)
            :
                base(application, parentView, false)
        {
            this.afterAddDelegate = afterAddDelegate;
        }

        protected override void DelayedBuild()
        {
            name = new TextBoxText(this);
            name.Label = "Name";
            name.Length = 50;

            BuildControlsAfterName();

            eventType = new DropDownList<EventTemplateHelper.EventType>(this);
            eventType.Label = "Event Type";
            eventType.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            eventType.ChangeDelegate = ChangeEventType;
            List<DropDownList<EventTemplateHelper.EventType>.DropDownListData> eventTypeData = new List<DropDownList<EventTemplateHelper.EventType>.DropDownListData>();
            foreach (EventTemplateHelper.EventType value in Enum.GetValues(typeof(EventTemplateHelper.EventType)))
            {
                // There is one entry per EventType value, labelled through EventTypeToString.
                eventTypeData.Add(new DropDownList<EventTemplateHelper.EventType>.DropDownListData(EventTemplateHelper.EventTypeToString(value), value));
            }
            eventType.Data = eventTypeData.ToArray();

            cardTypesAllowed = new DropDownList<EventTemplateHelper.CardTypesAllowed>(this);
            cardTypesAllowed.BlankMode = DropDownListBlankMode.AddBlankOption;
            cardTypesAllowed.Label = "SI-Card Types Allowed";

            lappedEnduroMaxCompetitors = new TextBoxInteger(this);
            lappedEnduroMaxCompetitors.SetMinValue(1);
            lappedEnduroMaxCompetitors.Label = "Max Competitors per Entry";

            // Each change of the safety checkbox reruns ConfigureTemplate, so the code box beside
            // it shows or hides straight away.
            LayoutPanel safetyControl = new LayoutPanel(this, true);
            createSafetyControl = new CheckBox(safetyControl);
            createSafetyControl.Text = "Create a safety control for participants to punch after the finish?";
            createSafetyControl.ChangeDelegate = delegate
            {
                ConfigureTemplate();
            };
            safetyControlCode = new TextBoxInteger(safetyControl);
            safetyControlCode.SetMinValue(0);
            // Codes outside 0 to 511 are rejected by the integer box. OpenViewShowData fills in a
            // default each time the view opens.
            safetyControlCode.SetMaxValue(511);

            country = new DropDownList<string>(this);
            country.Label = "Country";

            bmboEventType = new DropDownList<EventTemplateHelper.BMBOEventType>(this);
            bmboEventType.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            bmboEventType.Label = "BMBO Event Type";
            bmboEventType.ChangeDelegate = delegate
            {
                ConfigureTemplate();
            };
            FillBMBOEventTypes();

            // ValueFlags of this list combines the ticked options into one flags value, which
            // ConfigureTemplate filters and Save passes on.
            checkBoxOptions = new CheckBoxList<EventTemplateHelper.Options>(this, CheckBoxListStyle.Vertical);
            checkBoxOptions.Label = "Options";
            checkBoxOptions.ChangeDelegate = ChangeCheckboxOptions;

            timeLimit = new TextBoxTime(this);
            timeLimit.Label = "Time Limit";
            timeLimit.Required = false;
            timeLimit.TimeFormat = "HH:MM:SS";

            controlNumberRange = new DropDownList<int?>(this);
            controlNumberRange.BlankMode = DropDownListBlankMode.AddBlankOption;
            controlNumberRange.Label = "Control Number Range";
            List<DropDownList<int?>.DropDownListData> controlNumberRangeData = new List<DropDownList<int?>.DropDownListData>();
            // This builds three choices whose stored value is the hundreds digit and whose label
            // comes from string concatenation. For 2 the label is "2" + "01-" + "2" + "36", which
            // gives "201-236".
            for (int digitInHundreds = 1;
                digitInHundreds <= 3;
                digitInHundreds++)
            {
                controlNumberRangeData.Add(new DropDownList<int?>.DropDownListData(
                    digitInHundreds + "01-" + digitInHundreds + 36,
                    digitInHundreds));
            }
            controlNumberRange.Data = controlNumberRangeData.ToArray();
            controlNumberRange.Required = false;
            
            LayoutPanel punchReg = new LayoutPanel(this, true);
            punchRegWithSafety = new CheckBox(punchReg);
            punchRegWithSafety.Text = "Use Punch Registration with Safety Check or Punch Entry Check?";
            punchRegWithSafety.ChangeDelegate = delegate
            {
                ConfigureTemplate();
            };
            punchRegMode = new DropDownList<StationMode>(punchReg);
            // The mode list is shown and required only while punchRegWithSafety is ticked.
            punchRegMode.SetDataDirect(RegsitrationPunchViewBase.AllowedModes);
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // The default is set before ConfigureTemplate decides whether the box is visible at
            // all.
            safetyControlCode.Value = 251;
            ConfigureTemplate();
        }

        private void FillBMBOEventTypes()
        {
            List<DropDownList<EventTemplateHelper.BMBOEventType>.DropDownListData> bmboEventTypeData = new List<DropDownList<EventTemplateHelper.BMBOEventType>.DropDownListData>();
            foreach (EventTemplateHelper.BMBOEventType value in Enum.GetValues(typeof(EventTemplateHelper.BMBOEventType)))
            {
                bmboEventTypeData.Add(new DropDownList<EventTemplateHelper.BMBOEventType>.DropDownListData(EventTemplateHelper.BMBOEventTypeToString(value), value));
            }
            bmboEventType.Data = bmboEventTypeData.ToArray();
        }

        private bool DisplayBMBOCourseCreationTimeLimit
        {
            get
            {
                // This is true only for a BMBO event whose BMBO type is MBOScore. It gates the
                // time limit box, the range check in ExtraValidation and the building of course
                // details in Save.
                return eventType.ValueSelected && (eventType.Value == EventTemplateHelper.EventType.BMBO) && bmboEventType.ValueSelected && (
                    (bmboEventType.Value == EventTemplateHelper.BMBOEventType.MBOScore) || 
                    (bmboEventType.Value == EventTemplateHelper.BMBOEventType.MBOScore));
            }
        }

        private bool DisplayBMBOCourseCreationControlNumberRange
        {
            get
            {
                // The first clause is the time-limit condition, so the control number range is
                // never shown without the time limit.
                return DisplayBMBOCourseCreationTimeLimit && ((checkBoxOptions.ValueFlags & (EventTemplateHelper.Options)0) == 0);
            }
        }

        protected override bool ExtraValidation()
        {
            bool valid = base.ExtraValidation();
            if (DisplayBMBOCourseCreationTimeLimit && DisplayBMBOCourseCreationControlNumberRange)
            {
                // The XOR fails only when exactly one is filled, for example a range of 101-136
                // with no time limit. Both empty means no default course, and both filled lets
                // Save build one.
                if (controlNumberRange.Value.HasValue ^ timeLimit.Value.HasValue)
                {
                    controlNumberRange.ValidationError = "If you want to set-up a default course you must enter both the control number range and the time limit.";
                    valid = false;
                }
            }
            return valid;
        }

        private void ChangeEventType()
        {
            ConfigureTemplate();
        }

        private void ChangeCheckboxOptions()
        {
            ConfigureTemplate();
        }

        private bool ShowCreateSafetyControl
        {
            get
            {
                return eventType.ValueSelected && (eventType.Value == EventTemplateHelper.EventType.MountainMarathon);
            }
        }

        private void ConfigureTemplate()
        {
            RedrawSmoothly(delegate
            {
                if (!eventType.ValueSelected)
                {
                    // With no event type chosen, the card-type list is emptied rather than left
                    // holding choices from a previous type.
                    cardTypesAllowed.SetDataDirect(new EventTemplateHelper.CardTypesAllowed[0]);
                }
                else
                {
                    cardTypesAllowed.SetDataDirect(EventTemplateHelper.CardTypesAllowedChoices(eventType.Value));
                }

                lappedEnduroMaxCompetitors.Visible = eventType.ValueSelected && (eventType.Value == EventTemplateHelper.EventType.LappedEnduro);
                // Required follows Visible here and for the fields below, so hidden fields are not
                // demanded.
                lappedEnduroMaxCompetitors.Required = lappedEnduroMaxCompetitors.Visible;
 
                createSafetyControl.Visible = ShowCreateSafetyControl;
                // The code box appears only when the Mountain Marathon safety checkbox is both
                // shown and ticked.
                safetyControlCode.Visible = ShowCreateSafetyControl && createSafetyControl.Value;
                safetyControlCode.Required = ShowCreateSafetyControl && createSafetyControl.Value;
                
                bmboEventType.Visible = eventType.ValueSelected && (eventType.Value == EventTemplateHelper.EventType.BMBO);
                bmboEventType.Required = bmboEventType.Visible;

                timeLimit.Visible = DisplayBMBOCourseCreationTimeLimit;
                controlNumberRange.Visible = DisplayBMBOCourseCreationControlNumberRange;

                // The current country is captured before the list is replaced, so the choice can
                // be put back if the new list still contains it.
                bool countrySelected = country.ValueSelected;
                string countryCurrentValue = country.Value;
                List<DropDownList<string>.DropDownListData> countryData = new List<DropDownList<string>.DropDownListData>();
                if (eventType.ValueSelected)
                {
                    EventTemplateHelper.Countries countriesAllowed = EventTemplateHelper.CountriesAllowed(eventType.Value);
                    if (countriesAllowed != null)
                    {
                        foreach (string countryCoder in countriesAllowed.CountryCodes)
                        {
                            countryData.Add(new DropDownList<string>.DropDownListData(FlagsHelper.CountryName(countryCoder), countryCoder));
                        }
                        if (countriesAllowed.OtherAllowed)
                        {
                            // The "<Other>" entry stores null, so choosing it gives a null country
                            // value.
                            countryData.Add(new DropDownList<string>.DropDownListData("<Other>", null));
                        }
                    }
                }
                country.Data = countryData.ToArray();
                // The old value is restored only if it exists in the new list. A country dropped
                // for the new event type leaves no restored selection.
                if (countrySelected && Array.Exists(country.Data, delegate(DropDownList<string>.DropDownListData findCountryData)
                    {
                        return findCountryData.Data == countryCurrentValue;
                    }))
                {
                    country.Value = countryCurrentValue;
                }
                // The box is hidden and not required when no event type is chosen or the chosen
                // type allows no countries.
                country.Visible = countryData.Count > 0;
                country.Required = country.Visible;

                // Old ticks are carried over only for options that still apply. With A and B
                // ticked and only A applicable to the new type, newOptions becomes A.
                EventTemplateHelper.Options options = checkBoxOptions.ValueFlags;
                EventTemplateHelper.Options newOptions = (EventTemplateHelper.Options)0;
                List<CheckBoxList<EventTemplateHelper.Options>.CheckBoxListData> optionsData = new List<CheckBoxList<EventTemplateHelper.Options>.CheckBoxListData>();
                if (eventType.ValueSelected)
                {
                    foreach (EventTemplateHelper.Options value in Enum.GetValues(typeof(EventTemplateHelper.Options)))
                    {
                        // Applicability depends on both the event type and the BMBO type, which is
                        // why a BMBO type change also reruns ConfigureTemplate.
                        if (EventTemplateHelper.OptionApplicable(eventType.Value, bmboEventType.Value, value))
                        {
                            optionsData.Add(new CheckBoxList<EventTemplateHelper.Options>.CheckBoxListData(EventTemplateHelper.OptionToString(value), value, false));
                            if ((value & options) > 0)
                            {
                                newOptions |= value;
                            }
                        }
                    }
                }
                checkBoxOptions.Data = optionsData.ToArray();
                checkBoxOptions.ValueFlags = newOptions;
                checkBoxOptions.Visible = optionsData.Count > 0;

                punchRegMode.Visible = punchRegWithSafety.Value;
                punchRegMode.Required = punchRegMode.Visible;
            });
        }

        public void Save()
        {
            // Each optional setting is passed only when its controlling choice is active;
            // otherwise null or zero goes into the template.
            StationMode? punchRegModeValue = null;
            if (punchRegWithSafety.Value)
            {
                punchRegModeValue = punchRegMode.Value;
            }

            Int32? finishStationCode = null;
            if (ShowCreateSafetyControl && createSafetyControl.Value)
            {
                finishStationCode = safetyControlCode.Value;
            }

            int maxCompetitorsPerEntry = 0;
            // Events other than lapped enduro get 0. For lapped enduro, Value.Value relies on the
            // box having been Required while it was visible.
            if (eventType.Value == EventTemplateHelper.EventType.LappedEnduro)
            {
                maxCompetitorsPerEntry = lappedEnduroMaxCompetitors.Value.Value;
            }

            EventTemplateHelper.BMBOCourseCreationDetails bmboCourseCreationDetails = null;
            if (DisplayBMBOCourseCreationTimeLimit &&
                timeLimit.Value.HasValue)
            {
                int controlNumberRangeValue = 0;
                // When the range is not shown, 0 is passed as the range.
                if (DisplayBMBOCourseCreationControlNumberRange)
                {
                    controlNumberRangeValue = controlNumberRange.Value.Value;
                }
                bmboCourseCreationDetails = new EventTemplateHelper.BMBOCourseCreationDetails(
                    controlNumberRangeValue,
                    timeLimit.Value.Value);
            }

            EventTemplateHelper.TemplateDetails templateDetails = new EventTemplateHelper.TemplateDetails(
                eventType.Value,
                cardTypesAllowed.Value,
                checkBoxOptions.ValueFlags,
                bmboEventType.Value,
                country.Data.Length > 0 ? country.Value : String.Empty,
                bmboCourseCreationDetails,
                punchRegModeValue,
                finishStationCode,
                maxCompetitorsPerEntry);
            // Creation is delegated to the subclass. AddCombinedEventView, for example, passes
            // AfterCreateCombinedEvent as its completion callback.
            CreateEvent(templateDetails);
        }

        protected abstract void CreateEvent(EventTemplateHelper.TemplateDetails templateDetails);

        protected void AfterCreateCombinedEvent(CombinedEvent combinedEvent, string[] messages)
        {
            if (afterAddDelegate != null)
            {
                // The combined event is wrapped in a one-element DataTable array to match the
                // delegate's parameter.
                afterAddDelegate(new DataTable[] { combinedEvent });
            }
            AfterCreateCommon(messages);
        }

        protected void AfterCreateEvent(Event eventObj, string[] messages)
        {
            // Unlike the combined case, the add delegate is not called here.
            AfterCreateCommon(messages);
        }

        private void AfterCreateCommon(string[] messages)
        {
            // Messages are joined one per line with CRLF and shown once before the view closes.
            // With no messages the view just closes.
            if (messages.Length > 0)
            {
                Application.ShowMessage(String.Join("\r\n", messages));
            }
            Application.CloseView();
        }
    }
}

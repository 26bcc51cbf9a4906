/*
 * Shows a form for creating a single event, a relay, a combined event with several dated
 * sub-events, or one event inside an existing combined event, all built from an event template.
 * DelayedBuild creates every control once. OpenViewShowData sets defaults and then runs
 * ConfigureEvents and ConfigureTemplate. After that, each change to the event type, BMBO type,
 * options or checkboxes runs ConfigureTemplate again, which recomputes which fields are visible
 * and required and which choices they offer. ExtraValidation checks dates and the course-creation
 * pair, and Save turns the current values into template details for EventTemplateHelper, whose
 * callback shows any messages and closes the view.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// The addModifyType passed to the base class decides which controls DelayedBuild creates, and
	/// Save later switches on it to pick the EventTemplateHelper call.
	/// </summary>
	public class AddEventView : AddModifyEventViewBase, ISaveView
	{
		public AddEventView(SiTiming application, View parentView, AddModifyEventType addModifyType, bool isRelay, RestoreView<SiTiming, SiTimingDatabase>.AfterRestoreDelegate afterAddDelegate = null) : base(application, parentView, addModifyType)
		{
			// A relay is only allowed in SingleEvent mode; any other combination throws
			// ArgumentException before any state is stored.
			if (isRelay && addModifyType != AddModifyEventType.SingleEvent)
			{
				throw new ArgumentException("Can only add relay as a single event!");
			}

			this.isRelay = isRelay;
			this.afterAddDelegate = afterAddDelegate;
		}

		protected override void DelayedBuild()
		{
			name = new TextBoxText(this);
			name.Label = "Name";
			name.Length = 50;

			// The top-level date exists only outside CombinedEvent mode and stays null there,
			// which is why ExtraValidation checks date for null. Combined events take one date per
			// EventDetailsControl row instead.
			if (addModifyType != AddModifyEventType.CombinedEvent)
			{
				date = new TextBoxDate(this);
				date.Label = "Date";
			}

			// The buttons, eventDetailsPanel and eventDetails are created only in this mode.
			// ConfigureEvents treats a null eventDetailsPanel as meaning there are no rows to
			// manage.
			if (addModifyType == AddModifyEventType.CombinedEvent)
			{
				LayoutPanel addButtonsPanel = new LayoutPanel(this, true);

				Button addEvent = new Button(addButtonsPanel);
				addEvent.Text = "Add Event";
				addEvent.SetImage("Plus.gif");
				addEvent.ClickDelegate = AddEvent;
				
				removeEvent = new Button(addButtonsPanel);
				removeEvent.Text = "Remove Event";
				removeEvent.SetImage("Minus.gif");
				removeEvent.ClickDelegate = RemoveEvent;

				eventDetailsPanel = new LayoutPanel(this, false);
				eventDetails = new List<EventDetailsControl>();
			}

			eventType = new DropDownList<EventTemplateHelper.EventType>(this);
			eventType.Label = "Event Type";
			eventType.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			eventType.ChangeDelegate = ChangeEventType;

			List<DropDownList<EventTemplateHelper.EventType>.DropDownListData> eventTypes = new List<DropDownList<EventTemplateHelper.EventType>.DropDownListData>();

			// Each value of the EventType enum becomes one entry, labelled with EventTypeToString.
			foreach (EventTemplateHelper.EventType eventType in Enum.GetValues(typeof(EventTemplateHelper.EventType)))
			{
				eventTypes.Add(new DropDownList<EventTemplateHelper.EventType>.DropDownListData(EventTemplateHelper.EventTypeToString(eventType), eventType));
			}

			this.eventType.Data = eventTypes.ToArray();

			// Its choices are left empty here; ConfigureTemplate fills them from
			// CardTypesAllowedChoices once an event type is chosen.
			cardTypesAllowed = new DropDownList<EventTemplateHelper.CardTypesAllowed>(this);
			cardTypesAllowed.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			cardTypesAllowed.Label = "SI-Card Types Allowed";

			lappedEnduroMaxCompetitors = new TextBoxInteger(this);
			lappedEnduroMaxCompetitors.SetMinValue(1);
			lappedEnduroMaxCompetitors.Label = "Max Competitors per Entry";

			LayoutPanel safetyPanel = new LayoutPanel(this, true);

			createSafetyControl = new CheckBox(safetyPanel);
			createSafetyControl.Text = "Create a safety control for participants to punch after the finish?";
			createSafetyControl.ChangeDelegate = delegate()
			{
				ConfigureTemplate();
			};

			// The code is limited to 0 to 511 and defaults to 251 in OpenViewShowData.
			// ConfigureTemplate shows it only for adventure races when the safety checkbox is
			// ticked.
			safetyControlCode = new TextBoxInteger(safetyPanel);
			safetyControlCode.SetMinValue(0);
			safetyControlCode.SetMaxValue(511);

			country = new DropDownList<string>(this);
			country.Label = "Country";

			bmboEventType = new DropDownList<EventTemplateHelper.BMBOEventType>(this);
			bmboEventType.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			bmboEventType.Label = "BMBO Event Type";
			bmboEventType.ChangeDelegate = delegate()
			{
				ConfigureTemplate();
			};
			FillBMBOEventTypes();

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
			List<DropDownList<int?>.DropDownListData> controlNumberRanges = new List<DropDownList<int?>.DropDownListData>();

			// The label is built from i, while the stored value is i itself. For example, i = 2
			// gives the label "201-236" with value 2, and i = 3 gives "301-336".
			for (int i = 1; i <= 3; i++)
			{
				controlNumberRanges.Add(new DropDownList<int?>.DropDownListData(i.ToString() + "01-" + i.ToString() + (36).ToString(), i));
			}
			controlNumberRange.Data = controlNumberRanges.ToArray();

			// The field is optional on its own, but ExtraValidation requires it together with the
			// time limit.
			controlNumberRange.Required = false;

			LayoutPanel punchRegistration = new LayoutPanel(this, true);

			punchRegWithSafety = new CheckBox(punchRegistration);
			punchRegWithSafety.Text = "Use Punch Registration with Safety Check or Punch Entry Check?";
			punchRegWithSafety.ChangeDelegate = delegate()
			{
				ConfigureTemplate();
			};

			punchRegMode = new DropDownList<StationMode>(punchRegistration);
			punchRegMode.SetDataDirect(RegsitrationPunchViewBase.AllowedModes);

			if (addModifyType != AddModifyEventType.CombinedEvent)
			{
				// allow to freely edit in single events
				splitsAdvertising = new TextBoxText(this);
				// It exists only outside CombinedEvent mode. Save reads it only for the
				// SingleEvent and EventInCombinedEvent cases.
				splitsAdvertising.Length = int.MaxValue;
				splitsAdvertising.Height = 500;
				splitsAdvertising.Label = "Splits Advertising";
				splitsAdvertising.Required = false;
			}
		}

		public override string GetName()
		{
			// Relays get a fixed title; every other mode builds its title with MakeName.
			if (isRelay)
			{
				return "Add Relay Event";
			}
			else
			{
				return MakeName(false, addModifyType);
			}
		}

		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();
			// Combined events start with two sub-event rows, which ConfigureEvents creates. The
			// other modes ignore this count.
			numberEventsToAdd = 2;
			safetyControlCode.Value = 251;
			ConfigureEvents();
			// Running ConfigureTemplate here sets the starting visibility before the user changes
			// anything.
			ConfigureTemplate();
		}

		private void FillBMBOEventTypes()
		{
			List<DropDownList<EventTemplateHelper.BMBOEventType>.DropDownListData> bmboEventTypes = new List<DropDownList<EventTemplateHelper.BMBOEventType>.DropDownListData>();

			foreach (EventTemplateHelper.BMBOEventType bmboEventType in Enum.GetValues(typeof(EventTemplateHelper.BMBOEventType)))
			{
				bmboEventTypes.Add(new DropDownList<EventTemplateHelper.BMBOEventType>.DropDownListData(EventTemplateHelper.BMBOEventTypeToString(bmboEventType), bmboEventType));
			}

			bmboEventType.Data = bmboEventTypes.ToArray();
		}

		/// <summary>
		/// This is true only for DescriptorGame events whose BMBO type is Rogaining, Aquathlon or
		/// Duathlon. Every other case, including no selection, returns false.
		/// </summary>
		private bool DisplayBMBOCourseCreationTimeLimit
		{
			get
			{
				if (eventType.ValueSelected && eventType.Value == EventTemplateHelper.EventType.DescriptorGame && bmboEventType.ValueSelected)
				{
					switch (bmboEventType.Value)
					{
						case EventTemplateHelper.BMBOEventType.Rogaining:
						case EventTemplateHelper.BMBOEventType.Aquathlon:
						case EventTemplateHelper.BMBOEventType.Duathlon:
							return true;
					}
				}

				return false;
			}
		}

		private bool DisplayBMBOCourseCreationControlNumberRange
		{
			get
			{
				// The control number range also needs the DontUseSIDescriptors option to be
				// unticked. Ticking it hides the range but keeps the time limit.
				return DisplayBMBOCourseCreationTimeLimit && !checkBoxOptions.ValueFlags.HasFlag(EventTemplateHelper.Options.DontUseSIDescriptors);
			}
		}

		protected override bool ExtraValidation()
		{
			bool valid = base.ExtraValidation();

			// Only the first numberEventsToAdd rows are checked, so hidden rows left over from an
			// earlier, larger count are ignored. Every row is checked even after a failure, so all
			// errors are marked at once.
			if (addModifyType == AddModifyEventType.CombinedEvent)
			{
				for (int i = 0; i < numberEventsToAdd; i++)
				{
					if (!eventDetails[i].Validate())
					{
						valid = false;
					}
				}
			}

			if (date != null)
			{
				if (date.Value.HasValue)
				{
					// A date later than the active licence expiry is rejected. Each combined
					// sub-event row applies the same rule in its own Validate.
					if (date.Value.Value > Application.Database.ActiveLicence.LicenceDetails.Expiry.Value)
					{
						date.ValidationError = "You cannot add an event beyond your licence expiry date.";
						valid = false;
					}
				}
			}

			if (DisplayBMBOCourseCreationTimeLimit && DisplayBMBOCourseCreationControlNumberRange)
			{
				// The range and the time limit must be both set or both empty. For example, range
				// 2 with no time limit fails, while both empty passes and Save then builds no
				// course details.
				if (controlNumberRange.Value.HasValue != timeLimit.Value.HasValue)
				{
					controlNumberRange.ValidationError = "If you want to set-up a default course you must enter both the control number range and the time limit.";
					valid = false;
				}
			}

			return valid;
		}

		/// <summary>
		/// Number of events to add in combined event
		/// </summary>
		private int numberEventsToAdd;

		/// <summary>
		/// This is true only in SingleEvent mode, as the constructor enforces, and it is passed on
		/// to CreateCombinedEvent.
		/// </summary>
		private bool isRelay;
		/// <summary>
		/// This may be null; AfterCreateCombinedEvent calls it only when it is set.
		/// </summary>
		private RestoreView<SiTiming, SiTimingDatabase>.AfterRestoreDelegate afterAddDelegate;

		private TextBoxText name;
		private TextBoxDate date;

		private Button removeEvent;

		private LayoutPanel eventDetailsPanel;

		/// <summary>
		/// Each instance is one sub-event row in combined mode. Its constructor appends it to the
		/// view's eventDetails, so the row number is the count after adding, and the third row is
		/// labelled "Event 3 Name/Date".
		/// </summary>
		private class EventDetailsControl
		{
			public EventDetailsControl(AddEventView view)
			{
				this.view = view;
				this.view.eventDetails.Add(this);

				int number = this.view.eventDetails.Count;

				LayoutPanel panel = new LayoutPanel(this.view.eventDetailsPanel, true);

				name = new TextBoxText(panel);
				name.Label = "Event " + number.ToString() + " Name/Date";
				name.Length = 50;

				date = new TextBoxDate(panel);
			}

			/// <summary>
			/// Hiding a row also makes its name and date not required, and showing it makes them
			/// required again.
			/// </summary>
			public bool Visible
			{
				set
				{
					name.Visible = value;
					name.Required = value;
					date.Visible = value;
					date.Required = value;
				}
			}

			public EventTemplateHelper.EventDetails EventDetails
			{
				get
				{
					// This reads date.Value.Value, so it expects a date to have been entered.
					// Splits advertising is always null for combined sub-events.
					return new EventTemplateHelper.EventDetails(name.Value, date.Value.Value, null);
				}
			}

			public bool Validate()
			{
				bool valid = true;

				if (date.Value.HasValue)
				{
					if (date.Value.Value > view.Application.Database.ActiveLicence.LicenceDetails.Expiry.Value)
					{
						date.ValidationError = "You cannot add an event beyond your licence expiry date.";
						valid = false;
					}
				}

				return valid;
			}

			private AddEventView view;
			private TextBoxText name;
			private TextBoxDate date;
		}

		/// <summary>
		/// Rows are only ever added, never removed. A lower numberEventsToAdd just hides the extra
		/// rows and keeps what was typed in them.
		/// </summary>
		private List<EventDetailsControl> eventDetails;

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
		private TextBoxText splitsAdvertising;

		private void AddEvent()
		{
			// Each click adds one row; ConfigureEvents creates it when no hidden row can be
			// reused.
			numberEventsToAdd++;
			ConfigureEvents();
		}

		private void RemoveEvent()
		{
			// ConfigureEvents disables this button once the count reaches 1, so the button cannot
			// bring it below one row.
			numberEventsToAdd--;
			ConfigureEvents();
		}

		/// <summary>
		/// For example, going from 2 to 3 rows creates the row at index 2. Going back to 2 only
		/// hides it, and going to 3 again shows the same row with its earlier values.
		/// </summary>
		private void ConfigureEvents()
		{
			if (eventDetailsPanel != null)
			{
				RedrawSmoothly(() =>
				{
					removeEvent.Enabled = numberEventsToAdd > 1;

					for (int i = 0; i < numberEventsToAdd; i++)
					{
						// When the list is exactly i long, the next row is missing. The
						// constructor appends itself, so eventDetails[i] exists on the next line.
						if (eventDetails.Count == i)
						{
							new EventDetailsControl(this);
						}
						eventDetails[i].Visible = true;
					}

					for (int i = numberEventsToAdd; i < eventDetails.Count; i++)
					{
						eventDetails[i].Visible = false;
					}
				});
			}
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
			get { return eventType.ValueSelected && eventType.Value == EventTemplateHelper.EventType.AdventureRace; }
		}

		/// <summary>
		/// Every dependent field is recomputed from the current selections inside one
		/// RedrawSmoothly call, so the result never depends on the order of earlier changes.
		/// </summary>
		private void ConfigureTemplate()
		{
			RedrawSmoothly(() =>
			{
				if (!eventType.ValueSelected)
				{
					// With no event type chosen, the card-type list is emptied.
					cardTypesAllowed.SetDataDirect(new EventTemplateHelper.CardTypesAllowed[0]);
				}
				else
				{
					cardTypesAllowed.SetDataDirect(EventTemplateHelper.CardTypesAllowedChoices(eventType.Value));
				}

				lappedEnduroMaxCompetitors.Visible = eventType.ValueSelected && eventType.Value == EventTemplateHelper.EventType.LappedEnduro;
				lappedEnduroMaxCompetitors.Required = lappedEnduroMaxCompetitors.Visible;

				createSafetyControl.Visible = ShowCreateSafetyControl;
				// The code field is shown and required only for adventure races with the safety
				// checkbox ticked.
				safetyControlCode.Visible = ShowCreateSafetyControl && createSafetyControl.Value;
				safetyControlCode.Required = ShowCreateSafetyControl && createSafetyControl.Value;

				bmboEventType.Visible = eventType.ValueSelected && eventType.Value == EventTemplateHelper.EventType.DescriptorGame;
				bmboEventType.Required = bmboEventType.Visible;

				timeLimit.Visible = DisplayBMBOCourseCreationTimeLimit;

				controlNumberRange.Visible = DisplayBMBOCourseCreationControlNumberRange;

				List<DropDownList<string>.DropDownListData> countries = new List<DropDownList<string>.DropDownListData>();

				// The country list comes from CountriesAllowed for the chosen type. When there is
				// no type or a null result, the list stays empty, so the country field is hidden
				// and not required. OtherAllowed adds an "<Other>" entry whose value is null.
				if (eventType.ValueSelected)
				{
					EventTemplateHelper.Countries allowedCountries = EventTemplateHelper.CountriesAllowed(eventType.Value);

					if (allowedCountries != null)
					{
						foreach (string countryCode in allowedCountries.CountryCodes)
						{
							countries.Add(new DropDownList<string>.DropDownListData(FlagsHelper.CountryName(countryCode), countryCode));
						}

						if (allowedCountries.OtherAllowed)
						{
							countries.Add(new DropDownList<string>.DropDownListData("<Other>", null));
						}
					}
				}

				country.Data = countries.ToArray();
				country.Visible = countries.Count > 0;
				country.Required = country.Visible;

				// Ticked options are read before the choices are replaced, and only those still
				// applicable stay ticked. For example, if A and B were ticked and the new type
				// allows only A and C, A stays ticked and B is dropped.
				EventTemplateHelper.Options currentOptions = checkBoxOptions.ValueFlags;
				EventTemplateHelper.Options selectedOptions = EventTemplateHelper.Options.None;
				List<CheckBoxList<EventTemplateHelper.Options>.CheckBoxListData> allowedOptions = new List<CheckBoxList<EventTemplateHelper.Options>.CheckBoxListData>();

				if (eventType.ValueSelected)
				{
					foreach (EventTemplateHelper.Options option in Enum.GetValues(typeof(EventTemplateHelper.Options)))
					{
						if (EventTemplateHelper.OptionApplicable(eventType.Value, bmboEventType.Value, option))
						{
							allowedOptions.Add(new CheckBoxList<EventTemplateHelper.Options>.CheckBoxListData(EventTemplateHelper.OptionToString(option), option, false));

							if ((option & currentOptions) > 0)
							{
								selectedOptions |= option;
							}
						}
					}
				}

				checkBoxOptions.Data = allowedOptions.ToArray();
				checkBoxOptions.ValueFlags = selectedOptions;
				checkBoxOptions.Visible = allowedOptions.Count > 0;

				// The station mode is shown and required only while the punch registration
				// checkbox is ticked.
				punchRegMode.Visible = punchRegWithSafety.Value;
				punchRegMode.Required = punchRegMode.Visible;
			});
		}

		/// <summary>
		/// Optional template values are filled only when their fields apply to the current
		/// selections and are otherwise null or 0, so hidden fields with stale values are not
		/// passed on.
		/// </summary>
		public void Save()
		{
			StationMode? punchRegModeParam = null;

			if (punchRegWithSafety.Value)
			{
				punchRegModeParam = punchRegMode.Value;
			}

			int? safetyControlCodeParam = null;

			if (ShowCreateSafetyControl && createSafetyControl.Value)
			{
				safetyControlCodeParam = safetyControlCode.Value;
			}

			int lappedEnduroMaxCompetitorsParam = 0;

			// Only lapped enduro events read the max-competitors box, which ConfigureTemplate made
			// required for that type. Other types pass 0.
			if (eventType.Value == EventTemplateHelper.EventType.LappedEnduro)
			{
				lappedEnduroMaxCompetitorsParam = lappedEnduroMaxCompetitors.Value.Value;
			}

			EventTemplateHelper.BMBOCourseCreationDetails bmboCourseCreationDetails = null;

			// Course details are built only when the time limit applies and has a value. The
			// control number range stays 0 when it is hidden because DontUseSIDescriptors is
			// ticked.
			if (DisplayBMBOCourseCreationTimeLimit)
			{
				if (timeLimit.Value.HasValue)
				{
					int controlNumberRangeParam = 0;

					if (DisplayBMBOCourseCreationControlNumberRange)
					{
						controlNumberRangeParam = controlNumberRange.Value.Value;
					}

					bmboCourseCreationDetails = new EventTemplateHelper.BMBOCourseCreationDetails(controlNumberRangeParam, timeLimit.Value.Value);
				}
			}

			// When no countries were offered, string.Empty is passed instead of reading the hidden
			// country field.
			EventTemplateHelper.TemplateDetails templateDetails = new EventTemplateHelper.TemplateDetails(eventType.Value, cardTypesAllowed.Value, checkBoxOptions.ValueFlags, 
				bmboEventType.Value, country.Data.Length > 0 ? country.Value : string.Empty, bmboCourseCreationDetails, punchRegModeParam, safetyControlCodeParam, 
				lappedEnduroMaxCompetitorsParam);

			switch (addModifyType)
			{
				case AddModifyEventType.CombinedEvent:

					// Only the first numberEventsToAdd rows are used, in their displayed order,
					// each giving its own name and date.
					EventTemplateHelper.EventDetails[] details = new EventTemplateHelper.EventDetails[numberEventsToAdd];

					for (int i = 0; i < numberEventsToAdd; i++)
					{
						details[i] = eventDetails[i].EventDetails;
					}

					EventTemplateHelper.CreateCombinedEvent(Application.Database, name.Value, false, details, templateDetails, AfterCreateCombinedEvent, Application.LogException);
					break;

				case AddModifyEventType.SingleEvent:

					// A single event is created as a combined event holding one event. The same
					// name is used for both, and the relay flag and splits advertising are passed
					// along.
					EventTemplateHelper.CreateCombinedEvent(Application.Database, name.Value, isRelay, new EventTemplateHelper.EventDetails[] { new EventTemplateHelper.EventDetails(name.Value, date.Value.Value, splitsAdvertising.Value) }, templateDetails, AfterCreateCombinedEvent, Application.LogException);
					break;

				case AddModifyEventType.EventInCombinedEvent:

					// The new event is added to the combined event that DataTableCacheGet returns
					// for this view.
					EventTemplateHelper.CreateEventInCombinedEvent(DataTableCacheGet<CombinedEvent>(), new EventTemplateHelper.EventDetails(name.Value, date.Value.Value, splitsAdvertising.Value), templateDetails, AfterCreateEvent, Application.LogException);
					break;
			}
		}

		/// <summary>
		/// Only combined-event creation notifies afterAddDelegate, passing the new combined event
		/// as the single restored table.
		/// </summary>
		private void AfterCreateCombinedEvent(CombinedEvent combinedEvent, string[] messages)
		{
			if (afterAddDelegate != null)
			{
				afterAddDelegate(new DataTable[] { combinedEvent });
			}

			AfterCreateCommon(messages);
		}

		private void AfterCreateEvent(Event eventObj, string[] messages)
		{
			AfterCreateCommon(messages);
		}

		/// <summary>
		/// All messages are shown together in one dialog, one per line, and the view closes whether
		/// or not there were messages.
		/// </summary>
		private void AfterCreateCommon(string[] messages)
		{
			if (messages.Length > 0)
			{
				Application.ShowMessage(String.Join("\r\n", messages));
			}

			Application.CloseView();
		}
	}
}

/*
 * Provides the add and modify screen for one course control in a course variant. It builds the
 * entry widgets and fills them with defaults or with the stored control. It keeps field
 * visibility, enablement and required flags in step with the control number and control type.
 * Number exit, type and exclusion changes feed through RefreshControlTypes and ConfigureControls,
 * while a published-code change looks up or proposes a control master. Saving asks confirmation
 * questions, then in one transaction writes the control master, renumbers other controls when the
 * number moved or duplicates another, and recalculates; deleting also renumbers later controls and
 * can remove a master left unused.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ControlMasterConfig;
using GaldaVio.WinBase;
using ComplexScoringConfig = GaldaVio.SiTimingBase.ComplexScoringConfig;

namespace GaldaVio.SiTiming
{
	/// <summary>
	/// One instance serves either add or modify, fixed by isModify at construction; in modify mode
	/// the edited control is read from the CourseControl table cache.
	/// </summary>
	public class AddModifyControlView : View<SiTiming>, ISaveView, IDeleteView
	{
		/// <summary>
		/// Decides defaults versus loading stored data, whether the control itself is ignored in
		/// duplicate checks, whether renumbering applies, and what Delete does.
		/// </summary>
		private bool isModify;
		/// <summary>
		/// Number text captured when the box gains focus, compared on exit to detect that the user
		/// edited the number.
		/// </summary>
		private string enterControlNumberValue;
		/// <summary>
		/// Reset to false every time DeleteQuestions is read, set true only by accepting its
		/// delete-master question, and consumed by Delete.
		/// </summary>
		private bool alsoDeleteControlMaster;

		private TextBoxText _objNumber;
		private ControlMasterBasicDetailsControl controlMaster;
		private DropDownList<ControlType> controlType;
		private TextBoxInteger publishedNumber;
		private TextBoxText overrideDescription;
		private DropDownList<CourseControl.LegTimeExcluded> exclude;
		private TextBoxTime excludedLimit;
		private TextBoxInteger scorePoints;
		private TextBoxTime missedPenalty;
		private TextBoxTime visitedBonus;
		private DropDownList<string> discipline;
		private ActivitiesEditControl activities;
		private CheckBox liveUpdates;
		private TextBoxTime minLegTime;
		private TextBoxText stageName;
		private TextBoxInteger stageRunsToCount;
		private TextBoxInteger stageMaximumRuns;
		private TextBoxInteger numberToPunch;
		private CheckBox identifierControl;
		private TextBoxTime blockPunchesBefore;
		private TextBoxTime blockPunchesAfter;
		private TimePrecedenceEditor timePrecedenceEditor;
		private ScorePenaltyEditor scorePenaltyEditor;
		private XmlEditor<ComplexScoringConfig.ControlSettings> complexScoringConfig;

		public AddModifyControlView(SiTiming application, View parentView, bool isModify)
			: base(application, parentView, false)
		{
			this.isModify = isModify;
		}

		protected override void DelayedBuild()
		{
			// The number is kept as text and converted with
			// CourseControl.ConvertNumberFromPresentation wherever a numeric value is needed; the
			// entry and exit handlers track edits to it.
			_objNumber = new TextBoxText(this);
			_objNumber.Label = "Number";
			_objNumber.CapsLock = true;
			_objNumber.EntryDelegate = EnterNumber;
			_objNumber.ExitDelegate = ExitNumber;

			Label lblMaster = new Label(this);
			lblMaster.SetFont(Label.FontType.Title);
			lblMaster.Text = "Control Master:";
			// ChangePublishedCode is called back by the master panel when its published code
			// changes.
			controlMaster = new ControlMasterBasicDetailsControl(this, ChangePublishedCode);

			Label lblBasics = new Label(this);
			lblBasics.SetFont(Label.FontType.Title);
			lblBasics.Text = "Course Control Details:";
			controlType = new DropDownList<ControlType>(this);
			controlType.BlankMode = DropDownListBlankMode.PickFirstOnClear;
			controlType.Label = "Control Type";
			// Changing the type, like changing the exclusion mode below, re-runs ConfigureControls
			// so dependent fields follow the new selection.
			controlType.ChangeDelegate = ChangeControlType;
			publishedNumber = new TextBoxInteger(this);
			publishedNumber.Label = "Published Number";
			publishedNumber.Required = false;
			overrideDescription = new TextBoxText(this);
			overrideDescription.Label = "Description (Override)";
			overrideDescription.Length = 50;
			overrideDescription.Required = false;
			exclude = new DropDownList<CourseControl.LegTimeExcluded>(this);
			exclude.BlankMode = DropDownListBlankMode.AddBlankOption;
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

			timePrecedenceEditor = new TimePrecedenceEditor(this);
			scorePenaltyEditor = new ScorePenaltyEditor(this);

			// The editor is given the schema file name for the complex scoring settings; its text
			// is stored raw on the control.
			complexScoringConfig = new XmlEditor<ComplexScoringConfig.ControlSettings>(this, "ComplexScoringConfig.xsd");
			complexScoringConfig.Text = "Complex Scoring Config";
		}

		/// <summary>
		/// The title depends only on isModify.
		/// </summary>
		public override string GetName()
		{
			if (!isModify)
			{
				return "Add/Insert Course Control";
			}
			else
			{
				return "Modify Course Control";
			}
		}

		/// <summary>
		/// Remembers the text on focus so ExitNumber can tell whether the number was edited.
		/// </summary>
		private void EnterNumber(TextBox textBox)
		{
			enterControlNumberValue = _objNumber.Value;
		}

		/// <summary>
		/// Runs when the number box loses focus. A plain integer such as "31" is copied into an
		/// empty, enabled published number. The type list is then rebuilt for the new number. For
		/// numbers 0 and 1000 an empty, editable score field defaults to 0, and if the text differs
		/// from its value on focus the type is reset to Undefined, e.g. changing "12" to "0" drops
		/// the chosen type.
		/// </summary>
		private void ExitNumber(TextBox textBox)
		{
			if (Base.CommonFunctions.IsInt32(_objNumber.Value))
			{
				if (publishedNumber.Value == null && publishedNumber.Enabled)
				{
					// Assumed numerical control - set published
					publishedNumber.Value = int.Parse(_objNumber.Value);
				}
			}

			// Runs before the special-number handling so the type list already matches the new
			// number.
			RefreshControlTypes();

			// Text that cannot be converted gives null here, which skips the special-number
			// defaults.
			int? controlNumber = CourseControl.ConvertNumberFromPresentation(_objNumber.Value);
			if (controlNumber != null)
			{
				// Special controls can default to 0 points
				if (controlNumber == 0 || controlNumber == 1000)
				{
					if (scorePoints.Visible && scorePoints.Enabled)
					{
						if (scorePoints.Value == null)
						{
							scorePoints.Value = 0;
						}
					}

					// If the number was changed on the page reset the control type
					if (enterControlNumberValue != _objNumber.Value)
					{
						controlType.Value = ControlType.Undefined;
					}
				}
			}
		}

		/// <summary>
		/// Handles a published code change in the master panel; an empty code does nothing. A
		/// master already in the event is shown in full. Otherwise default stations are proposed: a
		/// numeric code such as "45" gives one Punch station with electronic code 45; else control
		/// number 0 gives a StartRadio station and 1000 a FinishRadio station; any other number
		/// gives none and the station rows are cleared. Save then creates the master through
		/// ControlMaster.FindOrCreate.
		/// </summary>
		private void ChangePublishedCode()
		{
			if (!string.IsNullOrEmpty(controlMaster.PublishedCode))
			{
				ControlMaster master = DataTableCacheGet<Event>().GetControlMasterByPublishedCode(controlMaster.PublishedCode);
				if (master != null)
				{
					controlMaster.ShowControlMaster(master.PublishedCode, master.Description, master.ShortDescription, master.StationsConfig);
					Application.ShowMessage("Control master " + master.PublishedCode + " found.");
				}
				else
				{
					// Make up defaults for reading station controls.
					List<Station> stations = new List<Station>();
					int electronicCode;
					if (int.TryParse(controlMaster.PublishedCode, out electronicCode))
					{
						// Control master number is already electronic, so just make it a reader of that type
						var reader = new Station();
						reader.StationMode = Base.StationMode.Punch;
						reader.ElectronicCode = electronicCode;
						stations.Add(reader);
					}
					else
					{
						// Check if the control number is a start or finish
						int? controlNumber = CourseControl.ConvertNumberFromPresentation(_objNumber.Value);
						if (controlNumber != null)
						{
							if (controlNumber == 0)
							{
								var reader = new Station();
								reader.StationMode = Base.StationMode.StartRadio;
								stations.Add(reader);
							}
							if (controlNumber == 1000)
							{
								var reader = new Station();
								reader.StationMode = Base.StationMode.FinishRadio;
								stations.Add(reader);
							}
						}
					}

					controlMaster.ShowControlMaster(controlMaster.PublishedCode, null, null, stations.ToArray());
					if (stations.Count == 0)
					{
						controlMaster.ClearStationRows();
					}
					Application.ShowMessage("No control master found for code " + controlMaster.PublishedCode + " - saving will add a new one.");
				}
			}
		}

		/// <summary>
		/// Fills lists and formats that depend on the course variant, sets visibility from event,
		/// course and licence settings, then loads defaults when adding or the stored control when
		/// modifying. ConfigureControls runs once at the end because RefreshControlTypes and
		/// SetDefaults skip it while IsOpening is true.
		/// </summary>
		protected override void OpenViewShowData()
		{
			base.OpenViewShowData();

			CourseVariant courseVariant = DataTableCacheGet<CourseVariant>();
			// The master panel is reset before loading so no station rows remain from earlier use.
			controlMaster.Configure();
			controlMaster.ClearStationRows();

			RefreshControlTypes();

			// Exclude data
			List<DropDownList<CourseControl.LegTimeExcluded>.DropDownListData> exclusionData = new List<DropDownList<CourseControl.LegTimeExcluded>.DropDownListData>();
			// Although the database has blank all this means is do what you are doing so allow the user to set it explictly.
			exclusionData.Add(new DropDownList<CourseControl.LegTimeExcluded>.DropDownListData(CourseControl.LegTimeExcluded.NoExcludedTime));
			exclusionData.Add(new DropDownList<CourseControl.LegTimeExcluded>.DropDownListData(CourseControl.LegTimeExcluded.AnyExcludedTime));
			// The capped exclusion choice is offered only on courses that use stages.
			if (courseVariant.Course.UseStages)
			{
				exclusionData.Add(new DropDownList<CourseControl.LegTimeExcluded>.DropDownListData(CourseControl.LegTimeExcluded.CapExcludedTime));
			}
			exclude.Data = exclusionData.ToArray();

			List<string> disciplineData = new List<string>();
			// Without a multi-discipline config the list stays empty and the field is hidden
			// further down.
			if (courseVariant.CourseCheckingConfig.MultiDisciplineScoreConfig != null)
			{
				foreach (var discp in courseVariant.CourseCheckingConfig.MultiDisciplineScoreConfig.Discipline)
				{
					disciplineData.Add(discp.Name);
				}
			}
			discipline.SetDataDirect(disciplineData.ToArray());

			// Times
			excludedLimit.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.ModeEntry);
			missedPenalty.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.ModeEntry);
			visitedBonus.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.ModeEntry);
			minLegTime.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormat(TimeFormatType.ModeEntry);
			// The block-punch fields use the event's time-of-day format, while the other time
			// fields use its plain entry format.
			blockPunchesBefore.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.ModeEntry);
			blockPunchesAfter.TimeFormat = courseVariant.Course.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.ModeEntry);

			// Visibility
			overrideDescription.Visible = courseVariant.Course.Event.ControlNamingModel.AllowCourseControlDescription;
			discipline.Visible = courseVariant.CourseCheckingConfig.MultiDisciplineScoreConfig != null;
			activities.Visible = courseVariant.Course.Event.GetActivityOption(ActivityOptions.EnableLiveUpdates);
			// Shown only when the active licence covers the product checked here.
			liveUpdates.Visible = Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.SINET);
			numberToPunch.Visible = courseVariant.Course.Event.LazyPunching;
			complexScoringConfig.Visible = courseVariant.Course.ComplexScoring;
			stageName.Visible = courseVariant.Course.UseStages;

			scorePenaltyEditor.Configure();

			if (!isModify)
			{
				SetDefaults();
			}
			else
			{
				CourseControl courseControl = DataTableCacheGet<CourseControl>();
				_objNumber.Value = CourseControl.ConvertNumberForPresentation(courseControl.Number);
				// The type list depends on the number, so it is rebuilt after the stored number is
				// shown and before the stored type is assigned; otherwise that type might not be
				// among the choices.
				RefreshControlTypes();
				controlMaster.ShowControlMaster(courseControl.ControlMaster.PublishedCode, courseControl.ControlMaster.Description, courseControl.ControlMaster.ShortDescription, courseControl.ControlMaster.StationsConfig);
				controlType.Value = courseControl.ControlType;
				publishedNumber.Value = courseControl.PublishedNumber;
				overrideDescription.Value = courseControl.Description;
				exclude.Value = courseControl.ExcludeFromTime;
				excludedLimit.Value = courseControl.ExcludedLimit;
				scorePoints.Value = courseControl.ScorePoints;
				missedPenalty.Value = courseControl.MissedPenalty;
				visitedBonus.Value = courseControl.VisitedBonus;
				discipline.Value = courseControl.Discipline;
				activities.Value = courseControl.Activities;
				liveUpdates.Value = courseControl.LiveEventUpdate;
				minLegTime.Value = courseControl.MinLegTime;
				numberToPunch.Value = courseControl.NumberToPunch;

				stageName.Value = courseControl.StageName;
				// Run counts are loaded only when the control has a multi-run config.
				if (courseControl.MultiRunConfig != null)
				{
					stageRunsToCount.Value = courseControl.MultiRunConfig.RunsToCount;
					stageMaximumRuns.Value = courseControl.MultiRunConfig.MaximumRuns;
				}

				identifierControl.Value = courseControl.IdentifierControl;
				blockPunchesBefore.Value = courseControl.BlockPunchesBefore;
				blockPunchesAfter.Value = courseControl.BlockPunchesAfter;
				timePrecedenceEditor.Value = courseControl.TimePrecedence;
				scorePenaltyEditor.Display(courseControl);
				complexScoringConfig.Value = courseControl.ComplexScoringConfigRaw;
			}

			ConfigureControls();
		}

		/// <summary>
		/// Derives enabled, visible and required states from the exclusion mode, the bit flags of
		/// the selected control type and course settings, and empties most fields that become
		/// disabled. Called at the end of opening and whenever the number, type or exclusion
		/// changes.
		/// </summary>
		private void ConfigureControls()
		{
			CourseVariant courseVariant = DataTableCacheGet<CourseVariant>();

			// Maximum excluded time only when leg time is excluded
			excludedLimit.Enabled = exclude.Value != CourseControl.LegTimeExcluded.NoExcludedTime;
			// Only the capped mode makes the limit mandatory; other modes except NoExcludedTime
			// leave it optional.
			excludedLimit.Required = exclude.Value == CourseControl.LegTimeExcluded.CapExcludedTime;

			// Certain controls can't have published numbers
			publishedNumber.Enabled = controlType.ValueSelected && (((int)controlType.Value & 34) == 0);
			if (!publishedNumber.Enabled)
			{
				publishedNumber.Value = null;
			}

			// Control missed penalty only for >0 course controls
			missedPenalty.Visible = Array.Find(controlType.Data, data => (((int)data.Data & 4) > 0)) != null;
			missedPenalty.Enabled = missedPenalty.Visible && (controlType.ValueSelected && ((int)controlType.Value & 4) > 0);
			missedPenalty.Required = missedPenalty.Enabled;
			if (!missedPenalty.Enabled)
			{
				missedPenalty.Value = null;
			}

			// Same pattern as the missed penalty, keyed on bit 8.
			visitedBonus.Visible = Array.Find(controlType.Data, data => (((int)data.Data & 8) > 0)) != null;
			visitedBonus.Enabled = visitedBonus.Visible && (controlType.ValueSelected && ((int)controlType.Value & 8) > 0);
			visitedBonus.Required = visitedBonus.Enabled;
			if (!visitedBonus.Enabled)
			{
				visitedBonus.Value = null;
			}

			// Scoring points on points courses only and not special or virtual controls
			scorePoints.Visible = courseVariant.Course.ResultMethod == ResultMethod.Points;
			// Unlike penalty and bonus, the points value is not emptied here; Save stores 0
			// whenever the field is disabled.
			scorePoints.Enabled = scorePoints.Visible && controlType.ValueSelected && CourseControl.CanHavePoints(controlType.Value);
			scorePoints.Required = scorePoints.Visible && scorePoints.Enabled;

			// Stage runs for stage (multi run) controls
			bool stageRuns = courseVariant.Course.UseStages && controlType.ValueSelected && ((int)controlType.Value & 2) > 0;
			stageRunsToCount.Visible = stageRuns;
			stageMaximumRuns.Visible = stageRuns;
		}

		/// <summary>
		/// Rebuilds the type choices from the variant's allowed types. Types with any of bits 4, 8
		/// or 16 are left out when the number cannot be converted or is 1000 or more; e.g. with
		/// number 1000 a type of value 4 is dropped. The previous selection is restored only if it
		/// survives the filter.
		/// </summary>
		private void RefreshControlTypes()
		{
			int? controlNumber = CourseControl.ConvertNumberFromPresentation(_objNumber.Value);

			// Some controls are limited to or banned by data
			List<DropDownList<ControlType>.DropDownListData> drops = new List<DropDownList<ControlType>.DropDownListData>();
			// Captured before Data is replaced so the selection can be restored afterwards.
			ControlType? current = controlType.ValueSelected ? (ControlType?)controlType.Value : null;
			ControlType? newValue = null;
			foreach (var ctype in DataTableCacheGet<CourseVariant>().AllowedControlTypes)
			{
				bool add = true;

				if (((int)ctype & 28) > 0)
				{
					if (controlNumber == null || controlNumber >= 1000)
					{
						add = false;
					}
				}

				if (add)
				{
					drops.Add(new DropDownList<ControlType>.DropDownListData(ControlTypeHelper.ControlTypeToString(ctype), ctype));
					if (current != null && current.Value == ctype)
					{
						newValue = current.Value;
					}
				}
			}
			controlType.Data = drops.ToArray();
			if (newValue != null)
			{
				controlType.Value = newValue.Value;
			}

			// While opening, OpenViewShowData calls ConfigureControls itself once loading is
			// complete.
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
		/// Prepares a new control at the variant's next control number. Number 0 starts with type
		/// Undefined, any other number with the first offered type. Precedence defaults to a single
		/// preferred punching entry; for number 0 it becomes the relay start order on relay events,
		/// then is replaced by the order shared by other start controls when CommonPrecedence finds
		/// one, so the shared order wins. AfterRecalc also calls this to ready the next entry.
		/// </summary>
		private void SetDefaults()
		{
			CourseVariant courseVariant = DataTableCacheGet<CourseVariant>();

			int controlNumber = courseVariant.NextControlNumber;

			_objNumber.Value = CourseControl.ConvertNumberForPresentation(controlNumber);
			RefreshControlTypes();
			if (controlNumber == 0)
			{
				controlType.Value = ControlType.Undefined;
			}
			else
			{
				controlType.Value = controlType.Data[0].Data;
			}

			timePrecedenceEditor.Value = new CourseControlCheckingConfig.CourseControlTimePrecedence[] { TimePrecedenceHelper.CreatePunchingPrecedence(CourseControlCheckingConfig.TimePrecedencePriority.Preferred) };

			if (controlNumber == 0)
			{
				if (courseVariant.Course.Event.IsRelay)
				{
					timePrecedenceEditor.Value = TimePrecedenceHelper.RelayDefaultStartPrecedenceOrder();
				}

				CourseControlCheckingConfig.CourseControlTimePrecedence[] common = TimePrecedenceHelper.CommonPrecedence(OtherStartControls());
				if (common != null)
				{
					timePrecedenceEditor.Value = common;
				}
			}

			if (!IsOpening)
			{
				ConfigureControls();
			}
		}

		/// <summary>
		/// Collects the start controls of every variant of every course in the event except the
		/// variant being edited, skipping variants with no start control. Used to default and to
		/// check the precedence of number 0.
		/// </summary>
		private CourseControl[] OtherStartControls()
		{
			CourseVariant courseVariant = DataTableCacheGet<CourseVariant>();
			List<CourseControl> others = new List<CourseControl>();
			foreach (Course course in Course.GetCoursesForEvent(courseVariant.Course.Event))
			{
				foreach (CourseVariant variant in course.Variants)
				{
					if (variant != courseVariant)
					{
						CourseControl start = variant.StartControl;
						if (start != null)
						{
							others.Add(start);
						}
					}
				}
			}
			return others.ToArray();
		}

		/// <summary>
		/// Adds checks beyond base validation. Unconvertible numbers are rejected. A duplicate
		/// number is an error only outside 1 to 999, e.g. a second 0 or 1000, ignoring the control
		/// being modified; inside that range a duplicate is allowed and Save cascades the numbers.
		/// Stage run counts must agree, and the precedence is validated against the number when a
		/// type is selected.
		/// </summary>
		protected override bool ExtraValidation()
		{
			bool valid = base.ExtraValidation();
			int? number = null;
			if (!String.IsNullOrEmpty(_objNumber.Value))
			{
				number = CourseControl.ConvertNumberFromPresentation(_objNumber.Value);
				if (number == null)
				{
					_objNumber.ValidationError = "Invalid value.";
					valid = false;
				}
				else if (number <= 0 || number >= 1000)
				{
					foreach (CourseControl control in DataTableCacheGet<CourseVariant>().Controls)
					{
						if (control.Number == number.Value)
						{
							if (!isModify || control != DataTableCacheGet<CourseControl>())
							{
								_objNumber.ValidationError = "Control " + _objNumber.Value + " already exists.";
								valid = false;
							}
						}
					}
				}
			}

			if (!controlMaster.Validate(null))
			{
				valid = false;
			}

			// e.g. 3 runs to count with a maximum of 2 is rejected; this check applies even while
			// the fields are hidden.
			if (stageRunsToCount.Value != null && stageMaximumRuns.Value != null && stageRunsToCount.Value.Value > stageMaximumRuns.Value)
			{
				stageRunsToCount.ValidationError = "Cannot be higher than " + stageMaximumRuns.Label + ".";
				valid = false;
			}
			if (stageName.Visible)
			{
				if (string.IsNullOrEmpty(stageName.Value) && stageRunsToCount.Visible && stageRunsToCount.Value != null)
				{
					valid = false;
					// An earlier error on the field is kept rather than overwritten.
					if (string.IsNullOrEmpty(stageRunsToCount.ValidationError))
					{
						stageRunsToCount.ValidationError = "You may not enter a value if you do not have a Stage Name.";
					}
				}
				if (stageMaximumRuns.Visible && stageMaximumRuns.Value != null && stageRunsToCount.Value == null)
				{
					valid = false;
					if (string.IsNullOrEmpty(stageMaximumRuns.ValidationError))
					{
						stageMaximumRuns.ValidationError = "You may not enter a value without also entering how many runs to count.";
					}
				}
			}

			// The second argument is true when the selected type lacks bit 2.
			if (number != null && controlType.ValueSelected && !timePrecedenceEditor.Validate(number.Value, ((int)controlType.Value & 2) == 0))
			{
				valid = false;
			}

			return valid;
		}

		/// <summary>
		/// True only in modify mode when the stored number lay in 1 to 999 and the entered number
		/// differs, e.g. moving control 3 to 7. It reads the cached control's Number, so Save reads
		/// it before setting that control's number to -999.
		/// </summary>
		private bool ChangedNumber
		{
			get
			{
				if (!isModify)
				{
					return false;
				}
				else
				{
					CourseControl control = DataTableCacheGet<CourseControl>();
					return control.Number != CourseControl.ConvertNumberFromPresentation(_objNumber.Value).Value && control.Number > 0 && control.Number < 1000;
				}
			}
		}

		/// <summary>
		/// True when the entered number lies in 1 to 999 and another control of the variant already
		/// has it; the edited control itself is ignored in modify mode.
		/// </summary>
		private bool CascadeDuplicate
		{
			get
			{
				int number = CourseControl.ConvertNumberFromPresentation(_objNumber.Value).Value;
				if (number > 0 && number < 1000)
				{
					foreach (CourseControl control in DataTableCacheGet<CourseVariant>().Controls)
					{
						if (control.Number == number)
						{
							if (!isModify || control != DataTableCacheGet<CourseControl>())
							{
								return true;
							}
						}
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Builds the save questions: base and master questions, one combined question listing
		/// CourseControl warnings, at most one renumbering question, and a start precedence
		/// mismatch question.
		/// </summary>
		public override MultipleQuestion[] SaveQuestions
		{
			get
			{
				List<MultipleQuestion> questions = new List<MultipleQuestion>(base.SaveQuestions);
				questions.AddRange(controlMaster.SaveQuestions(true));

				List<string> newActivities = new List<string>();

				// Blank activity boxes are dropped only for the warning check; Save stores all
				// three values.
				foreach (string activity in activities.Value)
				{
					if (!String.IsNullOrEmpty(activity))
					{
						newActivities.Add(activity);
					}
				}
		
				// Warnings
				CourseVariant courseVariant = DataTableCacheGet<CourseVariant>();
				Class[] classes = Class.GetClassesForCourse(courseVariant.Course);
				TimeSpan? beaconWindow = null;
				// The beacon window is passed only when the code matches an existing master; a new
				// code gives null.
				ControlMaster master = courseVariant.Course.Event.GetControlMasterByPublishedCode(controlMaster.PublishedCode);
				if (master != null)
				{
					beaconWindow = master.BeaconMiniMassStartWindow;
				}

				CourseControl.Warning[] warnings = CourseControl.GetWarnings(courseVariant, classes, CourseControl.ConvertNumberFromPresentation(_objNumber.Value).Value, controlType.Value, controlMaster.StationsConfig, beaconWindow,
					exclude.Value, newActivities.ToArray(), scorePoints.Value == null || scorePoints.Value.Value == 0, timePrecedenceEditor.Value);
				if (warnings.Length > 0)
				{
					System.Text.StringBuilder builder = new System.Text.StringBuilder();
					builder.AppendLine("The following warnings have been generated. Continue anyway?");
					builder.AppendLine();
					foreach (CourseControl.Warning warning in warnings)
					{
						builder.AppendLine(warning.FullMessage);
					}
					questions.Add(new MultipleQuestion(builder.ToString(), true, null, null));
				}

				// Renumbering warnings
				if (ChangedNumber)
				{
					questions.Add(new MultipleQuestion("You have changed the control number, this means other control numbers will be adjusted. Continue?", true, null, null));
				}
				else if (CascadeDuplicate)
				{
					questions.Add(new MultipleQuestion("This is a duplicate control number, this means the later controls will be moved up one number. Continue?", true, null, null));
				}

				// Warn if they don't standardise start controls
				if (_objNumber.Value == CourseControl.ConvertNumberForPresentation(0))
				{
					CourseControl[] othersControls = OtherStartControls();
					if (othersControls.Length > 0)
					{
						CourseControlCheckingConfig.CourseControlTimePrecedence[] common = TimePrecedenceHelper.CommonPrecedence(othersControls);
						if (common != null && !TimePrecedenceHelper.PrecedencesEqual(common, timePrecedenceEditor.Value))
						{
							questions.Add(new MultipleQuestion("The Time Precedence Order you have entered doesn't match all the other start controls. Continue?", true, null, null));
						}
					}
				}

				return questions.ToArray();
			}
		}

		/// <summary>
		/// Writes master and control in one transaction, then recalculates. ChangedNumber,
		/// CascadeDuplicate and the previous number are read while the control still holds its old
		/// number; the number is then set to -999, the other controls are cascaded, and only then
		/// is the new number assigned and saved. E.g. moving 3 to 7 where another 7 exists cascades
		/// from 4 with step -1, then from 7 with step +1, passing this control's ID.
		/// </summary>
		public void Save()
		{
			// Set inside the transaction by comparing the panel with the stored master, and read
			// afterwards to choose the recalculation scope.
			ControlMasterBasicDetailsControl.ChangeType changeType = ControlMasterBasicDetailsControl.ChangeType.None;
			Application.Database.RunTransactionWithRetries(delegate(DataTransaction transaction)
			{
				CourseVariant courseVariant = DataTableCacheGet<CourseVariant>();

				int newNumber = CourseControl.ConvertNumberFromPresentation(_objNumber.Value).Value;
				bool cascade = CascadeDuplicate;

				// An unknown published code produces a new master here.
				ControlMaster controlMasterDataTable = ControlMaster.FindOrCreate(DataTableCacheGet<Event>(), controlMaster.PublishedCode);
				changeType = controlMaster.ControlMasterChanged(controlMasterDataTable);
				controlMaster.UpdateControlMaster(controlMasterDataTable);
				CourseControl courseControl;
				if (isModify)
				{
					courseControl = DataTableCacheGet<CourseControl>();
				}
				else
				{
					courseControl = new CourseControl(courseVariant, false);
				}
				courseControl.ControlMaster = controlMasterDataTable;

				int? previousNumber = null;
				if (ChangedNumber)
				{
					previousNumber = courseControl.Number;
				}
				courseControl.Number = -999;
				courseControl.ControlType = controlType.Value;
				courseControl.PublishedNumber = publishedNumber.Value;
				courseControl.ExcludeFromTime = exclude.Value;
				courseControl.ExcludedLimit = excludedLimit.Value;
				// A disabled points field is saved as 0 whatever the box still holds.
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

				courseControl.StageName = stageName.Value;
				// Hidden or empty run counts remove any stored multi-run config.
				if (!stageRunsToCount.Visible || stageRunsToCount.Value == null)
				{
					courseControl.MultiRunConfig = null;
				}
				else
				{
					courseControl.MultiRunConfig = new CourseControlCheckingConfig.CourseControlMultiRun();
					courseControl.MultiRunConfig.RunsToCount = stageRunsToCount.Value.Value;
					courseControl.MultiRunConfig.MaximumRuns = stageMaximumRuns.Value;
				}

				courseControl.TimePrecedence = timePrecedenceEditor.Value;
				courseControl.TimeLimitConfig = scorePenaltyEditor.ValueForSave();
				courseControl.ComplexScoringConfigRaw = complexScoringConfig.Value;

				// The master is saved before the control that references it.
				controlMasterDataTable.Save(transaction, false, false);
				if (previousNumber != null)
				{
					CourseControl.CascadeControlNumbers(transaction, courseVariant, previousNumber.Value + 1, -1, courseControl.ID);
				}
				if (cascade)
				{
					CourseControl.CascadeControlNumbers(transaction, courseVariant, newNumber, +1, courseControl.ID);
				}
				courseControl.Number = newNumber;
				courseControl.Save(transaction, false, false);
			},
			DataTableCacheRefresh,
			delegate
			{
				// No master change recalculates only this course; a master change recalculates the
				// whole event, results only or with times, as changeType says.
				switch (changeType)
				{
					case ControlMasterBasicDetailsControl.ChangeType.None:
					{
						Recalculator.RecalcCourse(Application, SiTimingBase.EntryEvent.GotResultDataCourse(DataTableCacheGet<Course>()), AfterRecalc, DataTableCacheGet<Course>());
						break;
					}
					case ControlMasterBasicDetailsControl.ChangeType.Recalc:
					{
						Recalculator.RecalcEvent(Application, DataTableCacheGet<Event>().EventStarted, AfterRecalc, Recalculator.RecalcEventType.ResultsOnly, DataTableCacheGet<Event>());
						break;
					}
					case ControlMasterBasicDetailsControl.ChangeType.RecalcWithTimes:
					{
						Recalculator.RecalcEvent(Application, DataTableCacheGet<Event>().EventStarted, AfterRecalc, Recalculator.RecalcEventType.TimesAndResults, DataTableCacheGet<Event>());
						break;
					}
				}
			},
			Application.LogException);
		}

		/// <summary>
		/// After a successful save, modify mode or number 1000 closes the view; otherwise the form
		/// is cleared and reset to defaults for adding the next control.
		/// </summary>
		private void AfterRecalc()
		{
			if (isModify || _objNumber.Value == CourseControl.ConvertNumberForPresentation(1000))
			{
				Application.CloseView();
			}
			else
			{
				ClearView();
				controlMaster.ClearStationRows();
				SetDefaults();
			}
		}

		/// <summary>
		/// Offers to delete the control master when exactly one course uses it and, across that
		/// course's variants, exactly one course control references it. The flag is reset on every
		/// read so an earlier answer cannot carry over.
		/// </summary>
		public override MultipleQuestion[] DeleteQuestions
		{
			get
			{
				List<MultipleQuestion> questions = new List<MultipleQuestion>(base.DeleteQuestions);
				alsoDeleteControlMaster = false;
				if (isModify)
				{
					CourseControl control = DataTableCacheGet<CourseControl>();
					Course[] courses = Course.GetCoursesWithControl(control.ControlMaster);
					if (courses.Length == 1)
					{
						int count = 0;
						foreach (CourseVariant variant in courses[0].Variants)
						{
							foreach (CourseControl courseControl in variant.Controls)
							{
								if (courseControl.ControlMaster == control.ControlMaster)
								{
									count++;
								}
							}
						}
						if (count == 1)
						{
							questions.Add(new MultipleQuestion("This control master is no longer used by any course. Do you want to delete it?", false, delegate { alsoDeleteControlMaster = true; }, null));
						}
					}
				}
				return questions.ToArray();
			}
		}

		/// <summary>
		/// In add mode nothing is stored, so the view just closes. In modify mode the control is
		/// deleted, controls from its number plus one are cascaded with step -1 when its number is
		/// in 1 to 999, and the master is deleted too if that question was accepted.
		/// </summary>
		public void Delete()
		{
			if (!isModify)
			{
				Application.CloseView();
			}
			else
			{
				Application.Database.RunTransaction(delegate(DataTransaction transaction)
				{
					CourseControl control = DataTableCacheGet<CourseControl>();
					control.Delete(transaction, false);
					if (control.Number > 0 && control.Number < 1000)
					{
						CourseControl.CascadeControlNumbers(transaction, control.CourseVariant, control.Number + 1, -1, control.ID);
					}
					if (alsoDeleteControlMaster)
					{
						control.ControlMaster.Delete(transaction, false);
					}
				},
				delegate
				{
					Application.CloseView();
				},
				Application.LogException);
			}
		}

		// Activities things
		private class ActivitiesEditControl : LayoutPanel
		{
			/// <summary>
			/// Exactly three boxes, filled by the constructor; only the first carries the label.
			/// </summary>
			private List<TextBoxText> activities = new List<TextBoxText>();

			public ActivitiesEditControl(View view)
				: base(view, true)
			{
				for (int loop = 0; loop < 3; loop++)
				{
					TextBoxText activity = new TextBoxText(this);
					if (loop == 0)
					{
						activity.Label = "Activities";
					}
					activity.Required = false;
					activity.Length = 20;
					activities.Add(activity);
				}
			}

			/// <summary>
			/// The getter returns one entry per box, blanks included. The setter fills boxes in
			/// order and clears the rest, so a one-element array empties the second and third
			/// boxes, and entries beyond the third are ignored.
			/// </summary>
			public string[] Value
			{
				get
				{
					List<string> values = new List<string>();
					foreach (TextBoxText activity in activities)
					{
						values.Add(activity.Value);
					}
					return values.ToArray();
				}
				set
				{
					for (int loop = 0; loop < 3; loop++)
					{
						if (value.Length > loop)
						{
							activities[loop].Value = value[loop];
						}
						else
						{
							activities[loop].Clear();
						}
					}
				}
			}

			/// <summary>
			/// Write-only; shows or hides all three boxes together.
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

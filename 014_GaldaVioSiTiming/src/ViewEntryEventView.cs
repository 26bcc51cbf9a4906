/*
 * Shows one entry's participation in an event as read-only controls and offers printing, position
 * lookup and result recalculation for it. The constructor registers the navigation sub-views and
 * keeps a separate delete view, which is exposed through IDeleteSubView. DelayedBuild creates the
 * controls once, and ShowEntryEventData fills them from DataTableCacheGet.EntryEvent each time the
 * view opens and after a recalculation. The print buttons ask about the printer named in the ini
 * settings and pass either that printer or null to an overload, where null opens a printer
 * selection.
 */
using System;
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ManualValue;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
	public partial class ViewEntryEventView : ViewEntryViewBase<DataTableCacheGetEntryEvent>, IDeleteSubView
	{
		/// <summary>
		/// Created in the constructor but never added to the navigation panel, so it is reached
		/// only through the DeleteView property.
		/// </summary>
		private readonly DeleteEntryEventView deleteView;
		private LayoutPanel siCardsPanel;
		/// <summary>
		/// Grows on demand when an entry has more cards than boxes and never shrinks; boxes not
		/// needed for the current entry are hidden instead.
		/// </summary>
		private List<TextBoxText> siCards;
		private TextBoxStatus bibNumberEntryEvent;
		private TextBoxText relayTeam;
		private TextBoxTime startTime;
		private TextBoxText startPrefs;
		private TextBoxText courseClass;
		private TextBoxText result;
		private TextBoxText manualValues;
		private CourseClassSelectionHelper<DataTableCacheGetEntryEvent> courseClassSelectionHelper;
		private InterimResultsControl interimResults;
		private Button printSplits;
		private Button printCertificate;
		private Button printSplitsAndCertificate;
		private Button position;
		/// <summary>
		/// Shown only when the combined event holds more than one event.
		/// </summary>
		private Grid<EntryEvent> events;
		/// <summary>
		/// Eight columns, matching the eight titles and eight row strings built in
		/// ShowEntryEventData.
		/// </summary>
		private GridNoData splits;

		public ViewEntryEventView(SiTiming application, View parentView)
			:
			base(application, parentView)
		{
			deleteView = new DeleteEntryEventView(application, this);

			AddToNavigationPanel(new ModifyEntryView(application, this));
			AddToNavigationPanel(new ModifyCombinedEventEntryFromEntryEventView(application, this));
			AddToNavigationPanel(new EditSplitsView(application, this));
			AddToNavigationPanel(new ViewDownloadsView(application, this));
			AddToNavigationPanel(new LostCardView(application, this));
			AddToNavigationPanel(new CombineEntriesView(Application, this, false));
			AddToNavigationPanel(new ManualValuesEntryView(application, this));
			AddToNavigationPanel(new EntrySafetyCommentView(application, this));
			AddToNavigationPanel(new ViewEntrySafetyDataView(application, this));
			AddToNavigationPanel(new SocialMediaView(Application, this, false));
			AddToNavigationPanel(new ImportGPSPunchesView(application, this));
		}

		/// <summary>
		/// siCardsPanel and the siCards list must exist before AddSiCard runs, because it parents
		/// the new box on that panel and appends it to the list. One box is made up front so that
		/// the no-card branch of ShowEntryEventData can always use siCards[0].
		/// </summary>
		protected override void DelayedBuild()
		{
			siCardsPanel = new LayoutPanel(this, false);
			siCards = new List<TextBoxText>();
			AddSiCard();

			BuildEntryMasterControls();

			bibNumberEntryEvent = new TextBoxStatus(this) { Enabled = false };
			relayTeam = new TextBoxText(this) { Label = "Relay Team", Enabled = false };
			startTime = new TextBoxTime(this) { Label = "Start Time", Enabled = false };
			startPrefs = new TextBoxText(this) { Label = "Start Preferences", Enabled = false };
			courseClass = new TextBoxText(this) { Label = "Course/Class", Enabled = false };
			result = new TextBoxText(this) { Label = "Result", Enabled = false };
			manualValues = new TextBoxText(this) { Label = "Manual Adjustments", Enabled = false };

			courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEntryEvent>(this);
			interimResults = new InterimResultsControl(this, courseClassSelectionHelper, false);

			LayoutPanel row = new LayoutPanel(this, true);
			printSplits = new Button(row);
			printSplits.Text = "Print Splits";
			printSplits.SetImage("Print.gif");
			printSplits.ClickDelegate = PrintSplits;
			printCertificate = new Button(row);
			printCertificate.Text = "Print Certificate";
			printCertificate.SetImage("Print.gif");
			printCertificate.ClickDelegate = PrintCertificate;
			printSplitsAndCertificate = new Button(row);
			printSplitsAndCertificate.Text = "Print Splits & Cert";
			printSplitsAndCertificate.SetImage("Print.gif");
			printSplitsAndCertificate.ClickDelegate = PrintSplitsAndCertificate;
			position = new Button(row);
			position.Text = "Position";
			position.ClickDelegate = ShowPosition;
			events = new Grid<EntryEvent>(this, 1);
			splits = new GridNoData(this, 8) { MinHeight = 250 };
			// One width per column; the right-aligned indices 3 to 6, counted from zero, would be
			// Leg, Elapsed, Time of Day and the points or laps column in the titles set later.
			splits.setColumnWidths(new[] { 60, 60, 120, 60, 80, 100, 60, 120 });
			splits.setColumnRightAlign(3, true);
			splits.setColumnRightAlign(4, true);
			splits.setColumnRightAlign(5, true);
			splits.setColumnRightAlign(6, true);
		}

		/// <summary>
		/// Called once at build time and again from ShowEntryEventData for each card beyond the
		/// boxes that already exist.
		/// </summary>
		private void AddSiCard()
		{
			TextBoxText siCard = new TextBoxText(siCardsPanel) { Enabled = false };
			siCards.Add(siCard);
		}

		public override string GetName()
		{
			return "View Entry";
		}

		protected override Type OpenViewCheckDataNotDeletedType
		{
			get { return typeof(EntryEvent); }
		}

		protected override void OpenViewShowData()
		{
			// The base data is shown first, then the event-specific part.
			base.OpenViewShowData();
			ShowEntryEventData();
		}

		protected override Action[] Actions
		{
			get
			{
				// Copies the base actions into a new list so the base array is left as it is;
				// Recalculate is added only when CanCalcResult(true) allows it.
				List<Action> actions = new List<Action>(base.Actions);
				if (DataTableCacheGet.EntryEvent.CanCalcResult(true))
				{
					actions.Add(new Action("Recalculate Result", "Refresh.gif", Recalc));
				}
				return actions.ToArray();
			}
		}

		protected override string NonCompLabel
		{
			get { return CompetitiveHelper.CompetitiveLabel(DataTableCacheGet.EntryEvent.Competitive); }
		}

		/// <summary>
		/// Fills every control from the cached entry event in turn: button visibility, card boxes,
		/// bib, relay, start fields, manual values, course, result and splits grid, the events
		/// grid, and finally at most one error message.
		/// </summary>
		private void ShowEntryEventData()
		{
			ShowEntryMasterData();
			EntryEvent entryEvent = DataTableCacheGet.EntryEvent;
			printSplits.Visible = entryEvent.CanPrintSplits();
			printCertificate.Visible = entryEvent.GotResultData && entryEvent.Event.CertificateLayout != null;
			printSplitsAndCertificate.Visible = entryEvent.GotResultData && entryEvent.Event.CertificateLayout != null;
			// Position needs result data, no non-competitive sort order on the combined event, and
			// at least one position print option for the event.
			position.Visible = entryEvent.GotResultData && entryEvent.Event.CombinedEvent.NonCompetitiveEventSortOrder == null &&
				SplitsPrintOptionPosition.FromSplitsPrintOptions(entryEvent.Event, entryEvent.Event.AllSplitsPrintOptions).Length > 0;

			courseClassSelectionHelper.GetCourses();
			interimResults.Configure(true);

			// Declared outside the loop because its final value, the card count, drives the
			// no-card case and the hiding loop below.
			int i;
			for (i = 0; i < entryEvent.SiCards.Length; i++)
			{
				SiCard siCard = entryEvent.SiCards[i];
				// Only one box can be missing at a time, because the list grows in step with i;
				// with 3 cards and 1 box, a box is added at i = 1 and again at i = 2.
				if (i == siCards.Count)
				{
					AddSiCard();
				}
				siCards[i].Visible = true;
				string label = "SI-Card ";
				// Cards tied to a specific competitor are labelled with that competitor; otherwise
				// they are numbered from 1, and Trim drops the trailing space if the label part is
				// empty.
				if (entryEvent.Event.CombinedEvent.CardAllocation.SpecificCompetitor)
				{
					label += siCard.Competitor.CompetitorRepresentation(false);
				}
				else
				{
					label += i + 1;
				}
				siCards[i].Label = label.Trim();
				siCards[i].Value = CardBatteryLevel.BatteryMessage(siCard.CardNumber.ToString(), siCard.BatteryStatus, false) + SafetyCard.CardUseLegend(siCard);
			}
			// With no cards, the first box still shows a plain "SI-Card" label and an empty value,
			// and i becomes 1 so the hiding loop leaves that box visible.
			if (i == 0)
			{
				siCards[i].Visible = true;
				siCards[i].Label = "SI-Card";
				siCards[i].Value = null;
				i++;
			}
			// Hides boxes left over from an entry shown earlier that had more cards.
			for (; i < siCards.Count; i++)
			{
				siCards[i].Visible = false;
			}
			bibNumberEntryEvent.Visible = entryEvent.Event.BibNumberEntryEventOnlyApplies;
			bibNumberEntryEvent.Label = EntryEvent.BibNumberTypeLabel(entryEvent.Event, false);
			Application.TextBoxStatusDisplayBibNumber(bibNumberEntryEvent, entryEvent.BibNumberEntryEventOnly);

			relayTeam.Visible = entryEvent.Event.IsRelay;
			if (entryEvent.Event.IsRelay)
			{
				relayTeam.Value = entryEvent.RelayTeam.TeamName;
			}

			startTime.TimeFormat = entryEvent.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
			startTime.Visible = entryEvent.Event.UseAllocatedStartTimes;
			startTime.Value = entryEvent.AllocatedStartTime;

			startPrefs.Visible = entryEvent.Event.UseAllocatedStartTimes;
			// For example, a preference, envelope 12 and seeding give "<pref>, Envelope: 12,
			// Seeded"; with none of these, the value is an empty string.
			if (entryEvent.Event.UseAllocatedStartTimes)
			{
				List<string> startPreferences = new List<string>();
				if (entryEvent.StartTimePref != null)
				{
					startPreferences.Add(entryEvent.StartTimePref.Value.ToString());
				}
				if (entryEvent.Entry.EnvelopeNumber != null)
				{
					startPreferences.Add("Envelope: " + entryEvent.Entry.EnvelopeNumber.Value);
				}
				if (entryEvent.Seeded)
				{
					startPreferences.Add("Seeded");
				}
				startPrefs.Value = string.Join(", ", startPreferences.ToArray());
			}

			manualValues.Value = CommonFunctions.GenericJoin("; ", entryEvent.ManualValues,
				value => CommonFunctions.FormatEnumName(value.Name) + ": " + value.StringValue(TimeFormatType.Display,
					entryEvent.Event, false));

			// Stays empty unless the course scores by points or laps, which leaves the seventh
			// column title blank.
			string label2 = string.Empty;
			if (entryEvent.Class != null)
			{
				switch (entryEvent.Class.Course.ResultMethod)
				{
					case ResultMethod.Points:
						label2 = "Points";
						break;
					case ResultMethod.Laps:
						label2 = "Laps";
						break;
				}
			}
			splits.SetTitles(new[] { "Number", "Code", "Description", "Leg", "Elapsed", "Time of Day", label2, string.Empty });
			// With no class, the result box is written only when result data could be calculated.
			if (entryEvent.Class == null)
			{
				if (entryEvent.CanCalcResult(false))
				{
					result.Value = "Result data exists but no Class assigned";
				}
			}
			else
			{
				string courseDisplay = entryEvent.Class.Course.Name;
				// The variant name is added only when there is result data and the course has more
				// than one variant.
				if (entryEvent.GotResultData && entryEvent.Class.Course.Variants.Length > 1)
				{
					courseDisplay += " [" + entryEvent.Result.VariantName + "]";
				}
				if (entryEvent.Class.ShouldPrintClassName)
				{
					courseDisplay += "; ";
					if (entryEvent.Class != null)
						courseDisplay += entryEvent.Class.Name;
				}
				courseClass.Value = courseDisplay;
				if (!entryEvent.GotResultData)
				{
					if (entryEvent.PartDownloaded)
					{
						result.Value = "Part Downloaded";
					}
				}
				else
				{
					result.Value = entryEvent.ResultValue(false, null, true);
					// Recalculates the result to gather each split's disqualification reasons,
					// then appends them space-separated in square brackets.
					if (entryEvent.Result.Disq && entryEvent.ShouldShowDisqReason)
					{
						List<CalculatedResult.DisqReason> disqReasons = new List<CalculatedResult.DisqReason>();
						foreach (CalculatedResult.SplitPublic split in CalculatedResult.CalculateResult(entryEvent, null).Splits)
						{
							disqReasons.AddRange(split.DisqReasons);
						}
						result.Value += " [" + CommonFunctions.GenericJoin(" ", disqReasons.ToArray(), disqReason => disqReason.ReasonString) + "]";
					}
					// Appended only when the helper returns a non-empty message.
					string etaMessage = StoredResultHelper.NextETAMessage(entryEvent.Event, entryEvent.Result, false);
					if (!string.IsNullOrEmpty(etaMessage))
					{
						result.Value += " " + etaMessage;
					}
					List<GridNoData.GridNoDataRow> gridRows = new List<GridNoData.GridNoDataRow>();
					// Each stored split becomes one row of eight strings in the same order as the
					// titles.
					foreach (StoredSplit split in entryEvent.Result.Splits)
					{
						List<string> strings = new List<string>();
						strings.Add(split.PublishedSequence);
						strings.Add(split.PublishedCode);
						strings.Add(split.ControlNameLong);
						strings.Add(entryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.Leg));
						strings.Add(entryEvent.Event.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, split.Elapsed));
						strings.Add(entryEvent.Event.FormatTimespanTimeOfDay(TimeFormatType.Display, split.TimeOfDay, false));
						switch (entryEvent.Class.Course.ResultMethod)
						{
							case ResultMethod.Points:
								// Shows net points; for example, 30 points with 10 penalty points
								// shows "20".
								strings.Add((split.Points - split.PenaltyPoints).ToString());
								break;
							case ResultMethod.Laps:
								if (split.Laps != null)
								{
									strings.Add(split.Laps.Value.ToString());
								}
								else
								{
									// Null keeps the row at eight cells when a split has no lap
									// count.
									strings.Add(null);
								}
								break;
							default:
								strings.Add(null);
								break;
						}
						List<string> mods = new List<string>();
						if (!string.IsNullOrEmpty(split.Error))
						{
							mods.Add(split.Error);
						}
						if (split.TimeSources != null)
						{
							// Only the first time source that carries a time is listed, hence the
							// break.
							foreach (StoredTimeSource timeSource in split.TimeSources)
							{
								if (timeSource.Time != null)
								{
									mods.Add(timeSource.Source.ToString());
									break;
								}
							}
						}
						// The eighth column joins the split error and time source with "; ".
						strings.Add(string.Join("; ", mods.ToArray()));
						gridRows.Add(new GridNoData.GridNoDataRow(strings.ToArray(),
							StoredResultHelper.SplitTextColour(split), null));
					}
					splits.SetData(gridRows.ToArray());
				}
			}
			events.Visible = !entryEvent.Event.CombinedEvent.IsSingleEvent;
			if (!entryEvent.Event.CombinedEvent.IsSingleEvent)
			{
				// Redrawn only for multi-event combined events, the same condition that makes the
				// grid visible.
				RedrawEntryEventsGrid(events, false);
			}
			// Only one message is shown, in priority order: calculation error, then serialisation
			// problem, then missing class, then part download.
			string errorMessage = EntryEvent.ResultCalculationErrorTypeToString(entryEvent.ResultCalculationError);
			if (!string.IsNullOrEmpty(errorMessage))
			{
				Application.ShowError("An error occurred in the result calculation:\r\n\r\n" + errorMessage);
			}
			else if (entryEvent.GotResultData && !entryEvent.ValidateResultSerialisation())
			{
				Application.ShowError("The result on this entry requires a recalculation due to a serialisation issue (Actions: Recalculate Result).");
			}
			else if (entryEvent.Class == null && entryEvent.CanCalcResult(false))
			{
				Application.ShowError("Result data exists but no Class assigned.");
			}
			else if (entryEvent.PartDownloaded)
			{
				Application.ShowError("This entry is part downloaded.");
			}
		}

		/// <summary>
		/// If a splits printer is configured, the user is asked; yes prints there, no passes null
		/// so the overload asks for a printer.
		/// </summary>
		private void PrintSplits()
		{
			if (String.IsNullOrEmpty(Application.GetIniSetting("SplitsPrinter")))
			{
				PrintSplits(null);
			}
			else
			{
				ConnectionString printer = new ConnectionString(Application.GetIniSetting("SplitsPrinter"));
				Application.ShowQuestion("Print splits to " + PrinterConnectionStringConstants.ToString(printer) + "?",
					() => { PrintSplits(printer); }, () => { PrintSplits(null); });
			}
		}

		/// <summary>
		/// The interim-control check runs first. A null printer leads to SelectPrinter, and if that
		/// also gives null, nothing is printed. Exceptions are logged, and the success message is
		/// shown only when printing returns normally.
		/// </summary>
		private void PrintSplits(ConnectionString printer)
		{
			EntryEvent entryEvent = DataTableCacheGet.EntryEvent;
			if (!interimResults.CourseApplies(entryEvent.Class.Course))
			{
				Application.ShowMessage("Cannot print interim splits at this control for this entry.");
				return;
			}
			if (printer == null)
			{
				printer = Application.SelectPrinter("Splits Print", null);
			}
			if (printer != null)
			{
				try
				{
					SiTimingBase.PrintSplits.PrintSplitsPrinter(Application, printer, entryEvent, interimResults.Value, null);
					Application.ShowMessage("Splits printed.");
				}
				catch (Exception exception)
				{
					Application.LogException(exception);
				}
			}
		}

		/// <summary>
		/// Same flow as PrintSplits, using the CertificatePrinter setting.
		/// </summary>
		private void PrintCertificate()
		{
			if (String.IsNullOrEmpty(Application.GetIniSetting("CertificatePrinter")))
			{
				PrintCertificate(null);
			}
			else
			{
				ConnectionString printer = new ConnectionString(Application.GetIniSetting("CertificatePrinter"));
				Application.ShowQuestion("Print certificate to " + PrinterConnectionStringConstants.ToString(printer) + "?",
					() => { PrintCertificate(printer); }, () => { PrintCertificate(null); });
			}
		}

		private void PrintCertificate(ConnectionString printer)
		{
			EntryEvent entryEvent = DataTableCacheGet.EntryEvent;
			// Disqualified entries get no certificate, whatever printer was chosen.
			if (entryEvent.Result.Disq)
			{
				Application.ShowMessage("Can't print certificate as non-finisher.");
				return;
			}
			if (printer == null)
			{
				printer = Application.SelectPrinter("Certificate", null);
			}
			if (printer != null)
			{
				try
				{
					PrintCertificateEvent.Print(Application, printer, entryEvent);
					Application.ShowMessage("Certificate printed.");
				}
				catch (Exception exception)
				{
					Application.LogException(exception);
				}
			}
		}

		/// <summary>
		/// Builds one question covering whichever printers are configured, joined with " and ". Yes
		/// passes each configured printer, or null where none is set. No passes null to both, so
		/// each asks for a printer. The two prints run independently, so one can be refused by its
		/// own checks while the other still prints.
		/// </summary>
		private void PrintSplitsAndCertificate()
		{
			List<string> messages = new List<string>();

			ConnectionString splitsPrinter = null;
			if (!String.IsNullOrEmpty(Application.GetIniSetting("SplitsPrinter")))
			{
				splitsPrinter = new ConnectionString(Application.GetIniSetting("SplitsPrinter"));
				messages.Add("Print splits to " + PrinterConnectionStringConstants.ToString(splitsPrinter) + "?");
			}

			ConnectionString certificatePrinter = null;
			if (!String.IsNullOrEmpty(Application.GetIniSetting("CertificatePrinter")))
			{
				certificatePrinter = new ConnectionString(Application.GetIniSetting("CertificatePrinter"));
				messages.Add("Print certificate to " + PrinterConnectionStringConstants.ToString(certificatePrinter) + "?");
			}

			Application.ShowQuestion(string.Join(" and ", messages.ToArray()),
				() =>
				{
					PrintSplits(splitsPrinter);
					PrintCertificate(certificatePrinter);
				}, () =>
				{
					PrintSplits(null);
					PrintCertificate(null);
				});
		}

		/// <summary>
		/// Reports the entry's position at the control chosen in the interim results control, using
		/// the event's splits print options.
		/// </summary>
		private void ShowPosition()
		{
			var entryEvent = DataTableCacheGet.EntryEvent;
			if (!interimResults.CourseApplies(entryEvent.Class.Course))
			{
				Application.ShowMessage("Cannot show position at this control for this entry.");
				return;
			}
			string message = null;
			var positionDetails = entryEvent.GetCurrentPosition(interimResults.Value, false, entryEvent.Event.AllSplitsPrintOptions);
			if (positionDetails != null)
				message = positionDetails.PositionStringBasic;
			// A null or empty position string is reported as "No result."
			if (message == null || message == String.Empty)
			{
				Application.ShowMessage("No result.");
			}
			else
			{
				Application.ShowMessage(message);
			}
		}

		private void Recalc()
		{
			// Passing null as the second action means declining the question does nothing here.
			Application.ShowQuestion("Recalculate result?", RecalcConfirmed, null);
		}

		public View DeleteView
		{
			get
			{
				return deleteView;
			}
		}

		private void RecalcConfirmed()
		{
			// RecalcInTransaction does the data change inside the transaction, and RecalcCompleted
			// redraws the view.
			RunTransactionShowError(RecalcInTransaction, RecalcCompleted);
		}

		private void RecalcInTransaction(DataTransaction transaction)
		{
			DataTableCacheGet.EntryEvent.Recalc(transaction);
		}

		private void RecalcCompleted()
		{
			// The view is cleared before it is redrawn, so the controls show the recalculated
			// result.
			ClearView();
			ShowEntryEventData();
		}
	}
}

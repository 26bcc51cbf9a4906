/*
 * Shows one entry, read-only, for the event whose data is cached on the view: its SI-Cards,
 * personal and registration details, course/class, result, a splits grid and, for combined events,
 * one row per event. The constructor registers the child views and the delete view. DelayedBuild
 * creates every control once, and ShowData refills them from the cached Event, Entry and
 * EntryEvent each time the view opens or a child view returns. The print, position and recalculate
 * commands read the same cached EntryEvent and use the interim-results control's settings.
 * Recalculation runs in a database transaction and then redraws the view.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// The view both displays an entry and, through IDeleteSubView, exposes a separate view for
    /// deleting entries.
    /// </summary>
    public class ViewEntryView : View<SiTiming>, IDeleteSubView
    {
        /// <summary>
        /// The subviews are created eagerly so the navigation panel lists them before this view is
        /// first shown.
        /// </summary>
        public ViewEntryView(SiTiming application, View parentView)
            :
            base(application, parentView, false)
        {
            // Built with this view as its parent and exposed through DeleteView, so the delete
            // command works on the entry shown here.
            this.deleteView = new DeleteEntriesView(application, this, false);

            // These two EntryView registrations differ only in their second boolean argument, so
            // two distinct entry-editing screens appear in the navigation panel.
            this.AddToNavigationPanel(new EntryView(application, this, true, false, false, false, false, false, null, null));
            this.AddToNavigationPanel(new EntryView(application, this, true, true, false, false, false, false, null, null));
            this.AddToNavigationPanel(new AddModifyCombinedEventEntryView(application, this, true));
            this.AddToNavigationPanel(new EditSplitsView(application, this));
            this.AddToNavigationPanel(new ViewDownloadsView(application, this));
            this.AddToNavigationPanel(new LostCardView(application, this));
            this.AddToNavigationPanel(new CombineEntriesView(application, this));
            this.AddToNavigationPanel(new ManualValuesEntryView(application, this));
            this.AddToNavigationPanel(new EntrySafetyCommentView(application, this));
            this.AddToNavigationPanel(new ViewEntrySafetyDataView(application, this));
            this.AddToNavigationPanel(new SocialMediaView(application, this));
            this.AddToNavigationPanel(new ComplexScoringTestingDataDumpView(application, this));
            this.AddToNavigationPanel(new ImportGPSPunchesView(application, this));
        }

        /// <summary>
        /// Creates the controls only, with no data, because ShowData sets every value, label and
        /// visibility later. Every text box is disabled, so the view cannot edit anything; changes
        /// go through the child views.
        /// </summary>
        protected override void DelayedBuild()
        {
            // One card box is created here, so siCards[0] always exists when ShowData needs a box
            // for entries that have no cards.
            this.siCardsPanel = new LayoutPanel(this, false);
            this.siCards = new List<TextBoxText>();
            this.AddSiCard();

            this.membershipNumbers = new TextBoxText(this);
            this.membershipNumbers.Label = "Membership Numbers";
            this.membershipNumbers.Enabled = false;
            this.raceNumber = new TextBoxText(this);
            this.raceNumber.Label = "Race/Bib Number";
            this.raceNumber.Enabled = false;
            this.name = new TextBoxText(this);
            this.name.Label = "Name";
            this.name.Enabled = false;
            this.categoryEtc = new TextBoxText(this);
            // categoryEtc and club get no label here; ShowData sets their labels from the event
            // configuration.
            this.categoryEtc.Enabled = false;
            this.club = new TextBoxText(this);
            this.club.Enabled = false;
            this.country = new TextBoxText(this);
            this.country.Label = "Country";
            this.country.Enabled = false;
            this.relayTeam = new TextBoxText(this);
            this.relayTeam.Label = "Relay Team";
            this.relayTeam.Enabled = false;
            this.startTime = new TextBoxTime(this);
            this.startTime.Label = "Start Time";
            this.startTime.Enabled = false;
            this.startPrefs = new TextBoxText(this);
            this.startPrefs.Label = "Start Preferences";
            this.startPrefs.Enabled = false;
            this.courseClass = new TextBoxText(this);
            this.courseClass.Label = "Course/Class";
            this.courseClass.Enabled = false;
            this.result = new TextBoxText(this);
            this.result.Label = "Result";
            this.result.Enabled = false;

            this.manualValues = new TextBoxText(this);
            this.manualValues.Label = "Manual Adjustments";
            this.manualValues.Enabled = false;

            this.registrationNotes = new TextBoxText(this);
            this.registrationNotes.Label = "Registration Notes";
            this.registrationNotes.Enabled = false;

            this.eligibility = new TextBoxText(this);
            this.eligibility.Label = "Eligibility";
            this.eligibility.Enabled = false;

            this.customFields = new TextBoxText(this);
            this.customFields.Label = "Custom Fields";
            this.customFields.Enabled = false;

            this.entrySystemId = new TextBoxText(this);
            this.entrySystemId.Label = "Entry System ID";
            this.entrySystemId.Enabled = false;

            // The helper is shared with InterimResultsControl. ShowData loads the event's courses
            // into it before configuring the control.
            this.courseClassSelectionHelper = new CourseClassSelectionHelper();
            this.interimResults = new InterimResultsControl(this, this, this.courseClassSelectionHelper);

            // Buttons created on this horizontal panel sit on one row. ShowData sets their
            // visibility.
            LayoutPanel lineButtons = new LayoutPanel(this, true);

            this.printSplits = new Button(lineButtons);
            this.printSplits.Text = "Print Splits";
            this.printSplits.SetImage("Print.gif");
            this.printSplits.ClickDelegate = this.PrintSplits;

            this.printCertificate = new Button(lineButtons);
            this.printCertificate.Text = "Print Certificate";
            this.printCertificate.SetImage("Print.gif");
            this.printCertificate.ClickDelegate = this.PrintCertificate;

            this.printSplitsAndCertificate = new Button(lineButtons);
            this.printSplitsAndCertificate.Text = "Print Splits & Cert";
            this.printSplitsAndCertificate.SetImage("Print.gif");
            this.printSplitsAndCertificate.ClickDelegate = this.PrintSplitsAndCertificate;

            this.position = new Button(lineButtons);
            this.position.Text = "Position";
            this.position.ClickDelegate = this.ShowPosition;

            // The seven columns line up with the items array in ShowData: name, cards,
            // course/class, bib, start time, result, error text.
            this.events = new GridNoData(this, 7);
            this.events.SetTitles(new string[] { "Event", "SI-Cards(s)", "Course/Class", "Bib Number", "Start Time", "Result", string.Empty });
            this.events.setColumnWidths(new int[] { 150, 100, 100, 100, 100, 100, 250 });
            this.events.SetHeightAbsolute(80);

            // The eight columns are number, code, description, leg, elapsed, time of day,
            // points/laps and warnings. The titles are set in ShowData because the seventh title
            // depends on the course's result method.
            this.splits = new GridNoData(this, 8);
            this.splits.MinHeight = 250;
            this.splits.setColumnWidths(new int[] { 60, 60, 120, 60, 80, 100, 60, 120 });
            // Columns 3 to 6 hold times and points/laps figures, so they are right-aligned.
            this.splits.setColumnRightAlign(3, true);
            this.splits.setColumnRightAlign(4, true);
            this.splits.setColumnRightAlign(5, true);
            this.splits.setColumnRightAlign(6, true);
        }

        /// <summary>
        /// Appends one more disabled card box to the card panel and the list. Boxes are never
        /// removed; spare ones are hidden by ShowData.
        /// </summary>
        private void AddSiCard()
        {
            TextBoxText siCard = new TextBoxText(this.siCardsPanel);
            siCard.Enabled = false;
            this.siCards.Add(siCard);
        }

        public override string GetName()
        {
            return "View Entry";
        }

        /// <summary>
        /// Tells the base view that the open check concerns an Entry record.
        /// </summary>
        protected override Type OpenViewCheckDataNotDeletedType
        {
            get
            {
                return typeof(Entry);
            }
        }

        /// <summary>
        /// True makes the view refill its data when the user returns from a child view, such as the
        /// split editor or lost-card view, so any changes made there are shown.
        /// </summary>
        protected override bool OpenViewFromChildReshowData
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Base processing runs first, before ShowData reads the cached records.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            this.ShowData();
        }

        /// <summary>
        /// The recalculate action is offered only when a cached EntryEvent exists and reports that
        /// it can calculate a result.
        /// </summary>
        protected override Action[] Actions
        {
            get
            {
                List<Action> actions = new List<Action>(base.Actions);
                // The null test comes first, so CanCalcResult is never called on a missing
                // EntryEvent.
                if (base.DataTableCacheGet<EntryEvent>() != null &&
                    base.DataTableCacheGet<EntryEvent>().CanCalcResult(true) == true)
                {
                    actions.Add(new Action("Recalculate Result", "Refresh.gif", this.Recalc));
                }
                return actions.ToArray();
            }
        }

        /// <summary>Show the data that has been loaded onto this view.</summary>
        private void ShowData()
        {
            // eventObj and entry are used without null checks below. entryEvent is null when the
            // entry has no record for this event, and every use of it is guarded.
            Event eventObj = base.DataTableCacheGet<Event>();
            Entry entry = base.DataTableCacheGet<Entry>();
            EntryEvent entryEvent = base.DataTableCacheGet<EntryEvent>();

            // buttons that involve actions
            this.printSplits.Visible =
                entryEvent != null &&
                entryEvent.CanPrintSplits(false);
            // The certificate buttons need both result data and a certificate layout on the event.
            this.printCertificate.Visible =
                entryEvent != null &&
                entryEvent.GotResultData &&
                entryEvent.Event.CertificateLayout != null;
            this.printSplitsAndCertificate.Visible =
                entryEvent != null &&
                entryEvent.GotResultData &&
                entryEvent.Event.CertificateLayout != null;
            // Position needs result data and a class, a competitive combined event, and at least
            // one position print option among the event's splits print options.
            this.position.Visible =
                entryEvent != null &&
                entryEvent.GotResultData &&
                entryEvent.Class != null &&
                !entryEvent.Event.CombinedEvent.NonCompetitiveEvent &&
                SplitsPrintOptionPosition.FromSplitsPrintOptions(entryEvent.Event, entryEvent.Event.AllSplitsPrintOptions).Length > 0;

            // course/class
            this.courseClassSelectionHelper.GetCourses(eventObj);
            // Courses must be loaded into the shared helper before the interim-results control is
            // configured, because the control was built with that helper.
            this.interimResults.Configure(true);

            // card
            int i = 0;
            // Card boxes are reused across calls. i counts the boxes filled, and a new box is
            // added only when the entry has more cards than any earlier entry displayed.
            if (entryEvent != null)
            {
                foreach (SiCard siCard in entryEvent.SiCards)
                {
                    if (i == this.siCards.Count)
                    {
                        this.AddSiCard();
                    }
                    this.siCards[i].Visible = true;
                    string text = "SI-Card ";
                    // When cards are allocated per competitor, the label names the competitor.
                    // Otherwise cards are numbered from 1, e.g. the second card is labelled
                    // "SI-Card 2".
                    if (eventObj.CombinedEvent.CardAllocation.SpecificCompetitor)
                    {
                        text += siCard.Competitor.RecordRepresentation;
                    }
                    else
                    {
                        text += (i + 1).ToString();
                    }
                    this.siCards[i].Label = text.Trim();
                    List<string> cardState = new List<string>();
                    string additionalNotes = string.Empty;
                    if (siCard.CardLostBroken == true)
                    {
                        cardState.Add("Lost/Broken");
                    }
                    if (siCard.ReturnedTime != null)
                    {
                        cardState.Add("Returned " + eventObj.FormatTimespanTimeOfDay(TimeFormatType.ToSecond, siCard.ReturnedTime, false));
                    }
                    // Safety status is worked out only for cards that are neither returned nor
                    // lost/broken. If there are outstanding punches, the last one's control and
                    // time of day are shown, plus the card's safety notes; otherwise the card is
                    // "Inactive".
                    if (siCard.ReturnedOrLostBroken == false)
                    {
                        SafetyCard safetyCard = SafetyCard.GetForSiCard(siCard, false);
                        if (safetyCard.AllOutstandingPunches.Length > 0)
                        {
                            string controlName = SafetyCard.ControlLegend(safetyCard.LastPunch, eventObj);
                            cardState.Add("Outstanding: " + controlName + " at " + safetyCard.LastPunch.CalculatedTimeOfDaySafety(TimeFormatType.ToSecond));
                            additionalNotes = safetyCard.SafetyNotes;
                        }
                        else
                        {
                            cardState.Add("Inactive");
                        }
                    }
                    if (siCard.ForceValidResult == true)
                    {
                        cardState.Add("Force Valid Result");
                    }
                    // The value is the battery message for the card number, followed by the states
                    // in brackets, e.g. "(Lost/Broken, Force Valid Result)", and then any safety
                    // notes.
                    this.siCards[i].Value = CardBatteryLevel.BatteryMessage(siCard.CardNumber.ToString(), siCard.BatteryStatus, false);
                    if (cardState.Count > 0)
                    {
                        this.siCards[i].Value += " (" + string.Join(", ", cardState.ToArray()) + ")";
                    }
                    if (!string.IsNullOrEmpty(additionalNotes))
                    {
                        this.siCards[i].Value += " " + additionalNotes;
                    }
                    ++i;
                }
            }
            // With no entry event or no cards, the first box stays visible with a plain label and
            // no value, so the card row never disappears.
            if (i == 0)
            {
                this.siCards[i].Visible = true;
                this.siCards[i].Label = "SI-Card";
                this.siCards[i].Value = null;
                ++i;
            }
            // Hides the leftover boxes, e.g. after showing a three-card entry, boxes 2 and 3 are
            // hidden when the next entry has one card.
            while (i < this.siCards.Count)
            {
                this.siCards[i].Visible = false;
                ++i;
            }

            // primary entry details
            this.membershipNumbers.Visible = eventObj.CombinedEvent.MembershipTypes.Length > 0;
            // Builds one "Name: number/number" part per membership type, using only competitors
            // who have a number for that type, and joins the parts with spaces. A type with no
            // numbers still appears, e.g. "Name: ".
            List<string> membershipNumbersList = new List<string>();
            foreach (MembershipType membershipType in eventObj.CombinedEvent.MembershipTypes)
            {
                List<string> membershipNumbersInType = new List<string>();
                foreach (Competitor competitor in entry.Competitors)
                {
                    if (!string.IsNullOrEmpty(competitor.GetMembershipNumber(membershipType)))
                    {
                        membershipNumbersInType.Add(competitor.GetMembershipNumber(membershipType));
                    }
                }
                membershipNumbersList.Add(membershipType.MembershipNumberName + ": " + string.Join("/", membershipNumbersInType.ToArray()));
            }
            this.membershipNumbers.Value = string.Join(" ", membershipNumbersList.ToArray());
            // The race number comes from the entry event when there is one. Otherwise it falls
            // back to the entry's own RaceNumber, which is read through .Value.
            this.raceNumber.Visible = eventObj.RaceNumberType != null;
            if (eventObj.RaceNumberType != null)
            {
                if (entryEvent != null)
                {
                    this.raceNumber.Value = eventObj.RaceNumberType.RaceNumberForSearching(entryEvent);
                }
                else
                {
                    this.raceNumber.Value = entry.RaceNumber.Value.ToString();
                }
            }
            // A non-empty competitive label from CompetitiveHelper is appended to the name in
            // brackets.
            this.name.Value = eventObj.CombinedEvent.NameStyleType.EntryNameForListing(entry);
            if (entryEvent != null)
            {
                string competitiveText = CompetitiveHelper.CompetitiveLabel(entryEvent.Competitive);
                if (!string.IsNullOrEmpty(competitiveText))
                {
                    this.name.Value += " (" + competitiveText + ")";
                }
            }

            // categoryEtc combines category, handicap and gender/date of birth. The first feature
            // enabled gives the box its label; later features carry their own prefix. Example:
            // with a category type and handicaps, the label is the category label and the value is
            // "<category>; Handicap: 5". With handicaps only, the label is "Handicap" and the
            // value is "5", or "-" when no handicap is set.
            this.categoryEtc.Visible = false;
            this.categoryEtc.Label = string.Empty;
            List<string> categoryEtcList = new List<string>();
            if (eventObj.CombinedEvent.CategoryType != null)
            {
                this.categoryEtc.Visible = true;
                this.categoryEtc.Label = eventObj.CombinedEvent.CategoryType.Label;
                categoryEtcList.Add(entry.Category);
            }
            // The label is reset to empty above, so this emptiness test tells whether the category
            // part has already claimed the label.
            if (eventObj.CombinedEvent.AnyGotHandicapTypeConfig == true)
            {
                this.categoryEtc.Visible = true;
                string prefix = string.Empty;
                if (string.IsNullOrEmpty(this.categoryEtc.Label))
                {
                    this.categoryEtc.Label = "Handicap";
                }
                else
                {
                    prefix = "Handicap: ";
                }
                if (entry.Handicap != null)
                {
                    prefix += entry.Handicap.Value.ToString();
                }
                else
                {
                    prefix += "-";
                }
                categoryEtcList.Add(prefix);
            }
            if (eventObj.CombinedEvent.UseGenderDOB == true)
            {
                this.categoryEtc.Visible = true;
                string prefix = string.Empty;
                if (string.IsNullOrEmpty(this.categoryEtc.Label))
                {
                    this.categoryEtc.Label = "Gender/Date of Birth";
                }
                else
                {
                    prefix = "Gender/Date of Birth: ";
                }
                List<string> competitorGenderDOBList = new List<string>();
                foreach (Competitor competitor in entry.Competitors)
                {
                    string competitorGenderDOB = string.Empty;
                    // Gender and date of birth are joined without a separator. A competitor with
                    // neither is shown as "-", and competitors are separated by ", ".
                    if (competitor.Gender.HasValue)
                    {
                        competitorGenderDOB += competitor.Gender.Value.ToString();
                    }
                    if (competitor.DateOfBirth != null)
                    {
                        competitorGenderDOB += competitor.DateOfBirth.Value.ToShortString();
                    }
                    if (string.IsNullOrEmpty(competitorGenderDOB))
                    {
                        competitorGenderDOB = "-";
                    }
                    competitorGenderDOBList.Add(competitorGenderDOB);
                }
                prefix += string.Join(", ", competitorGenderDOBList.ToArray());
                categoryEtcList.Add(prefix);
            }
            // Parts are joined with "; ". With no features enabled, the box is hidden and its
            // value is empty.
            this.categoryEtc.Value = string.Join("; ", categoryEtcList.ToArray());
            this.startTime.TimeFormat = eventObj.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.ToSecond);
            // The allocated start time and start preferences are shown only when the event uses
            // allocated start times.
            this.startTime.Visible = eventObj.UseAllocatedStartTimes;
            if (entryEvent != null)
            {
                this.startTime.Value = entryEvent.AllocatedStartTime;
                // Each manual value is shown as its formatted enum name and its value as a time to
                // the second, with values separated by "; ".
                this.manualValues.Value = CommonFunctions.GenericJoin("; ", entryEvent.ManualValues, delegate(ManualValue.IManualValue value)
                {
                    return CommonFunctions.FormatEnumName(value.Name) + ": " + value.StringValue(TimeFormatType.ToSecond, eventObj, false);
                });
            }
            this.registrationNotes.Value = entry.RegistrationNotes;
            this.eligibility.Visible = eventObj.CombinedEvent.Eligibility.Length > 0;
            this.eligibility.Value = entry.EligibilityString;
            this.customFields.Visible = eventObj.CombinedEvent.CustomFields.Length > 0;
            List<string> customFieldsValues = new List<string>();
            foreach (CustomFieldsConfig.CustomFieldEvent customField in eventObj.CombinedEvent.CustomFields)
            {
                customFieldsValues.Add(customField.CustomFieldName + ": " + entry.GetManualValueAsString(customField));
            }
            this.customFields.Value = string.Join("; ", customFieldsValues.ToArray());
            this.entrySystemId.Value = string.Join("/", entry.EntrySystemIDsAllCompetitors);
            this.entrySystemId.Visible = entry.EntrySystemIDsAllCompetitors.Length > 0;
            // For a relay that is a single event, club and country stay hidden; they show for
            // non-relay events or when the combined event has several events.
            this.club.Visible = eventObj.CombinedEvent.ClubType != null && (!eventObj.IsRelay || !eventObj.CombinedEvent.IsSingleEvent);
            if (eventObj.CombinedEvent.ClubType != null)
            {
                this.club.Label = eventObj.CombinedEvent.ClubType.Label;
            }
            this.club.Value = entry.Club;
            // The value joins the stored country with the name FlagsHelper gives for it, separated
            // by " - ".
            this.country.Visible = eventObj.CombinedEvent.UseCountry && (!eventObj.IsRelay || !eventObj.CombinedEvent.IsSingleEvent);
            this.country.Value = entry.Country + " - " + FlagsHelper.CountryName(entry.Country);
            this.relayTeam.Visible = eventObj.IsRelay;
            if (eventObj.IsRelay && entryEvent != null)
            {
                this.relayTeam.Value = entryEvent.RelayTeam.TeamName;
            }
            // Start preferences list the preferred start time, the envelope number and the seeded
            // flag, in that order, separated by ", ".
            this.startPrefs.Visible = eventObj.UseAllocatedStartTimes;
            if (eventObj.UseAllocatedStartTimes)
            {
                List<string> startPreferences = new List<string>();
                if (entryEvent != null)
                {
                    if (entryEvent.StartTimePref != null)
                    {
                        startPreferences.Add(entryEvent.StartTimePref.Value.ToString());
                    }
                }
                if (entry.EnvelopeNumber != null)
                {
                    startPreferences.Add("Envelope: " + entry.EnvelopeNumber.Value.ToString());
                }
                if (entryEvent != null)
                {
                    if (entryEvent.Seeded == true)
                    {
                        startPreferences.Add("Seeded");
                    }
                }
                this.startPrefs.Value = string.Join(", ", startPreferences.ToArray());
            }
            // The title of the seventh splits column follows the course's result method: empty for
            // fastest time, "Points" or "Laps" otherwise, matching the values added to each row
            // below.
            string splitsOutReason = string.Empty;
            if (entryEvent != null && entryEvent.Class != null)
            {
                switch (entryEvent.Class.Course.ResultMethod)
                {
                    case ResultMethod.FastestTime:
                        //do nothing
                        break;
                    case ResultMethod.Points:
                        splitsOutReason = "Points";
                        break;
                    case ResultMethod.Laps:
                        splitsOutReason = "Laps";
                        break;
                }
            }
            // Titles are reset on every call because the seventh title can change between entries.
            this.splits.SetTitles(new string[] { "Number", "Code", "Description", "Leg", "Elapsed", "Time of Day", splitsOutReason, string.Empty });
            if (entryEvent == null)
            {
                this.courseClass.Value = "No entry for this event";
            }
            else
            {
                // With no class, the result box is set only when result data could be calculated;
                // the matching error is raised at the end of ShowData.
                if (entryEvent.Class == null)
                {
                    if (entryEvent.CanCalcResult(false))
                    {
                        this.result.Value = "Result data exists but no Class assigned";
                    }
                }
                else
                {
                    string classLabel = entryEvent.Class.Course.Name;
                    // The course variant is named only when the entry has a result and the course
                    // has more than one variant.
                    if (entryEvent.GotResultData == true && entryEvent.Class.Course.Variants.Length > 1)
                    {
                        classLabel += " [" + entryEvent.Result.VariantName + "]";
                    }
                    // The class name is added after "; " only when the class says it should be
                    // printed.
                    if (entryEvent.Class.ShouldPrintClassName)
                    {
                        classLabel += "; ";
                        if (entryEvent.Class != null)
                        {
                            classLabel += entryEvent.Class.Name;
                        }
                    }
                    this.courseClass.Value = classLabel;
                    if (entryEvent.GotResultData == false)
                    {
                        if (entryEvent.PartDownloaded == true)
                        {
                            this.result.Value = "Part Downloaded";
                        }
                    }
                    else
                    {
                        // For a disqualified result whose reason should be shown, the result is
                        // recalculated and the reasons from every split are appended in square
                        // brackets, separated by spaces.
                        this.result.Value = entryEvent.ResultValue(false, null);
                        if (entryEvent.Result.Disq == true && entryEvent.ShouldShowDisqReason)
                        {
                            List<CalculatedResult.DisqReason> detailedDisqReasons = new List<CalculatedResult.DisqReason>();
                            foreach (CalculatedResult.SplitPublic split in CalculatedResult.CalculateResult(entryEvent, null).Splits)
                            {
                                detailedDisqReasons.AddRange(split.DisqReasons);
                            }
                            this.result.Value += " [" + CommonFunctions.GenericJoin(" ", detailedDisqReasons.ToArray(), delegate(CalculatedResult.DisqReason disqReason)
                            {
                                return disqReason.ReasonString;
                            }) + "]";
                        }
                        // Any next-ETA message from StoredResultHelper is appended after the
                        // result text.
                        string otherTimes = StoredResultHelper.NextETAMessage(eventObj, entryEvent.Result, false);
                        if (!string.IsNullOrEmpty(otherTimes))
                        {
                            this.result.Value += " " + otherTimes;
                        }

                        // splits grid
                        List<GridNoData.GridNoDataRow> splitsList = new List<GridNoData.GridNoDataRow>();
                        // Rows are filled only when there is result data and a class, so the grid
                        // keeps its previous rows in the other cases.
                        foreach (StoredSplit split in entryEvent.Result.Splits)
                        {
                            List<string> rowItems = new List<string>();
                            rowItems.Add(split.PublishedSequence);
                            rowItems.Add(split.PublishedCode);
                            rowItems.Add(split.ControlNameLong);
                            rowItems.Add(eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.ToSecond, split.Leg));
                            rowItems.Add(eventObj.CombinedEvent.FormatTimespanElapsed(TimeFormatType.ToSecond, split.Elapsed));
                            rowItems.Add(eventObj.FormatTimespanTimeOfDay(TimeFormatType.ToSecond, split.TimeOfDay, false));
                            switch (entryEvent.Class.Course.ResultMethod)
                            {
                                default:
                                    rowItems.Add(null);
                                    break;
                                case ResultMethod.Points:
                                    // Points rows show net points, e.g. 30 points with 10 penalty
                                    // points gives "20". Laps rows show the lap count or nothing.
                                    // Other methods leave the cell empty.
                                    rowItems.Add((split.Points - split.PenaltyPoints).ToString());
                                    break;
                                case ResultMethod.Laps:
                                    if (split.Laps != null)
                                    {
                                        rowItems.Add(split.Laps.Value.ToString());
                                    }
                                    else
                                    {
                                        rowItems.Add(null);
                                    }
                                    break;
                            }

                            // The warnings column holds the split's error, if any, and the source
                            // of the first time source that has a time. The loop stops at that
                            // first match, so at most one source is listed.
                            List<string> warnings = new List<string>();
                            if (!string.IsNullOrEmpty(split.Error))
                            {
                                warnings.Add(split.Error);
                            }
                            if (split.TimeSources != null)
                            {
                                foreach (StoredTimeSource ts in split.TimeSources)
                                {
                                    if (ts.Time != null)
                                    {
                                        warnings.Add(ts.Source.ToString());
                                        break;
                                    }
                                }
                            }
                            rowItems.Add(string.Join("; ", warnings.ToArray()));

                            // The split's text colour comes from StoredResultHelper, and no extra
                            // row data is attached.
                            splitsList.Add(new GridNoData.GridNoDataRow(rowItems.ToArray(), StoredResultHelper.SplitTextColour(split), null));
                        }
                        this.splits.SetData(splitsList.ToArray());
                    }
                }
            }
            // The events grid appears only for combined events with several events. It lists every
            // event, including those the entry is not in.
            this.events.Visible = !eventObj.CombinedEvent.IsSingleEvent;
            if (!eventObj.CombinedEvent.IsSingleEvent)
            {
                List<GridNoData.GridNoDataRow> allEventsList = new List<GridNoData.GridNoDataRow>();
                foreach (Event evt in eventObj.CombinedEvent.Events)
                {
                    // Cells stay null unless set, so an event with no entry record for this entry
                    // shows only its name.
                    string[] items = new string[this.events.getColumnCount()];
                    items[0] = evt.Name;

                    EntryEvent entryEventInEvent = EntryEvent.GetForEntryMaster(evt, entry);
                    if (entryEventInEvent != null)
                    {
                        List<string> siCardsInEvent = new List<string>();
                        foreach (SiCard siCard in entryEventInEvent.SiCards)
                        {
                            string cardNumber = siCard.CardNumber.ToString();

                            // Each card is looked up in the card archive, and cards marked Hired
                            // get " (H)". Card numbers are joined with "/".
                            CardArchive cardArchive = CardArchive.FindByCardNumber(this.Application.Database, siCard.CardNumber);
                            if (cardArchive != null && cardArchive.Status == CardArchiveStatus.Hired)
                            {
                                cardNumber += " (H)";
                            }
                            siCardsInEvent.Add(cardNumber);
                        }
                        items[1] = string.Join("/", siCardsInEvent.ToArray());
                        // Relay events show the relay team's class. Others show the course name,
                        // with the class name in brackets when it should be printed, or "[Entry]"
                        // when there is no class.
                        if (evt.IsRelay)
                        {
                            items[2] = entryEventInEvent.RelayTeam.RelayClass.Name;
                        }
                        else
                        {
                            if (entryEventInEvent.Class != null)
                            {
                                items[2] = entryEventInEvent.Class.Course.Name;
                                if (entryEventInEvent.Class.ShouldPrintClassName)
                                {
                                    items[2] += " (" + entryEventInEvent.Class.Name + ")";
                                }
                            }
                            else
                            {
                                items[2] = "[Entry]";
                            }
                        }
                        // The bib column uses the entry event's bib number when the event's race
                        // number type asks for it. Otherwise relays show the display race number
                        // and other events leave it empty.
                        if (evt.RaceNumberType != null && evt.RaceNumberType.UseEntryEventBibNumber == true)
                        {
                            items[3] = entryEventInEvent.BibNumber;
                        }
                        else if (evt.IsRelay)
                        {
                            items[3] = entryEventInEvent.RaceNumberForDisplay;
                        }
                        if (entryEventInEvent.AllocatedStartTime != null)
                        {
                            items[4] = evt.FormatTimespanTimeOfDay(TimeFormatType.ToSecond, entryEventInEvent.AllocatedStartTime, false);
                        }
                        // ResultValue is called with true here and with false in the result box
                        // above.
                        items[5] = entryEventInEvent.ResultValue(true, null);

                        items[6] = EntryEvent.ResultCalculationErrorTypeToString(entryEventInEvent.ResultCalculationError);
                    }
                    allEventsList.Add(new GridNoData.GridNoDataRow(items));
                }
                this.events.SetData(allEventsList.ToArray());
                // The height allows one row per event plus one for the title row, e.g. three
                // events give four row heights.
                this.events.SetHeightAbsolute((allEventsList.Count + 1) * this.events.RowHeight);
            }

            // At most one error is shown, taken in this order: calculation error, serialisation
            // mismatch, result without class, then part download. Each return stops the later
            // checks.
            if (entryEvent != null)
            {
                string errorMessage = EntryEvent.ResultCalculationErrorTypeToString(entryEvent.ResultCalculationError);
                if (!string.IsNullOrEmpty(errorMessage))
                {
                    this.Application.ShowError("An error occurred in the result calculation:\r\n\r\n" + errorMessage);
                    return;
                }

                // A stored result that fails ValidateResultSerialisation points the user to the
                // Recalculate Result action offered in Actions.
                if (entryEvent.GotResultData && entryEvent.ValidateResultSerialisation() == false)
                {
                    this.Application.ShowError("The result on this entry requires a recalculation due to a serialisation issue (Actions: Recalculate Result).");
                    return;
                }

                if (entryEvent.Class == null && entryEvent.CanCalcResult(false))
                {
                    this.Application.ShowError("Result data exists but no Class assigned.");
                    return;
                }
                if (entryEvent.GotResultData == false && entryEvent.PartDownloaded == true)
                {
                    this.Application.ShowError("This entry is part downloaded.");
                }
            }
        }

        /// <summary>
        /// If a splits printer is configured, the user is asked whether to use it. The first
        /// callback prints there; the second passes null, which makes the overload prompt for a
        /// printer.
        /// </summary>
        private void PrintSplits()
        {
            if (string.IsNullOrEmpty(this.Application.GetIniSetting("SplitsPrinter")))
            {
                this.PrintSplits(null);
            }
            else
            {
                ConnectionString printer = new ConnectionString(this.Application.GetIniSetting("SplitsPrinter"));
                this.Application.ShowQuestion(
                    "Print splits to " + PrinterConnectionStringConstants.ToString(printer) + "?",
                    delegate() { this.PrintSplits(printer); },
                    delegate() { this.PrintSplits(null); }
                    );
            }
        }

        /// <summary>
        /// Reads the cached EntryEvent and uses its class's course without null checks. The course
        /// must pass the interim-results control's check before anything prints.
        /// </summary>
        private void PrintSplits(ConnectionString printer)
        {
            EntryEvent entryEvent = this.DataTableCacheGet<EntryEvent>();
            if (this.interimResults.CourseApplies(entryEvent.Class.Course) == false)
            {
                this.Application.ShowMessage("Cannot print interim splits at this control for this entry.");
                return;
            }
            // A null printer, from either caller, leads to the printer-selection prompt. If that
            // also gives null, nothing is printed and no message is shown.
            if (printer == null)
            {
                printer = this.Application.SelectPrinter("Splits Print", null);
            }
            if (printer != null)
            {
                // Print failures are passed to LogException, and the "Splits printed." message
                // appears only on success.
                try
                {
                    SiTimingBase.PrintSplits.PrintSplitsPrinter(this.Application, printer, entryEvent, this.interimResults.GetResultSettings(entryEvent.Class), null);
                    this.Application.ShowMessage("Splits printed.");
                }
                catch (Exception exc)
                {
                    this.Application.LogException(exc);
                }
            }
        }

        /// <summary>
        /// Same flow as PrintSplits, using the CertificatePrinter setting and a "Certificate"
        /// selection prompt.
        /// </summary>
        private void PrintCertificate()
        {
            if (string.IsNullOrEmpty(this.Application.GetIniSetting("CertificatePrinter")))
            {
                this.PrintCertificate(null);
            }
            else
            {
                ConnectionString printer = new ConnectionString(this.Application.GetIniSetting("CertificatePrinter"));
                this.Application.ShowQuestion(
                    "Print certificate to " + PrinterConnectionStringConstants.ToString(printer) + "?",
                    delegate() { this.PrintCertificate(printer); },
                    delegate() { this.PrintCertificate(null); }
                    );
            }
        }

        /// <summary>
        /// Disqualified results get no certificate; the check happens before any printer is chosen.
        /// </summary>
        private void PrintCertificate(ConnectionString printer)
        {
            EntryEvent entryEvent = this.DataTableCacheGet<EntryEvent>();
            if (entryEvent.Result.Disq)
            {
                this.Application.ShowMessage("Can't print certificate as non-finisher.");
                return;
            }
            if (printer == null)
            {
                printer = this.Application.SelectPrinter("Certificate", null);
            }
            if (printer != null)
            {
                try
                {
                    SiTimingBase.PrintCertificate.Print(this.Application, printer, entryEvent);
                    this.Application.ShowMessage("Certificate printed.");
                }
                catch (Exception exc)
                {
                    this.Application.LogException(exc);
                }
            }
        }

        /// <summary>
        /// Asks one combined question listing the configured printers. The first callback uses
        /// those printers; one that is not configured stays null, so its print prompts for a
        /// printer. The second callback prompts for both.
        /// </summary>
        private void PrintSplitsAndCertificate()
        {
            List<string> printingFromAsk = new List<string>();

            ConnectionString splitsPrinter = null;
            if (!string.IsNullOrEmpty(this.Application.GetIniSetting("SplitsPrinter")))
            {
                splitsPrinter = new ConnectionString(this.Application.GetIniSetting("SplitsPrinter"));
                printingFromAsk.Add("Print splits to " + PrinterConnectionStringConstants.ToString(splitsPrinter) + "?");
            }

            ConnectionString certificatePrinter = null;
            if (!string.IsNullOrEmpty(this.Application.GetIniSetting("CertificatePrinter")))
            {
                certificatePrinter = new ConnectionString(this.Application.GetIniSetting("CertificatePrinter"));
                printingFromAsk.Add("Print certificate to " + PrinterConnectionStringConstants.ToString(certificatePrinter) + "?");
            }

            // Splits always print before the certificate, and each print handles its own printer
            // selection and errors.
            this.Application.ShowQuestion(
                string.Join(" and ", printingFromAsk.ToArray()),
                delegate()
                {
                    this.PrintSplits(splitsPrinter);
                    this.PrintCertificate(certificatePrinter);
                },
                delegate()
                {
                    this.PrintSplits(null);
                    this.PrintCertificate(null);
                }
                );
        }

        /// <summary>
        /// Shows a message with the entry's current position, using the same interim-results course
        /// check and settings as splits printing.
        /// </summary>
        private void ShowPosition()
        {
            EntryEvent entryEvent = this.DataTableCacheGet<EntryEvent>();
            if (this.interimResults.CourseApplies(entryEvent.Class.Course) == false)
            {
                this.Application.ShowMessage("Cannot show position at this control for this entry.");
                return;
            }

            string message = null;
            // The position uses the interim-results settings for the entry's class and the event's
            // splits print options. Missing details or empty text both end in "No result.".
            EntryEvent.CurrentPositionDetails details = entryEvent.GetCurrentPosition(this.interimResults.GetResultSettings(entryEvent.Class), false, entryEvent.Event.AllSplitsPrintOptions);
            if (details != null)
            {
                message = details.PositionStringBasic;
            }
            if (string.IsNullOrEmpty(message))
            {
                this.Application.ShowMessage("No result.");
                return;
            }
            this.Application.ShowMessage(message);
        }

        /// <summary>
        /// Created once in the constructor and returned through DeleteView for IDeleteSubView.
        /// </summary>
        private DeleteEntriesView deleteView;
        public View DeleteView
        {
            get { return this.deleteView; }
        }

        /// <summary>
        /// Fields below are created in DelayedBuild and refilled by ShowData.
        /// </summary>
        private LayoutPanel siCardsPanel;
        /// <summary>
        /// Grows through AddSiCard to the largest card count shown so far and never shrinks; extra
        /// boxes are hidden.
        /// </summary>
        private List<TextBoxText> siCards;
        private TextBoxText membershipNumbers;
        private TextBoxText raceNumber;
        private TextBoxText name;
        private TextBoxText categoryEtc;
        private TextBoxText club;
        private TextBoxText country;
        private TextBoxText relayTeam;
        private TextBoxTime startTime;
        private TextBoxText startPrefs;
        private TextBoxText courseClass;
        private TextBoxText result;
        private TextBoxText manualValues;
        private TextBoxText registrationNotes;
        private TextBoxText eligibility;
        private TextBoxText customFields;
        private TextBoxText entrySystemId;
        private CourseClassSelectionHelper courseClassSelectionHelper;
        private InterimResultsControl interimResults;
        private Button printSplits;
        private Button printCertificate;
        private Button printSplitsAndCertificate;
        private Button position;
        private GridNoData events;
        private GridNoData splits;

        /// <summary>
        /// After confirmation, recalculates the cached EntryEvent's result in a database
        /// transaction. There is no callback for declining, so declining does nothing.
        /// </summary>
        private void Recalc()
        {
            this.Application.ShowQuestion(
                "Recalculate result?",
                delegate()
                {
                    // The first callback does the work inside the transaction. The second redraws
                    // the view, and errors go to LogException.
                    this.Application.Database.RunTransaction(
                        delegate(DataTransaction transaction)
                        {
                            this.DataTableCacheGet<EntryEvent>().Recalc(transaction);
                        },
                        delegate()
                        {
                            // The view is cleared before ShowData runs, so values from the old
                            // result are removed before the new ones are shown.
                            this.ClearView();
                            this.ShowData();
                        },
                        this.Application.LogException
                        );
                },
                null
                );
        }
    }
}

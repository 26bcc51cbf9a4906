/*
 * Builds and drives the controls that show what an SI-Card resolved to and that print splits
 * sheets and certificates for it. A caller constructs it, calls CreateControlsConnect and
 * CreateOtherControls to build the widgets, calls Configure to load the event's options, and then
 * calls AddData for each processed card. AddData formats a summary in GetMessage and shows it.
 * PostFinishedMessages then fills the status and notes labels, queues prompts with the
 * acknowledgement view, and prints in the callback passed to it. Most fields are set by the two
 * Create methods, so those must run before Configure, AddData or ClearMessages.
 */
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Text;
using System;
using System.Collections.Generic;
using System.Drawing;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// This is used for printing split sheets from self service machines, the
    /// manual splits printing hub, and download code.
    /// </summary>
    public class SplitsPrintAndDisplayControl
    {
        /// <summary>
        /// Text queued for acknowledgement when an identified card carries the lost/broken flag and
        /// that prompt is enabled.
        /// </summary>
        private const string LostBrokenMessage = "SI-Card has been flagged as Lost/Broken";
        private static readonly Color CardLostBrokenColour = Color.Red;
        private static readonly Color CardStatusColour = Color.Red;

        /// <summary>
        /// Supplies the application, the cached current event and transaction handling used
        /// throughout.
        /// </summary>
        private View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view;
        /// <summary>
        /// When false, DownloadsRemaining reports zero, so results, certificates and automatic
        /// printing are never held back waiting for other cards.
        /// </summary>
        private bool isDownload;
        /// <summary>
        /// Decides which controls exist. Present adds the manual print button, SelfService has no
        /// display control and a disabled lost/broken checkbox, and NotPresent is rejected by the
        /// constructor.
        /// </summary>
        private ParticipantInteraction participantInteraction;
        private MessageAcknowledgeView messageAcknowledgeView;

        /// <summary>
        /// The controls from here to interactiveLostBroken are created in CreateControlsConnect and
        /// stay null until it runs.
        /// </summary>
        private TextBoxBrowsePrinter splitsPrinter;
        private CheckBoxList<SplitsPrintOptions> splitsPrintOptions;
        private CourseClassSelectionHelper<DataTableCacheGetEvent> courseClassSelectionHelper;
        private InterimResultsControl interimResults;
        private TextBoxBrowsePrinter certificatePrinter;
        private CheckBox interactiveHireCard;
        private CheckBox interactiveRegistrationNotes;
        private CheckBox interactiveLostBroken;
        /// <summary>
        /// These are created in CreateOtherControls. printSplitsManual exists only for Present and
        /// displayControl never exists for SelfService, which is why both are null-checked before
        /// use.
        /// </summary>
        private DataLabel cardStatusLabel;
        private DataLabel registrationNotesLabel;
        private Button printSplitsManual;
        private DataLabel _objMessageLabel;
        private ProcessedDataDisplayControl displayControl;

        /// <summary>
        /// The card last passed to ReportMessage. The manual print button prints this card's entry,
        /// and ClearMessages resets it to null.
        /// </summary>
        private SiCard siCardForPrintSplits;

        /// <summary>
        /// Lets the caller place each label created by CreateOtherControls into its own layout.
        /// </summary>
        public delegate void CreateLabelDelegate(Label label);

        public SplitsPrintAndDisplayControl(View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent> view, bool isDownload, ParticipantInteraction participantInteraction)
        {
            // Only Present and SelfService are accepted; everything else in the class branches on
            // those two modes.
            if (participantInteraction == ParticipantInteraction.NotPresent)
            {
                throw new ArgumentException("Cannot have a splits print and display control when partipant no present.");
            }
            this.view = view;
            this.isDownload = isDownload;
            this.participantInteraction = participantInteraction;
            messageAcknowledgeView = new MessageAcknowledgeView(view.Application, view);
        }

        /// <summary>
        /// Builds the connection-settings controls and returns each one wrapped with its enabled
        /// rule. This must run before Configure, which fills splitsPrintOptions and configures
        /// interimResults.
        /// </summary>
        public SerialPortConnectionControl[] CreateControlsConnect()
        {
            var res = new List<SerialPortConnectionControl>();

            splitsPrinter = new TextBoxBrowsePrinter(view, "SplitsPrinter");
            splitsPrinter.Label = "Splits Printer";
            res.Add(new SerialPortConnectionControl(splitsPrinter, SerialPortConnectionControlEnabledType.AlwaysEnabled));

            splitsPrintOptions = new CheckBoxList<SplitsPrintOptions>(view, CheckBoxListStyle.Horizontal);
            splitsPrintOptions.Label = "Splits Print Options";
            // Keeps the certificate printer's visibility in step whenever the operator ticks or
            // unticks options.
            splitsPrintOptions.ChangeDelegate = ChangeSplitsPrintOptions;
            res.Add(new SerialPortConnectionControl(splitsPrintOptions, SerialPortConnectionControlEnabledType.AlwaysEnabled));

            // Shared with the interim results control; Configure loads its courses.
            courseClassSelectionHelper = new CourseClassSelectionHelper<DataTableCacheGetEvent>(view);

            interimResults = new InterimResultsControl(view, courseClassSelectionHelper, false);
            res.Add(new SerialPortConnectionControl(interimResults, SerialPortConnectionControlEnabledType.AlwaysEnabled));

            certificatePrinter = new TextBoxBrowsePrinter(view, "CertificatePrinter");
            certificatePrinter.Label = "Certificate Printer";
            res.Add(new SerialPortConnectionControl(certificatePrinter, SerialPortConnectionControlEnabledType.AlwaysEnabled));

            // One panel holds all three interactive-prompt checkboxes.
            LayoutPanel objPanel = new LayoutPanel(view, true);

            interactiveHireCard = new CheckBox(objPanel);
            interactiveHireCard.Text = "Interactively request hire cards to be returned?";
            res.Add(new SerialPortConnectionControl(interactiveHireCard, SerialPortConnectionControlEnabledType.AlwaysEnabled));

            interactiveRegistrationNotes = new CheckBox(objPanel);
            interactiveRegistrationNotes.Text = "Interactively show Registration Notes?";
            res.Add(new SerialPortConnectionControl(interactiveRegistrationNotes, SerialPortConnectionControlEnabledType.AlwaysEnabled));

            interactiveLostBroken = new CheckBox(objPanel);
            interactiveLostBroken.Text = "Interactively show cards flagged as Lost/Broken?";
            // For SelfService the lost/broken checkbox can never be changed, so its value stays
            // whatever it was created with.
            res.Add(new SerialPortConnectionControl(interactiveLostBroken,
                participantInteraction == ParticipantInteraction.SelfService ? SerialPortConnectionControlEnabledType.AlwaysDisabled : SerialPortConnectionControlEnabledType.AlwaysEnabled));

            return res.ToArray();
        }

        private void ChangeSplitsPrintOptions()
        {
            ShowHideCertificatePrinter();
        }

        /// <summary>
        /// Passes labels to createLabelDelegate in this order: card status, registration notes, a
        /// blank label, then the message label. The print button and display control are not
        /// passed. A null delegate is allowed and only skips the callbacks.
        /// </summary>
        public void CreateOtherControls(CreateLabelDelegate createLabelDelegate = null)
        {
            LayoutPanel objPanel = new LayoutPanel(view, true);

            cardStatusLabel = new DataLabel(objPanel);
            cardStatusLabel.SetFont(Label.FontType.Title, CardStatusColour);
            if (createLabelDelegate != null) createLabelDelegate(cardStatusLabel);

            registrationNotesLabel = new DataLabel(objPanel);
            registrationNotesLabel.SetFont(Label.FontType.Title, SiTimingConstants.RegistrationNotesColour);
            if (createLabelDelegate != null) createLabelDelegate(registrationNotesLabel);

            Label blankLabel = new Label(view);
            if (createLabelDelegate != null) createLabelDelegate(blankLabel);

            // Only Present gets a manual print button; in other modes printSplitsManual stays
            // null.
            switch (participantInteraction)
            {
                case ParticipantInteraction.Present:
                    printSplitsManual = new Button(view);
                    printSplitsManual.Text = "Print Splits";
                    printSplitsManual.SetImage("Print.gif");
                    printSplitsManual.ClickDelegate = PrintSplitsManual;
                    break;
            }

            _objMessageLabel = new DataLabel(view);
            _objMessageLabel.SetFont(Label.FontType.Title);
            if (createLabelDelegate != null) createLabelDelegate(_objMessageLabel);

            // Every mode except SelfService gets a display control for the running list of
            // processed cards.
            switch (participantInteraction)
            {
                case ParticipantInteraction.SelfService:
                    break;

                default:
                    displayControl = new ProcessedDataDisplayControl(view);
                    break;
            }
        }

        /// <summary>
        /// Rebuilds the splits options list from the current event each time it runs. An option is
        /// listed only if it applies to the event and can be overridden, and it starts ticked when
        /// the event has it set. ValueFlags therefore holds only listed options. For example, an
        /// option that applies but cannot be overridden is absent from ValueFlags even when the
        /// event enables it.
        /// </summary>
        public void Configure(bool isDownload)
        {
            if (displayControl != null)
            {
                displayControl.Configure();
            }

            Event ev = view.DataTableCacheGet.Event;

            List<CheckBoxList<SplitsPrintOptions>.CheckBoxListData> data = new List<CheckBoxList<SplitsPrintOptions>.CheckBoxListData>();
            SplitsPrintOptions value = SplitsPrintOptions.None;
            SplitsPrintOptionsConstants.CheckClasses check = new SplitsPrintOptionsConstants.CheckClasses(ev);
            foreach (SplitsPrintOptions o in SplitsPrintOptionsConstants.StandardOrder(ev))
            {
                if (SplitsPrintOptionsConstants.Applies(ev, o, check) &&
                    SplitsPrintOptionsConstants.CanBeOverriden(ev, o))
                {
                    data.Add(new CheckBoxList<SplitsPrintOptions>.CheckBoxListData(SplitsPrintOptionsConstants.ToString(ev, o), o, false));
                    if (ev.GetSplitsPrintOption(o))
                    {
                        value = value | o;
                    }
                }
            }
            splitsPrintOptions.Data = data.ToArray();
            splitsPrintOptions.ValueFlags = value;

            switch (participantInteraction)
            {
                // Present forces the registration notes and lost/broken prompts on. The hire card
                // prompt, and every prompt in the other modes, keeps its current value.
                case ParticipantInteraction.Present:
                    interactiveRegistrationNotes.Value = true;
                    interactiveLostBroken.Value = true;
                    break;
            }

            courseClassSelectionHelper.GetCourses();

            interimResults.Configure(true);

            // Run after ValueFlags is set, so the certificate printer's visibility matches the
            // newly loaded flags.
            ShowHideCertificatePrinter();

            // Depends on CreateOtherControls having created the labels.
            ClearMessages();
        }

        /// <summary>
        /// The certificate printer is shown only while PrintCertificate is ticked. Required follows
        /// Visible, so a printer must be chosen only when certificates will print.
        /// </summary>
        private void ShowHideCertificatePrinter()
        {
            certificatePrinter.Visible = (splitsPrintOptions.ValueFlags & SplitsPrintOptions.PrintCertificate) > 0;
            certificatePrinter.Required = certificatePrinter.Visible;
        }

        /// <summary>
        /// Carries one processed card. CardNumber is always set, a null SiCard means the card was
        /// not identified, and Download is set only by the second constructor.
        /// </summary>
        public class ProcessedData
        {
            private int cardNumber;
            private SiCard siCard;
            private Download download;

            public ProcessedData(int cardNumber, SiCard siCard = null)
            {
                this.cardNumber = cardNumber;
                this.siCard = siCard;
            }

            /// <summary>
            /// Takes the card number from the download. A null siCardDownload leaves SiCard null,
            /// which marks the card as unidentified.
            /// </summary>
            public ProcessedData(Download download, SiCardDownload siCardDownload)
            {
                cardNumber = download.CardNumber;
                this.download = download;
                if (siCardDownload != null)
                {
                    siCard = siCardDownload.SiCard;
                }
            }

            public int CardNumber { get { return cardNumber; } }
            public Download Download { get { return download; } }
            public SiCard SiCard { get { return siCard; } }
        }

        /// <summary>
        /// GetMessage decides both the text and the level. The display control always gets the
        /// built message, while the message label shows messageOverride, if it is non-empty, using
        /// the built level. An empty override counts as none.
        /// </summary>
        public void AddData(ProcessedData data, string messageOverride = null)
        {
            // validate data and put to screen as necessary
            ProcessedDataDisplayControl.MessageAndLevel type = GetMessage(data);
            if (displayControl != null)
            {
                displayControl.AddData(type);
            }

            if (!string.IsNullOrEmpty(messageOverride))
            {
                ReportMessage(messageOverride, type.Level, data.SiCard);
            }
            else
            {
                ReportMessage(type.Message, type.Level, data.SiCard);
            }

            PostFinishedMessages(data);
        }

        /// <summary>
        /// True when no interim settings are selected. Certificates print only in that case.
        /// </summary>
        public bool InterimResultIsFinal
        {
            get { return interimResults.Value == null; }
        }

        public InterimResultSettings GetInterimResultSettings()
        {
            return interimResults.Value;
        }

        /// <summary>
        /// entry stays null for an unidentified card, and that null steers every branch below.
        /// Printing is placed inside the callback given to AcknowledgeIfNeeded, after the prompts
        /// collected here are handed over.
        /// </summary>
        public void PostFinishedMessages(ProcessedData data)
        {
            EntryEvent entry = null;
            if (data.SiCard != null)
            {
                entry = data.SiCard.EntryEvent;
            }

            List<MessageAcknowledgeView.MessageToAcknowledge> messages = new List<MessageAcknowledgeView.MessageToAcknowledge>();

            // Worked out for every card, identified or not. Its message always goes to the status
            // label, but it is queued as a prompt only when it asks for the hire card back and the
            // hire card prompt is ticked.
            CardArchiveMessage cam = CardArchiveMessage.GetMessage(view.DataTableCacheGet.Event, entry, data.CardNumber, participantInteraction == ParticipantInteraction.SelfService);
            cardStatusLabel.Text = cam.Message;
            if (cam.HirePrompt && interactiveHireCard.Value)
            {
                messages.Add(new MessageAcknowledgeView.MessageToAcknowledge(cam.Message, CardStatusColour));
            }

            // Cleared first so the previous card's notes do not remain when this entry has none.
            registrationNotesLabel.Clear();
            if (entry != null && !string.IsNullOrEmpty(entry.Entry.RegistrationNotes))
            {
                registrationNotesLabel.Text = entry.Entry.RegistrationNotes;
                if (interactiveRegistrationNotes.Value)
                {
                    // Marking the prompt done clears the label and asks the application to mark
                    // this entry's registration notes as done.
                    messages.Add(new MessageAcknowledgeView.MessageToAcknowledge(entry.Entry.RegistrationNotes,
                        SiTimingConstants.RegistrationNotesColour, new MessageAcknowledgeView.MarkAsDone("Remove Registration Note?", () =>
                        {
                            registrationNotesLabel.Clear();
                            view.Application.MarkRegistrationNotesAsDone(entry.Entry);
                        })));
                }
            }

            // Marking done clears the flag on the card and saves it in a transaction; the view
            // shows any error.
            if (data.SiCard != null && data.SiCard.CardLostBroken && interactiveLostBroken.Value)
            {
                messages.Add(new MessageAcknowledgeView.MessageToAcknowledge(LostBrokenMessage, CardLostBrokenColour,
                    new MessageAcknowledgeView.MarkAsDone("Remove Lost/Broken flag?", () =>
                    {
                        data.SiCard.CardLostBroken = false;
                        view.RunTransactionShowError(transaction => data.SiCard.Save(transaction), null);
                    })));
            }

            messageAcknowledgeView.AcknowledgeIfNeeded(messages.ToArray(), () =>
            {
                // Automatic printing needs AutomaticOnDownload ticked and a splits printer chosen.
                // Unidentified cards, and entries that cannot print splits, take the
                // unidentified-slip path, which prints only for a self-service download.
                if ((splitsPrintOptions.ValueFlags & SplitsPrintOptions.AutomaticOnDownload) > 0 &&
                    splitsPrinter.Value != null)
                {
                    if (entry == null)
                    {
                        PrintUnidentifiedIfWeShould(data);
                    }
                    else
                    {
                        // entry comes from data.SiCard, so SiCard is non-null here and
                        // DownloadsRemaining does not throw. Splits print only once nothing
                        // remains to download.
                        if (DownloadsRemaining(data) == 0)
                        {
                            if (!entry.CanPrintSplits())
                            {
                                PrintUnidentifiedIfWeShould(data);
                            }
                            else
                            {
                                PrintSplits(entry);
                            }
                        }
                    }
                }

                // All conditions must hold: certificates ticked, a printer chosen, final results,
                // an event certificate layout, and an entry with a result that is not
                // disqualified. entry != null is checked before DownloadsRemaining, so that call
                // cannot throw.
                if ((splitsPrintOptions.ValueFlags & SplitsPrintOptions.PrintCertificate) > 0 &&
                    certificatePrinter.Value != null && InterimResultIsFinal &&
                    view.DataTableCacheGet.Event.CertificateLayout != null &&
                    entry != null && entry.GotResultData && !entry.Result.Disq &&
                    DownloadsRemaining(data) == 0)
                {
                    try
                    {
                        PrintCertificateEvent.Print(view.Application, certificatePrinter.Value,
                            entry);
                    }
                    catch (Exception ex)
                    {
                        // Logged and swallowed, so a failed certificate does not stop processing
                        // of the card.
                        view.Application.LogException(ex);
                    }
                }
            });
        }

        /// <summary>
        /// Throws for unidentified cards, because there is no entry to count against. Outside
        /// download mode it returns 0. Otherwise it passes the entry and the download, which is
        /// null for data built with the card-number constructor.
        /// </summary>
        private int DownloadsRemaining(ProcessedData data)
        {
            if (data.SiCard == null)
            {
                throw new InvalidOperationException("Cannot work out downloads remaining for unidentified.");
            }

            if (!isDownload)
            {
                return 0;
            }

            return DownloadControl.DownloadsRemaining(data.SiCard.EntryEvent, data.Download);
        }

        /// <summary>
        /// Prints the card stored by ReportMessage. The button is visible only while that card is
        /// non-null and its entry can print splits.
        /// </summary>
        private void PrintSplitsManual()
        {
            PrintSplits(siCardForPrintSplits.EntryEvent);
        }

        /// <summary>
        /// Passes the current interim settings and the ticked option flags through. Failures are
        /// logged rather than rethrown.
        /// </summary>
        private void PrintSplits(EntryEvent entry)
        {
            try
            {
                GaldaVio.SiTimingBase.PrintSplits.PrintSplitsPrinter(view.Application, splitsPrinter.Value,
                        entry, interimResults.Value, splitsPrintOptions.ValueFlags);
            }
            catch (Exception ex)
            {
                view.Application.LogException(ex);
            }
        }

        /// <summary>
        /// Prints only in SelfService mode and only when the data has a Download; in every other
        /// case it does nothing.
        /// </summary>
        private void PrintUnidentifiedIfWeShould(ProcessedData data)
        {
            if (participantInteraction == ParticipantInteraction.SelfService &&
                data.Download != null)
            {
                try
                {
                    new PrintSelfServiceUnidentified(view.Application, splitsPrinter.Value,
                            view.DataTableCacheGet.Event, data.Download).Print();
                }
                catch (Exception ex)
                {
                    view.Application.LogException(ex);
                }
            }
        }

        /// <summary>
        /// Builds multi-line text starting with the card number. An unidentified card gives Error
        /// and a single line, for example "SI-Card: 1234 (unidentified)". An identified card adds
        /// name, team, club or country, category, course, bib and a status section. Level comes
        /// from the first matching case: downloads remaining gives Info; a result gives OK, Disq or
        /// Info; a missing class gives Error; a calculation error gives Error; otherwise Error.
        /// </summary>
        private ProcessedDataDisplayControl.MessageAndLevel GetMessage(ProcessedData data)
        {
            ProcessedDataDisplayControl.ReportMessageLevel level;
            StringBuilder sb = new StringBuilder();
            sb.Append("SI-Card: ");
            sb.Append(data.CardNumber);

            if (data.SiCard == null)
            {
                level = ProcessedDataDisplayControl.ReportMessageLevel.Error;
                sb.AppendLine(" (unidentified)");
            }
            else
            {
                sb.AppendLine();
                Event ev = view.DataTableCacheGet.Event;

                sb.Append("Name: ");
                // When the event uses competitor names and they differ from the entry's, both are
                // shown as "Competitor (Entry)".
                if (data.SiCard.Competitor != null && ev.CombinedEvent.NameStyleType.UseCompetitorNames && data.SiCard.Competitor.NameForDisplay != data.SiCard.EntryEvent.Entry.NameForDisplay)
                {
                    sb.Append(data.SiCard.Competitor.NameForDisplay);
                    sb.Append(" (");
                    sb.Append(data.SiCard.EntryEvent.Entry.NameForDisplay);
                    sb.AppendLine(")");
                }
                else
                {
                    sb.AppendLine(data.SiCard.EntryEvent.Entry.NameForDisplay);
                }

                if (ev.IsRelay)
                {
                    sb.Append("Team: ");
                    sb.AppendLine(data.SiCard.EntryEvent.RelayTeam.TeamName);
                }

                // Club and country share one line, for example "Club: X; Country: Y".
                if (ev.CombinedEvent.ClubType != null  || ev.CombinedEvent.UseCountry)
                {
                    List<string> names = new List<string>();
                    if (ev.CombinedEvent.ClubType != null)
                    {
                        names.Add(ev.CombinedEvent.ClubType.Label + ": " + data.SiCard.EntryEvent.Club);
                    }
                    if (ev.CombinedEvent.UseCountry)
                    {
                        names.Add("Country: " + data.SiCard.EntryEvent.Country);
                    }
                    sb.AppendLine(string.Join("; ", names.ToArray()));
                }

                if (ev.CombinedEvent.CategoryType != null)
                {
                    sb.Append(ev.CombinedEvent.CategoryType.Label);
                    sb.Append(": ");
                    sb.AppendLine(data.SiCard.EntryEvent.Entry.Category);
                }

                if (data.SiCard.EntryEvent.Class != null)
                {
                    // Shows only the course unless the class asks for its name to be printed, then
                    // shows "Course/Class: course/class".
                    if (!data.SiCard.EntryEvent.Class.ShouldPrintClassName)
                    {
                        sb.Append("Course: ");
                        sb.AppendLine(data.SiCard.EntryEvent.Class.Course.Name);
                    }
                    else
                    {
                        sb.Append("Course/Class: ");
                        sb.Append(data.SiCard.EntryEvent.Class.Course.Name);
                        sb.Append("/");
                        sb.AppendLine(data.SiCard.EntryEvent.Class.Name);
                    }
                }

                if (ev.BibNumberApplies(true))
                {
                    sb.Append(EntryEvent.BibNumberTypeLabel(ev, true));
                    sb.Append(": ");
                    sb.AppendLine(data.SiCard.EntryEvent.BibNumberForDisplay(true).Number);
                }

                // Outstanding downloads take priority over any result. For example, 2 gives "2
                // SI-Cards still to download" and 1 gives "1 SI-Card still to download", both at
                // Info level.
                int downloadsRemaining = DownloadsRemaining(data);
                if (downloadsRemaining > 0)
                {
                    sb.Append(downloadsRemaining);
                    sb.Append(" SI-Card");
                    if (downloadsRemaining > 1)
                    {
                        sb.Append("s");
                    }
                    sb.AppendLine(" still to download");
                    level = ProcessedDataDisplayControl.ReportMessageLevel.Info;
                }
                else if (data.SiCard.EntryEvent.GotResultData)
                {
                    InterimResultSettings ir = interimResults.Value;

                    // The result is read at the selected interim settings; null settings mean the
                    // final result, matching InterimResultIsFinal.
                    StoredResultAt result = data.SiCard.EntryEvent.GetResultAt(ir);

                    if (result.Disq)
                    {
                        // A disqualified entry whose reason should not be shown is reported as
                        // "Active" at Info level, not Disq.
                        if (data.SiCard.EntryEvent.ShouldShowDisqReason)
                        {
                            sb.Append("Problem: ");
                            sb.AppendLine(result.DisqReason);
                            level = ProcessedDataDisplayControl.ReportMessageLevel.Disq;
                        }
                        else
                        {
                            sb.AppendLine("Active");
                            level = ProcessedDataDisplayControl.ReportMessageLevel.Info;
                        }
                    }
                    else
                    {
                        level = ProcessedDataDisplayControl.ReportMessageLevel.OK;
                        // Only the method's own line differs. Time adds a location only when the
                        // interim result has a last split, and every method then gets the time
                        // line.
                        switch (data.SiCard.EntryEvent.Class.Course.ResultMethod)
                        {
                            case ResultMethod.Points:
                                sb.Append("Score: ");
                                sb.AppendLine(data.SiCard.EntryEvent.Class.Course.FormatPoints(result.FinalScore, true));
                                break;
                            case ResultMethod.Laps:
                                sb.Append("Laps: ");
                                sb.AppendLine(data.SiCard.EntryEvent.Class.Course.FormatLaps(result.LapsScore));
                                break;
                            case ResultMethod.Time:
                                if (result.LastSplitInterimResults.HasValue)
                                {
                                    sb.Append("Location: ");
                                    sb.AppendLine(result.LastSplitInterimResults.Value.ControlNameLong);
                                }
                                break;
                        }

                        sb.Append("Time: ");
                        sb.AppendLine(ev.CombinedEvent.FormatTimespanElapsed(TimeFormatType.Display, result.TotalTime));

                        if (data.SiCard.EntryEvent.Class.Course.GotAwards)
                        {
                            sb.Append("Award: ");
                            sb.AppendLine(AwardLevel.GetAwardLevel(data.SiCard.EntryEvent));
                        }

                        // One "Position:" line is added for each position detail, using the
                        // currently ticked option flags.
                        if (splitsPrintOptions != null)
                        {
                            CurrentPositionDetails currPos = data.SiCard.EntryEvent.GetCurrentPosition(ir, true, splitsPrintOptions.ValueFlags);
                            if (currPos != null)
                            {
                                foreach (CurrentPositionDetails.PositionDetail pos in currPos.AllPositionDetails)
                                {
                                    sb.Append("Position: ");
                                    sb.AppendLine(pos.PositionString(currPos, true));
                                }
                            }
                        }
                    }
                }
                else if (data.SiCard.EntryEvent.Class == null)
                {
                    sb.AppendLine("No course/class set");
                    level = ProcessedDataDisplayControl.ReportMessageLevel.Error;
                }
                else if (data.SiCard.EntryEvent.ResultCalculationError != EntryEvent.ResultCalculationErrorType.None)
                {
                    sb.AppendLine(EntryEvent.ResultCalculationErrorTypeToString(data.SiCard.EntryEvent.ResultCalculationError));
                    level = ProcessedDataDisplayControl.ReportMessageLevel.Error;
                }
                else
                {
                    sb.AppendLine("No result [unknown reason]");
                    level = ProcessedDataDisplayControl.ReportMessageLevel.Error;
                }
            }

            return new ProcessedDataDisplayControl.MessageAndLevel(sb.ToString(), level);
        }

        /// <summary>
        /// Sets the label text and its level colour, and stores the card so the manual print button
        /// can use it. A null card hides the button.
        /// </summary>
        public void ReportMessage(string message, ProcessedDataDisplayControl.ReportMessageLevel level, SiCard siCardForPrintSplits)
        {
            _objMessageLabel.Text = message;
            _objMessageLabel.ForeColour = ProcessedDataDisplayControl.ReportMessageLevelColour(level);

            this.siCardForPrintSplits = siCardForPrintSplits;
            if (printSplitsManual != null)
            {
                printSplitsManual.Visible = siCardForPrintSplits != null &&
                    siCardForPrintSplits.EntryEvent.CanPrintSplits();
            }
        }

        /// <summary>
        /// Reporting an empty message at level None with no card also hides the manual print
        /// button, before the status and notes labels are cleared.
        /// </summary>
        public void ClearMessages()
        {
            ReportMessage("", ProcessedDataDisplayControl.ReportMessageLevel.None, null);
            cardStatusLabel.Clear();
            registrationNotesLabel.Clear();
        }
    }
}

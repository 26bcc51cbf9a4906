/*
 * Provides views that print a participant's splits. PrintManualViewBase has the operator choose a
 * printer and press Start, which hides the setup controls and enables the number box. Each Search
 * then finds one entry by bib number, asks any questions the subclass supplies, and prints in a
 * background process while showing coloured status messages that PollForData later clears.
 * SplitsPrintManualView supplies the printer setting, prompt wording and PrintSplits call.
 * SplitsPrintSerialView works from a serial port instead, reading card numbers, or in stop mode
 * auto-sent punches through an extra control master selector.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Subclasses supply the printer ini setting, the prompt wording and the print action; CanPrint
    /// and PrintQuestions are optional hooks that by default allow printing and ask no questions.
    /// </summary>
    public abstract class PrintManualViewBase: ViewPollForData<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISearchView
    {
        public PrintManualViewBase(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.printer = new TextBoxBrowsePrinter(this, this.DefaultPrinterIniFileSetting);
            this.printer.Label = "Printer";
            this.participantMessageControl = new ParticipantMessageControl(this);
            this.start = new Button(this);
            this.start.Text = "Start";
            this.start.ClickDelegate = new Button.ButtonClickDelegate(this.Start);
            // Three help lines hold the prompt written in OpenViewShowData; each, like the bib box
            // and message label, is passed to AddFontControl on the participant message control.
            this.helpLabels = new Label[3];
            for (int i = 0; i < this.helpLabels.Length; i++)
            {
                this.helpLabels[i] = new Label(this);
                this.participantMessageControl.AddFontControl(this.helpLabels[i]);
            }

            this.bibNumber = new TextBoxText(this);
            this.bibNumber.Length = 10;
            this.bibNumber.Required = false;
            this.participantMessageControl.AddFontControl(this.bibNumber);
            this.message = new DataLabel(this);
            this.participantMessageControl.AddFontControl(this.message);
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            // The view is hidden for events where bib numbers do not apply, even when the base
            // would show it.
            if (base.DataTableCacheGet.Event.BibNumberApplies(true) == false)
            {
                result = false;
            }

            return result;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // For SplitsPrintManualView the first line reads "To get a printout of your result so
            // far:".
            this.helpLabels[0].Text = "To get a " + this.WhatYouGet + ":";
            this.helpLabels[1].Text = "Type your " + EntryEvent.BibNumberTypeLabel(base.DataTableCacheGet.Event, true) + ";";
            this.helpLabels[2].Text = "Press the Enter key.";
            this.participantMessageControl.OpenViewShowData();
            // The view opens in setup state: printer, message control and Start visible, bib entry
            // disabled until Start succeeds.
            this.ShowControls(false);
        }

        protected abstract string DefaultPrinterIniFileSetting
        {
            get;
        }

        protected abstract string WhatYouGet
        {
            get;
        }

        private void ShowControls(bool connectedToPrinter)
        {
            // False shows the setup controls and disables bib entry; true hides them and enables
            // it, so the two states never overlap.
            base.RedrawSmoothly(delegate
            {
                this.printer.Visible = connectedToPrinter == false;
                this.participantMessageControl.Visible = connectedToPrinter == false;
                this.start.Visible = connectedToPrinter == false;
                this.bibNumber.Enabled = connectedToPrinter;
            });
        }

        private void Start()
        {
            // If validation fails the view stays in setup state and bib entry remains disabled.
            if (base.ValidateView())
            {
                this.participantMessageControl.Start();
                this.ShowControls(true);
            }
        }

        protected override void PollForData()
        {
            // Runs on each poll; the status label is cleared only when RemoveMessage returns true.
            if (this.participantMessageControl.RemoveMessage())
            {
                this.message.Clear();
            }
        }

        private const string ProcessingMessage = "Processing";

        /// <summary>
        /// Checks run in order (empty input, no match, several matches, no result data); each
        /// failure shows a red message and returns without printing.
        /// </summary>
        public void Search()
        {
            string bibNumberDescription = EntryEvent.BibNumberTypeLabel(base.DataTableCacheGet.Event, true);
            if (string.IsNullOrEmpty(this.bibNumber.Value))
            {
                this.ShowMessage("Please enter a valid " + bibNumberDescription + ".", Color.Red);
                return;
            }

            EntryEvent[] entries = EntryEvent.FindByBibNumber(base.DataTableCacheGet.Event, this.bibNumber.Value);
            if (entries.Length == 0)
            {
                this.ShowMessage("Cannot find this " + bibNumberDescription + ".", Color.Red);
                return;
            }
            else if (entries.Length > 1)
            {
                // For example, two entries sharing number 123 give "Duplicate <label> 123." and
                // nothing prints.
                this.ShowMessage("Duplicate " + bibNumberDescription + " " + this.bibNumber.Value + ".", Color.Red);
                return;
            }

            EntryEvent entry = entries[0];
            if (!entry.GotResultData)
            {
                this.ShowMessage("No result for this " + bibNumberDescription + ".", Color.Red);
                return;
            }

            // When CanPrint returns false, Search returns without showing any message.
            if (this.CanPrint(entry))
            {
                // The print is handed to MultipleQuestions as its continuation, with the questions
                // from PrintQuestions.
                base.Application.MultipleQuestions(this.PrintQuestions(entry), delegate ()
                {
                    this.ShowMessage(ProcessingMessage, Color.Green);
                    // The printer value is read inside the background work; on success the bib box
                    // is cleared and a blue message shown, on failure the exception is logged and
                    // its message shown in red.
                    base.Application.BackgroundProcess(ProcessingMessage, delegate ()
                    {
                        this.Print(this.printer.Value, entry);
                    }, delegate ()
                    {
                        this.bibNumber.Value = "";
                        this.ShowMessage("Print complete.", Color.Blue);
                    }, delegate (Exception exception)
                    {
                        base.Application.LogExceptionNonVocal(exception);
                        this.ShowMessage(exception.Message, Color.Red);
                    });
                });
            }
        }

        protected void ShowMessage(string message, Color colour)
        {
            this.message.Text = message;
            this.message.ForeColour = colour;
            // Every message is followed by MessageDisplay, the counterpart of the RemoveMessage
            // call in PollForData.
            this.participantMessageControl.MessageDisplay();
        }

        protected abstract void Print(ConnectionString printer, EntryEvent entry);

        protected virtual bool CanPrint(EntryEvent entry)
        {
            return true;
        }

        protected virtual MultipleQuestion[] PrintQuestions(EntryEvent entry)
        {
            return new MultipleQuestion[0];
        }

        private TextBoxBrowsePrinter printer;
        private ParticipantMessageControl participantMessageControl;
        private Button start;
        private Label[] helpLabels;
        private TextBoxText bibNumber;
        private DataLabel message;
    }

    public class SplitsPrintManualView: PrintManualViewBase
    {
        public SplitsPrintManualView(SiTiming application, View parentView) : base(application, parentView)
        {
        }

        public override string GetName()
        {
            return "Splits Print by Number";
        }

        protected override string DefaultPrinterIniFileSetting
        {
            get
            {
                return "SplitsPrinter";
            }
        }

        protected override string WhatYouGet
        {
            get
            {
                return "printout of your result so far";
            }
        }

        protected override void Print(ConnectionString printer, EntryEvent entry)
        {
            PrintSplits.PrintSplitsPrinter(base.Application, printer, entry, null, null);
        }
    }

    /// <summary>
    /// The isStop flag picks the mode: stop mode adds a control master selector and waits for
    /// auto-sent punches, otherwise the reader waits for card numbers.
    /// </summary>
    public class SplitsPrintSerialView : SerialPortReaderView<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        public SplitsPrintSerialView(SiTiming application, View parentView, bool isStop) : base(application, parentView, false, false, false, null, null)
        {
            this.isStop = isStop;
            // Created in the constructor because DelayedBuild, CreateExtraConnectControls and
            // OpenViewShowData all use it.
            this.splitsPrintAndDisplayControl = new SplitsPrintAndDisplayControl(this, false, ParticipantInteraction.Present);
        }

        public override string GetName()
        {
            if (this.isStop)
            {
                return "Splits Print at Stop Control";
            }

            return "Splits Print by SI-Card";
        }

        /// <summary>
        /// The same modes configure the stop master selector and filter its stations in
        /// GetAllowedStationConfig.
        /// </summary>
        private static readonly StationMode[] AllowedModes = new StationMode[]
        {
            StationMode.Control,
            StationMode.Start,
            StationMode.Stop
        };

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // stopMaster is created only in CreateExtraConnectControls when isStop is set, so it
            // is null in card mode.
            if (this.stopMaster != null)
            {
                this.stopMaster.Configure(this, AllowedModes, true, false, false);
            }

            this.splitsPrintAndDisplayControl.Configure(false);
        }

        protected override SerialPortConnectionControl[] CreateExtraConnectControls()
        {
            // Controls are returned in order: the base controls, then the control master in stop
            // mode, then the splits print and display controls.
            List<SerialPortConnectionControl> controls = new List<SerialPortConnectionControl>(base.CreateExtraConnectControls());
            if (this.isStop)
            {
                this.stopMaster = new ControlMasterHardwareSelector(this);
                this.stopMaster.Label = "Control Master";
                controls.Add(this.stopMaster.ToConnectionControl());
            }

            controls.AddRange(this.splitsPrintAndDisplayControl.CreateControlsConnect());
            return controls.ToArray();
        }

        protected override void DelayedBuild()
        {
            base.DelayedBuild();
            this.splitsPrintAndDisplayControl.CreateOtherControls(null);
        }

        protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
        {
            // The master station check runs first; only when it passes is the mode-specific check
            // applied: the download check in card mode, the autosend check against the allowed
            // stations in stop mode.
            HardwareIncorrect incorrect = HardwareIncorrect.MasterStationCheck(masterConfig, false);
            if (incorrect == null)
            {
                if (this.isStop == false)
                {
                    incorrect = HardwareIncorrect.DownloadCheck(masterConfig as BS789Config, null, false);
                }
                else
                {
                    incorrect = HardwareIncorrect.AutoSendCheck(masterConfig as BS789Config, this.GetAllowedStationConfig());
                }
            }

            return incorrect;
        }

        protected override bool TimeCheckAccurate
        {
            get
            {
                // Stop mode always reports the time check as accurate; card mode defers to the
                // base.
                if (this.isStop)
                {
                    return true;
                }

                return base.TimeCheckAccurate;
            }
        }

        protected override void PortOpened(ConfigBase masterConfig)
        {
            if (this.isStop)
            {
                this.Reader.WaitForAutosend(SiacStatusPunches.None);
            }
            else
            {
                this.Reader.WaitForCardNumber(true, null, false, false, false);
            }
        }

        private StationConfigCourse[] GetAllowedStationConfig()
        {
            // Depends on stopMaster, which exists only in stop mode; it is called only from the
            // stop branch of CheckMasterCorrect.
            return this.stopMaster.Value.StationsFilterAllowed(SplitsPrintSerialView.AllowedModes);
        }

        private bool isStop;
        private ControlMasterHardwareSelector stopMaster;
        private SplitsPrintAndDisplayControl splitsPrintAndDisplayControl;
    }
}

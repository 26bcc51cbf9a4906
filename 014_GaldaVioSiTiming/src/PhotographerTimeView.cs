/*
 * Shows a competitor's total time in a large, styled label for a photographer to capture. The
 * competitor is found either from an SI card read on a serial station or from a race or bib number
 * typed in. The top view only hosts two child views in its navigation panel, and each child owns
 * its own TimeTakenControl. That control holds the style settings, a column of spacer labels and
 * the time label. Opening a child resets the control to defaults and previews a sample time; the
 * child then collects a search key, and the control turns the single matching entry into a time or
 * a status message.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.SiReader;
using GaldaVio.SiReaderSerial;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class PhotographerTimeView : View<SiTiming>, ILicenceRestrictedView
    {
        public PhotographerTimeView(SiTiming application, View parentView)
            : base(application, parentView)
        {
            // Both children are registered here, so this view has no controls of its own, which is
            // why its DelayedBuild is empty.
            AddToNavigationPanel(new PhotographerTimeSerialView(application, this));
            AddToNavigationPanel(new PhotographerTimeRaceNumberView(application, this));
        }

        protected override void DelayedBuild()
        {
        }

        /// <inheritdoc />
        public override string GetName()
        {
            return "Photographer Time";
        }

        /// <summary>
        /// The parent and both children each return PhotographerPack, so every part of this feature
        /// needs the same licence product.
        /// </summary>
        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.PhotographerPack;
        }

        /// <summary>
        /// Shared by both child views: it creates its controls on the view passed in, so
        /// CreateControls must run in that view's DelayedBuild before any other member is used.
        /// </summary>
        private class TimeTakenControl
        {
            /// <summary>
            /// Sizes the spacer label array; the blank line setting chooses how many of these
            /// labels are shown, not how many exist.
            /// </summary>
            private const int MaxBlankLines = 20;
            /// <summary>
            /// A 72 point default keeps the time readable at a distance; SetDefaults applies it
            /// each time a child view opens.
            /// </summary>
            private static readonly Font DefaultFont = new Font(Fonts.DefaultFontFamily, 72);
            /// <summary>
            /// The sample time, 1:23:45, is shown whenever the style changes, so the user sees the
            /// effect before any real search.
            /// </summary>
            private static readonly TimeSpan ExampleTime = new TimeSpan(01, 23, 45);

            private readonly View<SiTiming> view;

            private TextBoxBrowseFont font;
            private ComboBox<Color> colour;
            private SpinBox blankLineCount;
            private SpinBox spacesCount;
            private Label[] blankLines;
            private DataLabel timeTaken;

            public TimeTakenControl(View<SiTiming> view)
            {
                this.view = view;
            }

            public void CreateControls()
            {
                font = new TextBoxBrowseFont(view);
                font.Label = "Font";
                font.ChangeDelegate = ChangeFont;
                colour = new ComboBox<Color>(view);
                colour.Label = "Colour";
                colour.ChangeDelegate = ChangeColour;
                // Fills the colour list from KnownColor, skipping system colours such as window or
                // control colours, whose values depend on the desktop theme.
                foreach (KnownColor knownColour in Enum.GetValues(typeof(KnownColor)))
                {
                    Color colourVal = Color.FromKnownColor(knownColour);
                    if (!colourVal.IsSystemColor)
                    {
                        colour.AddComboItem(CommonFunctions.FormatEnumName(colourVal.Name), colourVal);
                    }
                }
                blankLineCount = new SpinBox(view);
                blankLineCount.Label = "Blank Lines";
                blankLineCount.SetRange(1, 0, MaxBlankLines, 1);
                blankLineCount.ChangeDelegate = ChangeBlankLineCount;
                spacesCount = new SpinBox(view);
                spacesCount.Label = "Spaces";
                spacesCount.SetRange(0, 0, 200, 1);
                spacesCount.ChangeDelegate = ChangeSpaceCount;

                // Every spacer label is created up front; Configure later shows or hides them
                // instead of adding or removing controls.
                blankLines = new Label[MaxBlankLines];
                for (int i = 0; i < MaxBlankLines; i++)
                {
                    blankLines[i] = new Label(view);
                }

                timeTaken = new DataLabel(view);
            }

            /// <summary>
            /// Only the four settings controls are affected; the spacer labels and the time label
            /// stay as they are, so the time display remains usable while the settings are locked.
            /// </summary>
            public bool Enabled
            {
                set
                {
                    font.Enabled = value;
                    colour.Enabled = value;
                    blankLineCount.Enabled = value;
                    spacesCount.Enabled = value;
                }
            }

            /// <summary>
            /// As with Enabled, hiding the settings leaves the time label and spacers on screen,
            /// which gives the photographer a clean display.
            /// </summary>
            public bool Visible
            {
                set
                {
                    font.Visible = value;
                    colour.Visible = value;
                    blankLineCount.Visible = value;
                    spacesCount.Visible = value;
                }
            }

            /// <summary>
            /// Each change handler waits until the owning view's delayed build has run, so
            /// Configure, which touches every control, is not reached while controls are still
            /// being created.
            /// </summary>
            private void ChangeFont(string fontVal)
            {
                if (view.HaveRunDelayedBuild)
                {
                    Configure();
                }
            }

            private void ChangeColour(Color colour)
            {
                if (view.HaveRunDelayedBuild)
                {
                    Configure();
                }
            }

            private void ChangeBlankLineCount()
            {
                if (view.HaveRunDelayedBuild)
                {
                    Configure();
                }
            }

            private void ChangeSpaceCount()
            {
                if (view.HaveRunDelayedBuild)
                {
                    Configure();
                }
            }

            /// <summary>
            /// Reapplies all style settings at once rather than only the one that changed, then
            /// redraws the sample time.
            /// </summary>
            private void Configure()
            {
                // With no font chosen, the labels keep whatever font they already had; colour and
                // spacing are still applied.
                if (font.Value != null)
                {
                    foreach (Label blankLine in blankLines)
                    {
                        blankLine.SetFont(font.Value);
                    }
                    timeTaken.SetFont(font.Value);
                }
                timeTaken.Colour = colour.Value;
                // Shows the first blankLineCount.Value spacers and hides the rest; for example a
                // value of 3 shows labels 0 to 2 and hides 3 to 19.
                for (int i = 0; i < MaxBlankLines; i++)
                {
                    blankLines[i].Visible = blankLineCount.Value > i;
                }
                ShowValue(ExampleTime);
            }

            /// <summary>
            /// Formats the time through the combined event's elapsed-time formatter, so the display
            /// follows that event's own format.
            /// </summary>
            private void ShowValue(TimeSpan value)
            {
                StringBuilder text = new StringBuilder();
                // Leading spaces push the time to the right; with a space count of 4 the text is
                // four spaces followed by the formatted time.
                for (int i = 0; i < spacesCount.Value; i++)
                {
                    text.Append(" ");
                }
                text.Append(view.DataTableCacheGet<CombinedEvent>().FormatTimespanElapsed(value));
                timeTaken.Text = text.ToString();
            }

            /// <summary>
            /// Several cards can point at the same entry, so entries are collected without repeats;
            /// one entry found through two cards still counts as a single match.
            /// </summary>
            public void Search(CardNumber cardNumber)
            {
                List<EntryEvent> entries = new List<EntryEvent>();
                foreach (SiCard card in EntryEvent.GetByCardNumber(view.DataTableCacheGet<Event>(), cardNumber))
                {
                    if (!entries.Contains(card.EntryEvent))
                    {
                        entries.Add(card.EntryEvent);
                    }
                }
                DisplaySearchResults(entries.ToArray());
            }

            public void Search(string raceNumberOrBibNumber)
            {
                DisplaySearchResults(EntryEvent.GetByRaceOrBibNumber(view.DataTableCacheGet<Event>(), raceNumberOrBibNumber));
            }

            /// <summary>
            /// Checks run in order and the first one that applies wins: no entry, more than one
            /// entry, results not yet downloaded, then disqualified or missing time. Only one
            /// downloaded, qualified entry with a total time reaches ShowValue.
            /// </summary>
            private void DisplaySearchResults(EntryEvent[] entries)
            {
                if (entries.Length == 0)
                {
                    timeTaken.Text = "Not found!";
                    return;
                }
                // An ambiguous key shows a message instead of guessing which entry to photograph.
                if (entries.Length > 1)
                {
                    timeTaken.Text = "Multiple found!";
                    return;
                }
                if (!entries[0].GotResultData)
                {
                    timeTaken.Text = "Not downloaded!";
                    return;
                }                
                // A disqualified entry shows "No result!" even when it has a total time.
                if (!entries[0].Result.Disq && (entries[0].Result.TotalTime != null))
                {
                    ShowValue(entries[0].Result.TotalTime.Value);
                }
                else
                {
                    timeTaken.Text = "No result!";
                }
            }

            /// <summary>
            /// Resets both spin boxes through Clear and then calls Configure directly, so the
            /// preview is redrawn even when no change handler fires.
            /// </summary>
            public void SetDefaults()
            {
                font.Value = DefaultFont;
                colour.Value = Color.Black;
                blankLineCount.Clear();
                spacesCount.Clear();
                Configure();
            }
        }

        private class PhotographerTimeSerialView : SerialPortReaderView<SiTiming>, ILicenceRestrictedView
        {
            private readonly TimeTakenControl timeTakenControl;

            public PhotographerTimeSerialView(SiTiming application, PhotographerTimeView parentView)
                : base(application, parentView, false, false, true)
            {
                timeTakenControl = new TimeTakenControl(this);
            }

            protected override void DelayedBuild()
            {
                base.DelayedBuild();
                timeTakenControl.CreateControls();
            }

            /// <inheritdoc />
            public override string GetName()
            {
                return ParentView.GetName() + " Serial";
            }

            /// <inheritdoc />
            public LicenceDetails.Products LicenceProductRequired()
            {
                return LicenceDetails.Products.PhotographerPack;
            }

            /// <summary>
            /// Until the port opens, the settings are hidden and disabled and the defaults are
            /// restored, so every visit starts from the same style.
            /// </summary>
            protected override void OpenView(bool closingChildView)
            {
                base.OpenView(closingChildView);

                timeTakenControl.Enabled = false;
                timeTakenControl.Visible = false;
                timeTakenControl.SetDefaults();
            }

            /// <summary>
            /// Runs the master station check first and runs the download check only if that passes,
            /// returning the first problem found or null when both pass. The config is cast with
            /// as, so a config of another type reaches DownloadCheck as null.
            /// </summary>
            protected override HardwareIncorrect CheckMasterCorrect(ConfigBase masterConfig)
            {
                HardwareIncorrect result = HardwareIncorrect.MasterStationCheck(
                     masterConfig,
                     false);
                if (result == null)
                {
                    result = HardwareIncorrect.DownloadCheck(
                        masterConfig as BS789Config,
                        null);
                }
                return result;
            }

            /// <summary>
            /// The settings become usable only once a station is connected, then the reader is told
            /// to wait for card numbers.
            /// </summary>
            protected override void PortOpened(ConfigBase masterConfig)
            {
                timeTakenControl.Enabled = true;
                timeTakenControl.Visible = true;

                Reader.WaitForCardNumber(true);
            }

            /// <summary>
            /// Each punch read triggers a lookup by its card number; a null punch means nothing is
            /// waiting, and the display is left unchanged.
            /// </summary>
            protected override void CheckForData()
            {
                PunchData data = Reader.GetNextPunch();
                if (data != null)
                {
                    timeTakenControl.Search(data.CardNumber);
                }
            }
        }

        /// <summary>
        /// Works in two stages: first the style settings and a Start button are shown; after Start
        /// they are hidden and only the number box and time label remain.
        /// </summary>
        private class PhotographerTimeRaceNumberView : View<SiTiming>, ISearchView, ILicenceRestrictedView
        {
            private readonly TimeTakenControl timeTakenControl;

            private Button start;
            private TextBoxText raceNumber;

            public PhotographerTimeRaceNumberView(SiTiming application, PhotographerTimeView parentView)
                : base(application, parentView)
            {
                timeTakenControl = new TimeTakenControl(this);
            }
            protected override void DelayedBuild()
            {
                raceNumber = new TextBoxText(this);
                timeTakenControl.CreateControls();
                start = new Button(this);
                start.Label = "Start";
                start.ClickDelegate = Start;
            }

            /// <inheritdoc />
            public override string GetName()
            {
                return ParentView.GetName() + " Race Number";
            }

            /// <inheritdoc />
            public LicenceDetails.Products LicenceProductRequired()
            {
                return LicenceDetails.Products.PhotographerPack;
            }

            /// <summary>
            /// Reopening always returns to the settings stage with defaults restored.
            /// </summary>
            protected override void OpenView(bool closingChildView)
            {
                base.OpenView(closingChildView);

                HideSettings(false);

                timeTakenControl.SetDefaults();
            }

            /// <summary>
            /// Focus moves to the number box so the operator can type a number straight away.
            /// </summary>
            private void Start()
            {
                HideSettings(true);

                raceNumber.SetFocus();
            }

            /// <summary>
            /// The number box is shown exactly when the settings and the Start button are hidden,
            /// and the reverse.
            /// </summary>
            private void HideSettings(bool hide)
            {
                timeTakenControl.Visible = !hide;
                start.Visible = !hide;
                raceNumber.Visible = hide;
            }

            /// <summary>
            /// An empty box is ignored, so the last shown time or message stays on screen.
            /// </summary>
            public void Search()
            {
                if (!string.IsNullOrEmpty(raceNumber.Value))
                {
                    timeTakenControl.Search(raceNumber.Value);
                }
            }
        }
    }
}

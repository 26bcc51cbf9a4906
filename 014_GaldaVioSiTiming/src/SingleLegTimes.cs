/*
 * Exports the times between two controls for the entries of an event as a CSV file. A reusable
 * input group holds the from and to published codes, which may be several codes separated by
 * semicolons, plus an option to exclude unclassified entries, and it turns them into a leg for the
 * leg-time helper. The export view first validates that input. It then computes the leg times in a
 * background process, and a completion step saves the file or reports that there was nothing to
 * export.
 */
using System;
using System.Linq;

using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using GaldaVio.Constants;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Input group for one leg, laid out either in one panel or as separate labelled fields.
    /// </summary>
    public class SingleLegTimeControl : IControl
    {
        /// <summary>
        /// Separator for several codes, used both to split the input and to join codes back for
        /// display.
        /// </summary>
        private const string CodeSplitCharacter = ";";

        private TextBoxText controlFrom;
        private TextBoxText controlTo;
        private CheckBox excludeUnclassified;

        public SingleLegTimeControl(LayoutBase layoutBase, bool singleLine)
        {
            if (singleLine)
            {
                // In single-line mode all three inputs share one panel, and only the first box
                // carries a label.
                LayoutPanel layoutPanel = new LayoutPanel(layoutBase, true);
                controlFrom = new TextBoxText(layoutPanel);
                controlFrom.Label = "Single Leg Published Code From/To";
                controlTo = new TextBoxText(layoutPanel);
                excludeUnclassified = new CheckBox(layoutPanel);
            }
            else
            {
                controlFrom = new TextBoxText(layoutBase);
                controlFrom.Label = "Published Code From";
                controlTo = new TextBoxText(layoutBase);
                controlTo.Label = "Published Code To";
                excludeUnclassified = new CheckBox(layoutBase);
            }
            excludeUnclassified.Text = "Exclude Unclassified?";
        }

        public LegTimeHelper.Leg Leg
        {
            get
            {
                // Returns null unless both boxes have text. Otherwise each box is split on
                // semicolons; for example, "31;32" and "40" give from codes 31 and 32 and to code
                // 40.
                if (string.IsNullOrEmpty(controlFrom.Value) || string.IsNullOrEmpty(controlTo.Value))
                    return null;
                return new LegTimeHelper.Leg(controlFrom.Value.Split(CodeSplitCharacter.ToCharArray()), controlTo.Value.Split(CodeSplitCharacter.ToCharArray()));
            }
            set
            {
                // The reverse of the getter: the leg's code lists are joined back with semicolons.
                controlFrom.Value = string.Join(CodeSplitCharacter, value.PublishedCodeFrom);
                controlTo.Value = string.Join(CodeSplitCharacter, value.PublishedCodeTo);
            }
        }

        public bool ExcludeUnclassified
        {
            get
            {
                return excludeUnclassified.Value;
            }
            set
            {
                excludeUnclassified.Value = value;
            }
        }

        public bool Visible
        {
            set
            {
                controlFrom.Visible = value;
                controlTo.Visible = value;
                excludeUnclassified.Visible = value;
            }
        }

        public bool Enabled
        {
            set
            {
                controlFrom.Enabled = value;
                controlTo.Enabled = value;
                excludeUnclassified.Enabled = value;
            }
        }

        public bool Required
        {
            set
            {
                // Only the two code boxes become required; the checkbox is left as it is.
                controlFrom.Required = value;
                controlTo.Required = value;
            }
        }

        public bool ExtraValidation()
        {
            bool valid = true;
            // When neither box is required, filling only one is an error, reported on the To box.
            // Both empty or both filled passes this check.
            if (!controlFrom.Required && !controlTo.Required && string.IsNullOrEmpty(controlFrom.Value) != string.IsNullOrEmpty(controlTo.Value))
            {
                controlTo.ValidationError = "You must enter codes for both from and to, or neither.";
                valid = false;
            }
            return valid;
        }
    }

    /// <summary>
    /// View that exports single leg times for the event held in the data cache.
    /// </summary>
    public class SingleLegTimesExportView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {
        private SingleLegTimeControl singleLegTimeControl;
        private CsvControl filename;

        public SingleLegTimesExportView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            // Shows a notice that the file format changed, then adds an empty label before the
            // inputs.
            Application.CreateFileFormatChangedWarning(this, new Date(2023, 7, 1), false);
            new Label(this);
            singleLegTimeControl = new SingleLegTimeControl(this, false);
            filename = new CsvControl(this, false);
            filename.Label = "Filename";
            Button button = new Button(this);
            button.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "Single Leg Times Export";
        }

        /// <summary>
        /// Runs both the base validation and the leg input's both-or-neither check, even when the
        /// first one fails.
        /// </summary>
        protected override bool ExtraValidation()
        {
            bool valid = base.ExtraValidation();
            if (!singleLegTimeControl.ExtraValidation())
                valid = false;
            return valid;
        }

        public void WriteFile()
        {
            // Stays null unless leg times were found, and the completion step uses that to choose
            // its message.
            Base.CSV csv = null;
            // The whole background process is skipped when validation fails.
            if (ValidateView())
            Application.BackgroundProcess("Exporting", delegate
            {
                Event @event = DataTableCacheGet.Event;
                LegTimeHelper.LegTime[] legTimes = LegTimeHelper.GetLegTimes(singleLegTimeControl.Leg, @event, singleLegTimeControl.ExcludeUnclassified);
                if (legTimes.Length > 0)
                {
                    // Nine columns. The club and category headings are set only when the event has
                    // those types.
                    csv = new Base.CSV(9);
                    string[] titles = csv.CreateLineTemplate();
                    titles[0] = "Pos";
                    titles[1] = EntryEvent.BibNumberTypeLabel(@event, false);
                    titles[2] = "Name";
                    titles[3] = "Competitor";
                    if (@event.CombinedEvent.ClubType != null)
                        titles[4] = @event.CombinedEvent.ClubType.Label;
                    titles[5] = "Country";
                    if (@event.CombinedEvent.CategoryType != null)
                        titles[6] = @event.CombinedEvent.CategoryType.Label;
                    titles[7] = "CourseClass";
                    titles[8] = "Time";
                    csv.Titles = titles;
                    foreach (LegTimeHelper.LegTime legTime in legTimes)
                    {
                        string[] line = csv.CreateLineTemplate();
                        // The position is written only when one exists and it has a result.
                        if (legTime.Position != null && legTime.Position.GotResult)
                            line[0] = legTime.Position.PositionOrdinal.ToString();
                        // Optional cells are filled only when the matching event setting applies,
                        // and stay as the template values otherwise.
                        if (@event.BibNumberApplies(false))
                            line[1] = legTime.EntryEvent.BibNumberForDisplay(false).Number;
                        line[2] = legTime.EntryEvent.Entry.NameForDisplay;
                        if (@event.CanShowCompetitorRepresentationOnSplit)
                            line[3] = legTime.Split.CompetitorRepresentation;
                        if (@event.CombinedEvent.ClubType != null)
                            line[4] = legTime.EntryEvent.Club;
                        if (@event.CombinedEvent.UseCountry)
                            line[5] = legTime.EntryEvent.Country;
                        if (@event.CombinedEvent.CategoryType != null)
                            line[6] = legTime.EntryEvent.Entry.Category;
                        line[7] = legTime.EntryEvent.Class.Name;
                        // The split's leg value, formatted as an elapsed time for CSV.
                        line[8] = @event.CombinedEvent.FormatTimespanElapsedForCSV(TimeFormatType.Display, legTime.Split.Leg);
                        csv.AddLine(line);
                    }
                }
            }, delegate
            {
                // Runs after the background step, and the file is saved here, not in the
                // background work.
                if (csv == null)
                    Application.ShowMessage("Nothing to export.");
                else
                {
                    filename.Save(csv);
                    Application.ShowMessage("Single leg times exported.");
                }
            }, Application.LogException);
        }
    }
}

/*
 * Lets the user choose an export destination and a filename, then writes the current event's
 * results to a CSV file in the layout that destination needs. When the view opens,
 * OpenViewShowData looks up the British and Scottish membership type configs and fills the
 * destination list from them. It also records whether the event has true classes, then calls
 * Configure so that only the checkboxes relevant to the chosen destination are visible.
 * ExtraValidation refuses the UKOL course-name swap unless every UKOL class has a course to use.
 * WriteFile asks for confirmation, builds the CSV in a background process, and saves it in the
 * completion callback, reading the fields that OpenViewShowData set.
 */
using System.Collections.Generic;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.MembershipTypeConfig;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ExportOEView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {
        /// <summary>
        /// Destinations offered in the drop-down; RefillExportOEFileTypes walks Enum.GetValues, so
        /// the declaration order here is the order shown to the user.
        /// </summary>
        private enum ExportOEFileType
        {
            Routegadget,
            Winsplits,
            BritishOrienteeringRankings,
            UKUrbanLeague,
            OEStandard
        }

        /// <summary>
        /// Set in OpenViewShowData. When false, the export is always by course and the course
        /// checkbox is never shown.
        /// </summary>
        private bool anyTrueClasses;
        /// <summary>
        /// Null when the combined event has no British Orienteering membership type, in which case
        /// the rankings and urban league destinations are not offered.
        /// </summary>
        private MembershipTypeConfig britishOrienteeringMembershipType;
        /// <summary>
        /// Optional; it is added to the urban league export only when it is not null.
        /// </summary>
        private MembershipTypeConfig scottishOrienteeringMembershipType;
        private CsvControl filename;
        private DropDownList<ExportOEFileType> exportOEFileType;
        private CheckBox courseBased;
        private CheckBox ukolCourseNameSwap;

        public ExportOEView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.filename = new CsvControl(this, false, ";");
            this.filename.Label = "Filename";

            this.exportOEFileType = new DropDownList<ExportOEFileType>(this);
            this.exportOEFileType.Label = "File Destination";
            // With a blank option nothing is selected at first, so Configure hides both checkboxes
            // until the user picks a destination.
            this.exportOEFileType.BlankMode = DropDownListBlankMode.AddBlankOption;
            // Visibility of the checkboxes depends on the destination, so it is recomputed on
            // every change.
            this.exportOEFileType.ChangeDelegate = this.ChangeExportOEFileType;

            this.courseBased = new CheckBox(this);
            this.courseBased.Text = "Export by Course rather than Class?";

            this.ukolCourseNameSwap = new CheckBox(this);
            this.ukolCourseNameSwap.Text = "Change Course names for UKOL Format?";

            Button okButton = new Button(this);
            // Binds the button to the WriteFile action that this view provides through
            // IWriteFileView.
            okButton.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "Export OE File";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Event e = this.DataTableCacheGet.Event;

            this.britishOrienteeringMembershipType = e.CombinedEvent.GetStandardMembershipType(MembershipTypeHelper.Standard.BritishOrienteering);
            this.scottishOrienteeringMembershipType = e.CombinedEvent.GetStandardMembershipType(MembershipTypeHelper.Standard.ScottishOrienteering);

            // Must come after the membership lookups above, because whether they are null decides
            // which destinations are listed.
            this.RefillExportOEFileTypes();

            this.anyTrueClasses = Class.AreAnyTrueClasses(Class.GetClassesForEvent(e));

            // Runs last so that visibility reflects both the current selection and the freshly
            // computed anyTrueClasses.
            this.Configure();
        }

        /// <summary>
        /// Builds the destination list, leaving out the entries that need a British Orienteering
        /// membership type when none exists; for example, with no such type the list is
        /// Routegadget, Winsplits and OEStandard.
        /// </summary>
        private void RefillExportOEFileTypes()
        {
            List<DropDownList<ExportOEFileType>.DropDownListData> data = new List<DropDownList<ExportOEFileType>.DropDownListData>();

            foreach (ExportOEFileType eoeft in (ExportOEFileType[])System.Enum.GetValues(typeof(ExportOEFileType)))
            {
                bool add;
                switch (eoeft)
                {
                    case ExportOEFileType.BritishOrienteeringRankings:
                        add = this.britishOrienteeringMembershipType != null;
                        break;
                    case ExportOEFileType.UKUrbanLeague:
                        // The urban league export always includes the British type, so it has the
                        // same requirement; the Scottish type is optional there.
                        add = this.britishOrienteeringMembershipType != null;
                        break;
                    default:
                        add = true;
                        break;
                }

                if (add)
                {
                    data.Add(new DropDownList<ExportOEFileType>.DropDownListData(eoeft));
                }
            }

            this.exportOEFileType.Data = data.ToArray();
        }

        private void ChangeExportOEFileType()
        {
            this.Configure();
        }

        /// <summary>
        /// Starts with both checkboxes hidden and turns on at most one of them; for example,
        /// Winsplits with no true classes shows neither, and UKUrbanLeague and OEStandard never
        /// show either.
        /// </summary>
        private void Configure()
        {
            bool showCourseBased = false;
            bool showUKOLCourseSwap = false;

            if (this.exportOEFileType.ValueSelected)
            {
                switch (this.exportOEFileType.Value)
                {
                    case ExportOEFileType.Routegadget:
                    case ExportOEFileType.Winsplits:
                        showCourseBased = this.anyTrueClasses;
                        break;
                    case ExportOEFileType.BritishOrienteeringRankings:
                        // The course-name swap is offered for rankings only when UKOLHelper says
                        // the event qualifies.
                        showUKOLCourseSwap = UKOLHelper.EventApplies(this.DataTableCacheGet.Event);
                        break;
                }
            }

            this.courseBased.Visible = showCourseBased;
            this.ukolCourseNameSwap.Visible = showUKOLCourseSwap;
        }

        /// <summary>
        /// Keeps the base validation result and can only turn it to false; the UKOL check runs only
        /// for the rankings destination with the swap ticked.
        /// </summary>
        protected override bool ExtraValidation()
        {
            bool valid = base.ExtraValidation();
            if (this.exportOEFileType.ValueSelected && this.exportOEFileType.Value == ExportOEFileType.BritishOrienteeringRankings && this.ukolCourseNameSwap.Value)
            {
                bool okConfigured = true;
                UKOLHelper ukolHelper = new UKOLHelper(this.DataTableCacheGet.Event);
                // Stops at the first UKOL class that has no course configured, since one gap is
                // enough to reject the export.
                foreach (string classStr in UKOLHelper.GetClasses())
                {
                    if (ukolHelper.GetCourseToUse(classStr) == null)
                    {
                        okConfigured = false;
                        break;
                    }
                }
                if (!okConfigured)
                {
                    this.ukolCourseNameSwap.ValidationError = "Not all UKOL Classes have been configured.";
                    valid = false;
                }
            }
            return valid;
        }

        /// <summary>
        /// Validates, asks "Start export?", then builds the CSV off the UI path; the completion
        /// delegate saves it, and errors in the background step go to LogException.
        /// </summary>
        public void WriteFile()
        {
            if (this.ValidateView())
            {
                this.Application.ShowQuestion("Start export?", delegate ()
                {
                    // Captured by both delegates: the background delegate assigns it and the
                    // completion delegate saves it.
                    CSV csv = null;
                    this.Application.BackgroundProcess("Exporting", delegate ()
                    {
                        // Without true classes the export is by course regardless of the checkbox;
                        // with them, the checkbox decides. For example, anyTrueClasses false and
                        // checkbox unticked still gives true.
                        bool byCourse = !this.anyTrueClasses || this.courseBased.Value;
                        List<MembershipTypeConfig> membershipTypes;
                        switch (this.exportOEFileType.Value)
                        {
                            case ExportOEFileType.Routegadget:
                                // Relay events use a separate Routegadget export, which takes no
                                // byCourse setting.
                                if (this.DataTableCacheGet.Event.IsRelay)
                                {
                                    csv = ImportExportOEFunctions.ExportRoutegadgetRelay(this.DataTableCacheGet.Event, true);
                                }
                                else
                                {
                                    // Routegadget and Winsplits share the Results flag and
                                    // byCourse, and differ only in the two boolean arguments on
                                    // either side of byCourse.
                                    csv = ImportExportOEFunctions.ExportOE(this.DataTableCacheGet.Event, CompetitiveFlags.Results, true, byCourse, true, false, null, false);
                                }
                                break;
                            case ExportOEFileType.Winsplits:
                                csv = ImportExportOEFunctions.ExportOE(this.DataTableCacheGet.Event, CompetitiveFlags.Results, false, byCourse, false, false, null, false);
                                break;
                            case ExportOEFileType.BritishOrienteeringRankings:
                                // Rankings use the Rankings flag, never export by course, pass
                                // only the British membership type, and pass the user's
                                // course-name swap choice.
                                csv = ImportExportOEFunctions.ExportOE(this.DataTableCacheGet.Event, CompetitiveFlags.Rankings, false, false, false, true, new MembershipTypeConfig[] { this.britishOrienteeringMembershipType }, this.ukolCourseNameSwap.Value);
                                break;
                            case ExportOEFileType.UKUrbanLeague:
                                // The British type is known to be non-null here because this
                                // destination is only listed when it exists.
                                membershipTypes = new List<MembershipTypeConfig>();
                                membershipTypes.Add(this.britishOrienteeringMembershipType);
                                if (this.scottishOrienteeringMembershipType != null)
                                {
                                    membershipTypes.Add(this.scottishOrienteeringMembershipType);
                                }
                                csv = ImportExportOEFunctions.ExportOE(this.DataTableCacheGet.Event, CompetitiveFlags.Results, false, false, false, false, membershipTypes.ToArray(), false);
                                break;
                            case ExportOEFileType.OEStandard:
                                csv = ImportExportOEFunctions.ExportOE(this.DataTableCacheGet.Event, CompetitiveFlags.Results, false, false, false, false, null, false);
                                break;
                            default:
                                // Any destination not handled above throws, and the error callback
                                // passed to BackgroundProcess logs it.
                                throw new System.NotSupportedException("Unknown file type: " + this.exportOEFileType.Value.ToString());
                        }
                    }, delegate
                    {
                        // The success message appears only after the save completes; a save
                        // failure is logged instead of propagating.
                        try
                        {
                            this.filename.Save(csv);
                            this.Application.ShowMessage("File exported.");
                        }
                        catch (System.Exception e)
                        {
                            this.Application.LogException(e);
                        }
                    }, this.Application.LogException);
                }, null);
            }
        }
    }
}

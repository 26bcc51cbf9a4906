/*
 * Builds a screen that exports the results of one course to an Excel file, in either ITRA or UTMB
 * layout, and is offered only when the event has the UTMB special results format turned on. When
 * the view opens it fills the membership and course lists from the current event. Configure shows
 * the membership list only for ITRA and runs both on open and on each format change. On save,
 * WriteFile validates and hands DoStuff to a background process. DoStuff builds a Columns layout
 * for the chosen format, writes a title row and then one row per competitor, and saves the sheet
 * to the chosen path.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.WinBase;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.MembershipTypeConfig;

namespace GaldaVio.SiTiming
{
    public class UtmbExportView: View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IWriteFileView
    {
        public UtmbExportView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        /// <summary>
        /// Creates the controls. The save button is bound to WinAction.WriteFile, which this view
        /// serves through IWriteFileView.
        /// </summary>
        protected override void DelayedBuild()
        {
            format = new DropDownList<Format>(this);
            format.Label = "Format";
            // PickFirstOnClear means a format is always selected, starting with the first enum
            // value, ITRA.
            format.BlankMode = DropDownListBlankMode.PickFirstOnClear;
            format.ChangeDelegate = ChangeFormat;
            format.SetDataDirect(Enum.GetValues(typeof(Format)).Cast<Format>().ToArray());

            membershipType = new DropDownList<MembershipTypeConfig>(this);
            membershipType.Label = "ITRA Membership ID";
            // The blank option lets the export run with no membership type; the ITRA ID column is
            // then left empty.
            membershipType.BlankMode = DropDownListBlankMode.AddBlankOption;
            membershipType.Required = false;

            course = new DropDownList<GaldaVio.SiTimingBase.Course>(this);
            course.Label = "Course";

            file = new TextBoxBrowseFile(this, false);
            file.Label = "File";
            file.SetFileExtension(new string[] { ".xlsx" });

            Button saveButton = new Button(this);
            saveButton.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "UTMB/ITRA Export";
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            // The base checks still apply; this adds a veto, so the view stays hidden unless the
            // combined event has the UTMB special results format set.
            if (!DataTableCacheGet.Event.CombinedEvent.GetSpecialResultsFormat(SpecialResultsFormats.UTMB))
                result = false;
            return result;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            Event evt = DataTableCacheGet.Event;

            List<DropDownList<MembershipTypeConfig>.DropDownListData> membershipTypeList = new List<DropDownList<MembershipTypeConfig>.DropDownListData>();
            foreach (MembershipTypeConfig membershipCfg in evt.CombinedEvent.MembershipTypes)
                membershipTypeList.Add(new DropDownList<MembershipTypeConfig>.DropDownListData(membershipCfg.Name, membershipCfg));
            membershipType.Data = membershipTypeList.ToArray();

            List<GaldaVio.WinBase.DropDownList<GaldaVio.SiTimingBase.Course>.DropDownListData> courses = new List<DropDownList<GaldaVio.SiTimingBase.Course>.DropDownListData>();
            foreach (GaldaVio.SiTimingBase.Course c in GaldaVio.SiTimingBase.Course.GetCoursesForEvent(evt))
                courses.Add(new DropDownList<GaldaVio.SiTimingBase.Course>.DropDownListData(c.Name, c));
            // Both branches give the same mode, so the first course is picked whenever the list is
            // cleared.
            course.BlankMode = (courses.Count == 1) ? GaldaVio.WinBase.DropDownListBlankMode.PickFirstOnClear : GaldaVio.WinBase.DropDownListBlankMode.PickFirstOnClear;
            course.Data = courses.ToArray();
            // With exactly one course there is nothing to choose: the list is hidden and the
            // picked first course is used.
            course.Visible = (courses.Count != 1);

            // Sets the membership list's visibility for the format already selected, since no
            // change event fires on open.
            Configure();
        }

        private void ChangeFormat()
        {
            Configure();
        }

        private void Configure()
        {
            // ValueSelected is tested before Value, so the list stays hidden while no format is
            // chosen.
            membershipType.Visible = format.ValueSelected && (format.Value == Format.ITRA);
        }

        public void WriteFile()
        {
            if (ValidateView())
            {
                // Only DoStuff runs in the background; Final and Application.LogException are
                // passed as its follow-up callbacks.
                Application.BackgroundProcess("Exporting", DoStuff, Final, Application.LogException);
            }
        }

        /// <summary>
        /// Reads the format, course, membership type and file path from the controls and writes the
        /// export.
        /// </summary>
        private void DoStuff()
        {
            Event evt = DataTableCacheGet.Event;
            Columns c = new Columns(format.Value);
            CSVPlus csv = new CSVPlus("RESULT", c.NumberColumns);

            // Titles holds the default heading for each column; the switch renames some of them
            // for the chosen format.
            string[] titles = c.Titles;
            switch (format.Value)
            {
                // Only ITRA needs these renames, and it is the only format whose Columns has an
                // ItraId.
                case Format.ITRA: titles[c.ItraId.Number] = "ITRA ID"; titles[c.BibNumber.Number] = "Bib no."; break;
                case Format.UTMB: titles[c.FamilyName.Number] = "Last Name"; break;
            }
            csv.AddLine((object[])titles);

            // Gets the results for the selected course, with null as the second argument.
            foreach (EntryEvent ee in EntryEvent.GetResults(course.Value, null).ReturnValue)
            {
                // An entry gives one row per competitor. An entry with three competitors gives
                // three rows that share ranking, time, nationality, city and team but have their
                // own name, gender, birth date, bib and membership number.
                for (int i = 0; i < ee.Entry.Competitors.Length; i++)
                {
                    CSVPlus.Cell[] line = new CSVPlus.Cell[c.NumberColumns];

                    // A ranked result gives its ordinal; otherwise a disqualified one gives DNF;
                    // any other case leaves the cell empty.
                    if (ee.Position != null && ee.Position.GotResult)
                        line[c.Ranking.Number] = new CSVPlus.Cell(ee.Position.PositionOrdinal);
                    else if (ee.Result.Disq)
                        line[c.Ranking.Number] = new CSVPlus.Cell("DNF");

                    // A disqualified result has no time, even when a total time is stored.
                    if (ee.Result.TotalTime != null && !ee.Result.Disq)
                        line[c.Time.Number] = new CSVPlus.Cell(ee.Result.TotalTime.Value, timeFormat: "[HH]:MM:SS");

                    // Name cells are filled only when the event's name style uses competitor
                    // names; otherwise they stay empty.
                    if (evt.CombinedEvent.NameStyleType.UseCompetitorNames)
                    {
                        line[c.FamilyName.Number] = new CSVPlus.Cell(ee.Entry.Competitors[i].ForenameSurname.Surname);
                        line[c.FirstName.Number] = new CSVPlus.Cell(ee.Entry.Competitors[i].ForenameSurname.Forename);
                    }

                    // Only Male and Female map to M and F; any other gender value leaves the cell
                    // empty.
                    if (ee.Entry.Competitors[i].Gender != null)
                        switch (ee.Entry.Competitors[i].Gender)
                        {
                            case Gender.Male: line[c.Gender.Number] = new CSVPlus.Cell("M"); break;
                            case Gender.Female: line[c.Gender.Number] = new CSVPlus.Cell("F"); break;
                        }

                    if (ee.Entry.Competitors[i].DateOfBirth.HasValue)
                        line[c.Birthdate.Number] = new CSVPlus.Cell(ee.Entry.Competitors[i].DateOfBirth.Value, timeFormat: "yyyy-mm-dd");

                    line[c.Nationality.Number] = new CSVPlus.Cell(ee.Entry.Country);

                    // The bib cell is filled only when bib numbers apply to the event.
                    if (evt.BibNumberApplies(true))
                        line[c.BibNumber.Number] = new CSVPlus.Cell(ee.Entry.Competitors[i].BibNumberForDisplay(true).Number);

                    // City is not a fixed field; it is read as the display form of the entry's
                    // manual custom field named "City".
                    line[c.City.Number] = new CSVPlus.Cell(ee.Entry.GetManualValueAsString(TimeFormatType.Display, ManualValuePrototype.CustomFieldName("City")));

                    if (evt.CombinedEvent.ClubType != null)
                        line[c.Team.Number] = new CSVPlus.Cell(ee.Entry.Club);

                    // The format check comes first because ItraId is null in the UTMB layout.
                    if (format.Value == Format.ITRA && membershipType.ValueSelected)
                        line[c.ItraId.Number] = new CSVPlus.Cell(ee.Entry.Competitors[i].GetMembershipNumber(membershipType.Value));

                    csv.AddLine(line);
                }
            }

            CSVPlus.SaveExcelFile(file.Value, new CSVPlus[] { csv });
        }

        private void Final()
        {
            Application.ShowMessage("File exported.");
        }

        /// <summary>
        /// Selects the column layout, the title renames and whether the ITRA ID column and
        /// membership list are used.
        /// </summary>
        private enum Format
        {
            ITRA,
            UTMB
        }

        private DropDownList<Format> format;
        private DropDownList<MembershipTypeConfig> membershipType;
        private DropDownList<GaldaVio.SiTimingBase.Course> course;
        private TextBoxBrowseFile file;

        /// <summary>
        /// Holds the column layout for one format. Both layouts have the same columns except
        /// ItraId, which only ITRA has, but they create them in a different order: ITRA puts Gender
        /// before Birthdate and ItraId before BibNumber, while UTMB puts Birthdate before Gender
        /// and City before BibNumber.
        /// </summary>
        private class Columns: ColumnsBase
        {
            public Columns(Format format): base(false)
            {
                switch (format)
                {
                    case Format.ITRA:
                        Ranking = new Column(columns);
                        Time = new Column(columns);
                        FamilyName = new Column(columns);
                        FirstName = new Column(columns);
                        Gender = new Column(columns);
                        Birthdate = new Column(columns);
                        Nationality = new Column(columns);
                        ItraId = new Column(columns);
                        BibNumber = new Column(columns);
                        City = new Column(columns);
                        Team = new Column(columns);
                        break;
                    case Format.UTMB:
                        Ranking = new Column(columns);
                        Time = new Column(columns);
                        FamilyName = new Column(columns);
                        FirstName = new Column(columns);
                        Birthdate = new Column(columns);
                        Gender = new Column(columns);
                        Nationality = new Column(columns);
                        City = new Column(columns);
                        BibNumber = new Column(columns);
                        Team = new Column(columns);
                        // Any use of ItraId must first check that the format is ITRA.
                        ItraId = null;
                        break;
                }
            }

            public Column Ranking { get; private set; }
            public Column Time { get; private set; }
            public Column FamilyName { get; private set; }
            public Column FirstName { get; private set; }
            public Column Gender { get; private set; }
            public Column Birthdate { get; private set; }
            public Column Nationality { get; private set; }
            public Column ItraId { get; private set; }
            public Column BibNumber { get; private set; }
            public Column City { get; private set; }
            public Column Team { get; private set; }
        }
    }
}

/*
 * Replaces the whole fixed club list with the contents of a two-column CSV of name and ID. Every
 * row is checked first, and each problem is recorded in a ProcessingResult instead of stopping the
 * run. The list is written only when no row had an error, so an import either fully succeeds or
 * changes nothing. The report is shown in the log window in every case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ClubTypeConfig;
using GaldaVio.Base;

namespace GaldaVio.SiTiming
{
    public class ImportClubTypeConfigClubsView : ClubTypeConfigClubViewBase, IReadFileView
    {
        private CsvControl filename;
        private LogWindowReportable report;

        public ImportClubTypeConfigClubsView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }
        
        protected override void DelayedBuild()
        {
            this.filename = new CsvControl(this, true);
            this.filename.Label = "Filename";

            Button button = new Button(this);
            button.SetAction(WinAction.ReadFile);

            this.report = new LogWindowReportable(this);
        }

        public override String GetName()
        {
            return "Import Clubs";
        }

        public void ReadFile()
        {
            if (this.ValidateView())
            {
                ProcessingResult result = new ProcessingResult(this.Application, this.GetName());
                CombinedEvent eventr = this.DataTableCacheGet.CombinedEvent;
                // Maps each accepted name to its ID and catches duplicate names using
                // CaseInsensitiveString's equality.
                Dictionary<CaseInsensitiveString, String> clubsLookup = new Dictionary<CaseInsensitiveString,string>();
                // IDs must match exactly to count as duplicates, and blank IDs are never tracked.
                List<String> ids = new List<string>();
                try
                {
                    foreach (CSV.Row line in this.filename.Read(2, false).Rows)
                    {
                        // Empty lines are skipped silently rather than reported.
                        if (!CSV.IsLineEmpty(line))
                        {
                            String nameString = line.Contents[0];
                            if (String.IsNullOrEmpty(nameString))
                            {
                                result.AddError("Club name cannot be blank.", line);
                            }
                            else
                            {
                                // Trims, applies caps lock and then checks the length, so " abc "
                                // becomes "ABC" with length 3 when caps lock is on.
                                nameString = nameString.Trim();
                                if (eventr.ClubType.CapsLock)
                                {
                                    nameString = nameString.ToUpper();
                                }
                                if (nameString.Length > eventr.ClubType.MaxLength)
                                {
                                    result.AddError("Club name longer than " + eventr.ClubType.MaxLength + ": " + nameString, line);
                                }
                                else
                                {
                                    CaseInsensitiveString name = new CaseInsensitiveString(nameString);
                                    if (clubsLookup.ContainsKey(name))
                                    {
                                        result.AddError("Duplicate club name: " + nameString, line);
                                    }
                                    else
                                    {
                                        String id = line.Contents[1];
                                        if (!String.IsNullOrEmpty(id))
                                        {
                                            if (ids.Contains(id))
                                            {
                                                result.AddError("Duplicate club ID: " + id, line);
                                            }
                                            else
                                            {
                                                ids.Add(id);
                                            }
                                        }
                                        // Still added when its ID was a duplicate. That error
                                        // already blocks the save, so checking of later rows goes
                                        // on.
                                        clubsLookup.Add(name, id);
                                    }
                                }
                            }
                        }
                    }
                    // A single error anywhere discards the whole file, so nothing is saved in
                    // part.
                    if (result.Errors.Length == 0)
                    {
                        List<Club> clubs = new List<Club>();
                        // Dictionary order does not matter here, because UpdateCombinedEvent sorts
                        // by name.
                        foreach (CaseInsensitiveString name in clubsLookup.Keys)
                        {
                            Club newClub = new Club();
                            newClub.Name = name.Value;
                            newClub.ID = clubsLookup[name];
                            clubs.Add(newClub);
                        }
                        this.UpdateCombinedEvent(clubs.ToArray());
                    }
                }
                catch (Exception ex)
                {
                    // Any exception thrown while reading or building the list is recorded in the
                    // report instead of being passed up.
                    result.AddError(ex);
                }
                this.report.ShowReport(result);
            }
        }
    }
}

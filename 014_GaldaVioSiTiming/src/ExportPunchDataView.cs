/*
 * Exports SI punches for the current event to a CSV file, either on demand or repeatedly on a
 * timer. DelayedBuild creates the filename box, three option checkboxes, a write controller and a
 * log window. The controller's Refresh hook runs WriteFiles, and its StartStop hook runs
 * StartStopTimer. WriteFiles reads the checkboxes while it gathers punches on a background
 * process, writes one row per punch and saves the file. Both the success and the failure callback
 * log a message and end the controller's asynchronous refresh, so the next write can start.
 */
using System;
using System.Collections.Generic;
using System.Web;
using GaldaVio.WinBase;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class ExportPunchDataView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        CsvControl filename;
        CheckBox includeDownloaded;
        CheckBox includeDeleted;
        CheckBox includeUnidentified;
        AutoRefreshController write;
        LogWindow log;

        public ExportPunchDataView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            filename = new CsvControl(this, false);
            filename.Label = "Filename";

            includeDownloaded = new CheckBox(this);
            includeDownloaded.Text = "Include downloaded punches?";

            includeDeleted = new CheckBox(this);
            includeDeleted.Text = "Include deleted punches?";

            includeUnidentified = new CheckBox(this);
            includeUnidentified.Text = "Include punches not attached to an identified Entry?";

            write = new AutoRefreshController(this, true, false);
            write.RefreshName = "Write Now";
            write.RefreshImage = "Write.gif";
            write.SetRange(15, 1, 60, 1);
            write.Refresh = WriteFiles;
            write.StartStop = StartStopTimer;

            log = new LogWindow(this, true);
        }

        public override string GetName()
        {
            return "Export Punch Data";
        }

        /// <summary>
        /// While the timer is running, closing the view asks a warning question; otherwise the base
        /// question is used.
        /// </summary>
        protected override string CloseViewQuestion
        {
            get
            { return write.Running ? "Leaving this screen will stop the export on timer.\r\n\r\nAre you sure?" : base.CloseViewQuestion; }
        }

        /// <summary>
        /// Locks the file name and options while the timer runs. The background write reads these
        /// controls on every pass, so a change mid-run would alter later exports.
        /// </summary>
        void StartStopTimer(bool running)
        {
            RedrawSmoothly(delegate
                {
                    filename.Enabled = !running;
                    includeDownloaded.Enabled = !running;
                    includeDeleted.Enabled = !running;
                    includeUnidentified.Enabled = !running;
                });
        }

        /// <summary>
        /// Both the header text and the cell positions come from this enum, so member order is
        /// column order. Reordering or inserting a member moves the output columns.
        /// </summary>
        enum PunchDataColumns
        {
            //simple columns
            CardNumber,
            SerialNumber,
            Code,
            Mode,
            PunchTime,
        }

        /// <summary>
        /// Returns true at once, while the export runs in the background. The two callbacks end the
        /// asynchronous refresh, on success or on an exception.
        /// </summary>
        bool WriteFiles(bool fromTimer)
        {
            Application.BackgroundProcess("Writing", delegate
                {
                    Event theEvent = DataTableCacheGet.Event;
                    //** find the punches **
                    List<PunchBase> punches = new List<PunchBase>();
                    // First gathers punches from cards attached to entries. A downloaded card
                    // contributes its combined punches, which already include non-download
                    // punches; otherwise only its non-download punches are unwrapped and added.
                    foreach (EntryEvent entry in EntryEvent.GetAllEntriesOnEventSiCardJoin(theEvent))
                    {
                        foreach (SiCard card in entry.SiCards)
                        {
                            if (includeDownloaded.Value)
                            {
                                punches.AddRange(card.PunchesCombined(includeDeleted.Value));    //** includes non-downloads **
                            }
                            else
                            {
                                foreach (SiCardNonDownloadPunch punch in card.PunchesNonDownload(includeDeleted.Value))
                                { punches.Add(punch.NonDownloadPunch); }
                            }
                        }
                    }
                    // Unattached punches are added only when that option is on. Unidentified
                    // downloads are included only when both this option and the downloaded option
                    // are on. For example, with downloaded off and unidentified on, only
                    // unidentified non-download punches are exported.
                    if (includeUnidentified.Value)
                    {
                        foreach (PunchBase punch in NonDownloadPunch.GetUnidentified(theEvent, includeDeleted.Value, true))
                        { punches.Add(punch); }
                        if (includeDownloaded.Value)
                        {
                            foreach (Download download in Download.GetUnidentified(theEvent, null, includeDeleted.Value))
                            {
                                foreach (DownloadPunch punch in download.AllPunchesAsPunch)
                                {
                                    // Deleted download punches are filtered here by status, unless
                                    // deleted punches were requested.
                                    if ((punch.PunchStatus != Base.PunchDataStatus.Deleted) || includeDeleted.Value)
                                    {
                                        punches.Add(punch);
                                    }
                                }
                            }
                        }
                    }

                    //** write the data **
                    PunchDataColumns[] columnEnums = (PunchDataColumns[])Enum.GetValues(typeof(PunchDataColumns));
                    CSV csv = new CSV(columnEnums.Length);
                    string[] header = csv.CreateLineTemplate();
                    for (int iHead = 0; iHead < columnEnums.Length; iHead++)
                    {
                        header[iHead] = columnEnums[iHead].ToString();
                    }
                    csv.AddLine(header);
                    foreach (PunchBase punch in punches)
                    {
                        // The row has one slot per enum member. Optional values that are null
                        // leave their slot null rather than filled.
                        string[] line = new string[Enum.GetValues(typeof(PunchDataColumns)).Length];
                        line[(int)PunchDataColumns.CardNumber] = punch.CardNumber.ToString();
                        if (punch.SerialNumber != null)
                        { line[(int)PunchDataColumns.SerialNumber] = punch.SerialNumber.Value.ToString(); }
                        if (punch.ControlCode != null)
                        { line[(int)PunchDataColumns.Code] = punch.ControlCode.Value.ToString(); }
                        if (punch.PunchStationMode != null)
                        { line[(int)PunchDataColumns.Mode] = punch.PunchStationMode.Value.ToString(); }
                        // The time of day is formatted through the event's display format, not
                        // with TimeSpan.ToString.
                        if (punch.CalculatedTimeOfDay != null)
                        { line[(int)PunchDataColumns.PunchTime] = theEvent.FormatTimespanTimeOfDay(TimeFormatType.Display, punch.CalculatedTimeOfDay.Value, true); }
                        csv.AddLine(line);
                    }
                    filename.Save(csv);
                }
            , delegate
            {
                log.LogMessage("Data exported.");
                write.EndAsyncronousRefresh();
            }, delegate(Exception e)
                {
                    Application.LogExceptionNonVocal(e);
                    log.LogMessage(Application.ExceptionMessage(e).Replace("\r\n", " "));
                    write.EndAsyncronousRefresh();
                });

            return true;
        }

    }
}

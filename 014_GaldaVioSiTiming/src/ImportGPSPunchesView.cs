/*
 * Reads a GPS track from a GPX file and turns each visit to a control master within a geofence
 * radius into a manual non-download punch. Each punch is recorded for the entry's only SI card.
 * The view shows only when the entry has exactly one card, and it resets the radius to 15 m each
 * time it opens. After confirmation, OutputReadFile parses the track and asks GPSControlVisit for
 * the visits. It then saves one punch per visit in its own transaction and tallies successes and
 * failures into a report shown in the log window.
 */
using System;
using System.IO;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.Data;
using GaldaVio.GPS;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ImportGPSPunchesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEntryEvent>, IReadFileView, ILicenceRestrictedView
    {
        private TextBoxBrowseFile file;
        private TextBoxDecimal geofenceRadius;

        private LogWindowReportable log;

        public ImportGPSPunchesView(SiTiming application, View parentView) : base(application, parentView, false) {}

        protected override void DelayedBuild()
        {
            file = new TextBoxBrowseFile(this, true);
            file.Label = "GPS File";
            file.SetFileExtension(".gpx");

            geofenceRadius = new TextBoxDecimal(this);
            geofenceRadius.Label = "Geofence Radius (m)";

            Button button = new Button(this);
            button.SetAction(WinAction.ReadFile);

            log = new LogWindowReportable(this);
        }

        public override string GetName() { return "Import GPS Punches"; }

        public LicenceDetails.Products LicenceProductRequired()
        {
            return LicenceDetails.Products.OMeTiming;
        }

        protected override bool CanShowView()
        {
            bool can = base.CanShowView();

            EntryEvent entryEvent = this.DataTableCacheGet.EntryEvent;

            // Punches are later attributed to SiCards[0], so an entry with zero cards or several
            // cards cannot show this view.
            if (entryEvent.SiCards.Length != 1) { can = false; }

            return can;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            // Runs on every open, so a radius typed during an earlier visit to the view is
            // replaced by 15 m.
            this.geofenceRadius.ValueAsDouble = 15.0;
        }

        public void ReadFile()
        {
            if(!this.ValidateView()) return;

            this.Application.ShowQuestion(
                "Import this GPS file and create manual non-download punches for each visit to a control master within the geofence?",
                OutputReadFile
            );
        }

        private void OutputReadFile()
        {
            RouteData route = null;

            // Try to read file
            try {
                using (FileStream fileStream = File.OpenRead(this.file.Value)) {
                    route = (new GPXReader()).ReadData(fileStream);
                }
            }
            catch (Exception e) {
                this.Application.LogException(e);
            }

            // Failed to load file
            if (route == null) return;

            ProcessingResultWithCount result = new ProcessingResultWithCount(
                this.Application,
                this.GetName(),
                new ProcessingResultWithCount.CountType[2] {
                    ProcessingResultWithCount.CountType.Success,
                    ProcessingResultWithCount.CountType.Fail
                }
            );

            ControlMaster[] controlMasters = this.DataTableCacheGet.EntryEvent.Event.ControlMasters;
            GenericTrackpoint[] trackpoints = route.Trackpoints;
            // The radius box value, in metres, is passed as the distance threshold to
            // GetControlVisits, along with every control master of the event and every trackpoint.
            double density = this.geofenceRadius.ValueAsDouble.Value;
            GPSControlVisit[] controlVisits = GPSControlVisit.GetControlVisits(
                controlMasters,
                trackpoints,
                density
            );
            foreach (GPSControlVisit controlVisit in controlVisits) {
                // Visits are expected to refer to control masters, since the stations and
                // published code come from that type.
                ControlMaster controlMaster = (controlVisit.Control as ControlMaster);

                // A punch needs a control code and a station mode, both taken from the master's
                // first station. A master without stations is therefore counted as a failure and
                // skipped, and the loop moves on to the next visit.
                if (controlMaster.Stations.Length == 0) {
                    result.AddError("Cannot create a punch at a control with no station information! " + controlMaster.PublishedCode);
                    result.AddProcessed(ProcessingResultWithCount.CountType.Fail);
                    continue;
                }

                /// Save all non-download punches
                this.Application.Database.RunTransaction(
                    delegate(DataTransaction transaction)
                    {
                        SiCard siCard = this.DataTableCacheGet.EntryEvent.SiCards[0];

                        PunchData punchData = new PunchData(
                            siCard.CardNumber,
                            new PunchDateTime(controlVisit.TimeOfVisitLocalTime.TimeOfDay, new Date(controlVisit.TimeOfVisitLocalTime)),
                            controlMaster.Stations[0].ControlCode,
                            controlMaster.Stations[0].StationMode
                        );

                        // The punch is marked OK explicitly before it is saved.
                        punchData.PunchStatus = PunchDataStatus.OK;

                        NonDownloadPunch nonDownloadPunch = new NonDownloadPunch(this.DataTableCacheGet.EntryEvent.Event, punchData);
                        nonDownloadPunch.Save(transaction);

                        // The link record joining the card to the new punch is saved in the same
                        // transaction as the punch itself.
                        new SiCardNonDownloadPunch(siCard, nonDownloadPunch).Save(transaction);
                    },
                    delegate
                    { result.AddProcessed(ProcessingResultWithCount.CountType.Success); },
                    delegate(Exception exception)
                    {
                        result.AddError(exception);
                        result.AddProcessed(ProcessingResultWithCount.CountType.Fail);
                    }
                );
            }

            // Shows the collected counts and error messages once every visit has been processed.
            this.log.ShowReport(result);
        }
    }
}

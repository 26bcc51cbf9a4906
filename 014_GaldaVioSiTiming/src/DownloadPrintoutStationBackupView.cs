/*
 * Reads a printout station backup XML file and passes its downloads to a DownloadControl, which
 * attributes them to one control master of the current event. ReadFile starts a non-interactive
 * read on the download control and validates the view. It then reads the printout time and the
 * array of downloads from the file. The control master is found through the RDO punch in the first
 * download and its station config course. The view is only offered when the event has downloads
 * and some control master RDO status, because a file can't be processed without a control master.
 */
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using SiData = GaldaVio.Base.SiData;
using System;
using System.IO;

namespace GaldaVio.SiTiming
{
    public class DownloadPrintoutStationBackupView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, IReadFileView, IEventInProgressView
    {
        /// <summary>
        /// Built in the constructor, before DelayedBuild, because DelayedBuild asks it for its
        /// connection controls; NotPresent is the participant interaction it processes downloads
        /// with.
        /// </summary>
        private DownloadControl downloadControl;

        // Controls
        private TextBoxBrowseFile filename;

        public DownloadPrintoutStationBackupView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            downloadControl = new DownloadControl(this, ParticipantInteraction.NotPresent);
        }

        protected override void DelayedBuild()
        {
            filename = new TextBoxBrowseFile(this, true);
            filename.Label = "File";
            filename.SetFileExtension(".xml");
            // The connection controls returned here are not kept, since this view never enables or
            // disables them itself.
            downloadControl.CreateControlsConnect();
            Button read = new Button(this);
            read.SetAction(WinAction.ReadFile);
            downloadControl.CreateOtherControls(null);
        }

        protected override bool CanShowView()
        {
            bool canShow = base.CanShowView();
            Event eventNow = DataTableCacheGet.Event;

            // this MUST be controlmasters
            if (eventNow.NumberDownloads == NumberDownloads.Zero ||
                eventNow.GetControlMasterRdoStatus() == ControlMasterRdoStatus.None)
            {
                canShow = false;
            }

            return canShow;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            downloadControl.OpenViewShowData();
        }

        protected override void OpenViewFromChildShowData()
        {
            base.OpenViewFromChildShowData();

            downloadControl.OpenViewFromChildShowData();
        }

        public override string GetName()
        {
            return "Process Printout Station Backup";
        }

        /// <summary>
        /// Any failure after validation ends the read without processing anything: a file that
        /// can't be read only logs, and a missing RDO punch or control master shows an error first.
        /// </summary>
        public void ReadFile()
        {
            // get connection
            downloadControl.StartNonInteractiveRead();

            if (ValidateView())
            {
                // get the data
                PunchDateTime printoutDateTime = null;
                SiData.XDownloadData[] data = null;

                // If reading or deserialising throws, the exception is only logged and data stays
                // null, so the check below skips processing and no error is shown.
                try
                {
                    using (TextReader reader = new StreamReader(filename.Value))
                    {
                        SiData.XDownloadData.DeserialisePrintoutStationBackup(reader, ref printoutDateTime, ref data);
                    }
                }
                catch (Exception e)
                {
                    Application.LogException(e);
                }

                // has data?
                if (data != null && data.Length > 0)
                {
                    // find RDO
                    IPunchData rdoPunch = null;
                    // Only the first download is searched, and the first RDO punch found there,
                    // whatever its status, decides the control master used for every download in
                    // the file.
                    foreach (IPunchData punch in data[0].AllPunches)
                        if (PunchDataHelper.IsRDOPunch(punch))
                        {
                            rdoPunch = punch;
                            break;
                        }
                    if (rdoPunch == null)
                    {
                        Application.ShowError("Cannot find RDO punch on download, cannot continue.");
                        return;
                    }

                    // control master from station config/course
                    StationConfigCourse stationConfigCourse = PunchDataHelper.GetStationConfigCourse(rdoPunch);
                    ControlMaster control = DataTableCacheGet.Event.GetControlMasterForStation(stationConfigCourse);
                    if (control == null)
                    {
                        Application.ShowError("Cannot find Control Master for " + stationConfigCourse.ToString(true, false) + " contained in this file.");
                        return;
                    }

                    // process the download
                    downloadControl.ProcessDownloads(printoutDateTime, data, control);
                }
            }
        }
    }
}

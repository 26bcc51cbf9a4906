/*
 * Writes one zip backup for each combined event in the database into a chosen directory, then
 * shows a completion message. Each file name is built from the first date that Event.DateRange
 * returns for the combined event's events and from the combined event's name made safe for a file
 * name. Each file holds one serialised replication record tagged with the application version.
 */
using System;
using GaldaVio.Base;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class BackupAllEventsView : View<SiTiming, SiTimingDatabase, DataTableCacheGetSingleton>, IWriteFileView
    {
        TextBoxBrowseDirectory directory;
        Button writeButton;

        public BackupAllEventsView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            directory = new TextBoxBrowseDirectory(this);
            directory.Label = "Directory";

            writeButton = new Button(this);
            writeButton.SetAction(WinAction.WriteFile);
        }

        public override string GetName()
        {
            return "Backup All Events";
        }
        
        void IWriteFileView.WriteFile()
        {
            CombinedEvent[] combinedEvents = SiTimingBase.CombinedEvent.GetAllFast(Application.Database);
            for (int combinedEventPtr = 0; combinedEventPtr < combinedEvents.Length; combinedEventPtr++)
            {
                Constants.Date[] dates = Event.DateRange(combinedEvents[combinedEventPtr].Events);
                // A combined event whose events give no dates is skipped and gets no file.
                if (dates.Length > 0)
                {
                    string fileName = directory.Value + System.IO.Path.DirectorySeparatorChar + dates[0].ToString("yyyy-MM-dd") + " " + CommonFunctions.MakeFilenameNoExtension(combinedEvents[combinedEventPtr].Name, false) + ".zip";
                    XmlSerialisationHelper.WriteTextFileWhichMightBeZipped(fileName, ".xml", textWriter =>
                    {
                        Data.ReplicationHelper.SerialiseRecords(textWriter, Application.Version.ToString(), new Data.Replication.ReplicationRecord[] { combinedEvents[combinedEventPtr].Backup() });
                    });
                }
                // Clearing the array slot drops this loop's reference to the combined event once
                // it has been written.
                combinedEvents[combinedEventPtr] = null;
            }
            WriteFileComplete();
        }
        
        private void WriteFileComplete()
        {
            Application.ShowMessage("Backup complete.");
        }

    }
    
}

/*
 * Backs up the current event or combined event through the shared backup base, either to a file or
 * to an online results service, and can include other combined events from the same series. The
 * series list is built when the view opens, and the ticked entries are added to the tables that
 * get backed up. Online loading needs a results licence and sends the licence's club and key
 * together with a replacement flag. When isCombinedEventView is false, the view is offered only if
 * the current combined event is a single event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.Data.Replication;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class BackupCombinedEventView : BackupViewBase<SiTiming, SiTimingDatabase, DataTableCacheGetCombinedEvent>
    {
        /// <summary>
        /// False hides the view unless the current combined event is a single event.
        /// </summary>
        bool isCombinedEventView;
        /// <summary>
        /// Read-only display of the combined event's ID; it is shown only for online loading.
        /// </summary>
        TextBoxText combinedEventId;
        CheckBox replacement;
        CheckBoxList<CombinedEvent> series;

        public BackupCombinedEventView(SiTiming application, View parentView, bool isCombinedEventView) : base(application, parentView)
        {
            this.isCombinedEventView = isCombinedEventView;
        }

        protected override void CreateExtraControls()
        {
            base.CreateExtraControls();

            combinedEventId = new TextBoxText(this);
            combinedEventId.Label = "Event ID";
            combinedEventId.Enabled = false;

            replacement = new CheckBox(this);
            replacement.Text = "This event already exists online and I want to replace it";

            series = new CheckBoxList<CombinedEvent>(this, CheckBoxListStyle.Vertical);
            series.Label = "Include other events in series";
        }
        
        protected override bool CanShowView()
        {
            bool ret = base.CanShowView();

            if (!isCombinedEventView && !DataTableCacheGet.CombinedEvent.IsSingleEvent) { ret = false; }

            return ret;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();

            CombinedEvent ce = DataTableCacheGet.CombinedEvent;
            combinedEventId.Value = ce.ID.ToString();

            // Collects each other combined event that shares a series with any of this one's
            // events, adding each only once. Events with no series name are skipped, and the
            // current combined event is never added.
            List<CombinedEvent> combinedEvents = new List<CombinedEvent>();
            foreach (Event e in ce.Events)
            {
                if (!String.IsNullOrEmpty(e.SeriesName))
                {
                    foreach (Event o in CombinedEvent.GetSeries(e))
                    {
                        if (o.CombinedEvent != ce && !combinedEvents.Contains(o.CombinedEvent))
                        {
                            combinedEvents.Add(o.CombinedEvent);
                        }
                    }
                }
            }
            {
                // Every series entry starts unticked. The list is hidden when it has no entries,
                // and a hidden list also stops BackupItems from adding anything from it.
                List<CheckBoxList<CombinedEvent>.CheckBoxListData> data = new List<CheckBoxList<CombinedEvent>.CheckBoxListData>();
                foreach (CombinedEvent o in combinedEvents)
                {
                    data.Add(new CheckBoxList<CombinedEvent>.CheckBoxListData(o.Name, o, false));
                }
                series.Data = data.ToArray();
                series.Visible = combinedEvents.Count > 0;
            }
        }

        protected override void EnableControls(bool running)
        {
            base.EnableControls(running);
            
            // Both are locked while a backup runs, so the choice cannot change partway through.
            replacement.Enabled = !running;
            series.Enabled = !running;
        }

        protected override string BackupItemName
        {
            get
            {
                if (DataTableCacheGet.CombinedEvent.IsSingleEvent)
                {
                    return "Event";
                }
                else
                {
                    return "Combined Event";
                }
            }
        }

        protected override bool LoadOnlineAllowed
        {
            get { return Application.Database.ActiveLicence.LicenceDetails.LicensedProduct(LicenceDetails.Products.Results); }
        }

        protected override void Configure()
        {
            base.Configure();

            // The ID and the replacement box matter only to the online upload, so they are hidden
            // for file backups.
            combinedEventId.Visible = IsLoadOnline;
            replacement.Visible = IsLoadOnline;
        }

        protected override DataTable[] BackupItems
        {
            get
            {
                List<DataTable> dataTables = new List<DataTable>();

                // The cache is refreshed first, so the backup takes the current combined event
                // rather than the copy loaded when the view opened.
                DataTableCacheRefresh();
                dataTables.Add(DataTableCacheGet.CombinedEvent);

                if (series.Visible)
                {
                    dataTables.AddRange(series.Value);
                }

                return dataTables.ToArray();
            }
        }

        protected override string DefaultServiceURL
        {
            get { return "https://results.timing.example/home/backupload.service"; }
        }

        protected override System.Collections.Specialized.NameValueCollection GetWebServiceParameters()
        {
            System.Collections.Specialized.NameValueCollection ret = base.GetWebServiceParameters();
            ret.Add("club", Application.Database.ActiveLicence.LicenceDetails.Club);
            ret.Add("key", Application.Database.ActiveLicence.LicenceDetails.Key);
            // The service receives the flag as the text on or off.
            ret.Add("replacement", replacement.Value ? "on" : "off");
            return ret;
        }

        protected override void SuccessfulLoadOnline()
        {
            base.SuccessfulLoadOnline();

            // After one successful upload the event exists online, so the box is ticked and any
            // further upload replaces it.
            if (!replacement.Value)
            {
                replacement.Value = true;
            }
        }
    }
}

/*
 * Edits the event's start time allocator config as raw XML. The editor is given the
 * StartTimeAllocatorConfig.xsd schema name. On open it loads the event's
 * StartTimeAllocatorConfigRaw text, and Save writes the edited text back inside a transaction and
 * then closes. Two sample files are added to the view's actions, and the view is only offered when
 * the event uses allocated start times.
 */
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
    public partial class StartTimeAllocatorConfigRawView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
    {
        XmlEditor<SiTimingBase.StartTimeAllocatorConfig.StartTimeAllocatorConfig> config;

        public StartTimeAllocatorConfigRawView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }


        protected override void DelayedBuild()
        {
            config = new XmlEditor<SiTimingBase.StartTimeAllocatorConfig.StartTimeAllocatorConfig>(this, "StartTimeAllocatorConfig.xsd");
            config.Text = "Config";
        }


        protected override Action[] Actions
        {
            get
            {
                // Keeps the base actions and appends the simple and complex sample files after
                // them.
                return new System.Collections.Generic.List<Action>(base.Actions)
                    {
                        Application.ShowSampleFile("StartTimeAllocatorConfig.xml", "Simple Example"),
                        Application.ShowSampleFile("StartTimeAllocatorComplexExample.xml", "Complex Example")
                    }.ToArray();
            }
        }


        public override string GetName()
        {
            return "Start Time Allocator Config XML";
        }


        protected override bool CanShowView()
        {
            bool showView = base.CanShowView();

            if (!DataTableCacheGet.Event.UseAllocatedStartTimes)
                showView = false;

            return showView;
        }


        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            config.Value = DataTableCacheGet.Event.StartTimeAllocatorConfigRaw;
        }


        public void Save()
        {
            // Overload resolution passes the private Save(DataTransaction) below as the
            // transaction body.
            RunTransactionShowErrorOrClose(Save);
        }

        private void Save(DataTransaction transaction)
        {
            Event eventToSave = DataTableCacheGet.Event;
            eventToSave.StartTimeAllocatorConfigRaw = config.Value;
            eventToSave.Save(transaction, false, false);
        }
    }
}

using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Writes the live result list in the IOF XML form the Emma commentary client reads, for every
    /// class of the event, once or on the timer of the XML export screen.
    /// </summary>
    public abstract class EmmaClientExportViewBase : IofXmlExportViewBase
    {
        private readonly bool relay;

        protected EmmaClientExportViewBase(SiTiming application, View parentView, bool relay)
            : base(application, parentView, false)
        {
            this.relay = relay;
        }

        protected override void BuildExtraControls()
        {
            // Every class is exported, so there is nothing to choose.
        }

        protected override bool CanShowView()
        {
            bool canShowView = base.CanShowView();
            Event theEvent = DataTableCacheGet.Event;
            if (theEvent.IsRelay != this.relay || !IofXmlImportExport.CanShowIofXmlView(theEvent.CombinedEvent))
            {
                canShowView = false;
            }
            return canShowView;
        }

        protected override IofXmlImportExport.XmlWithProcessingResult Export(IofXmlImportExport.Version version, bool includeCombinedEventDetails)
        {
            Event theEvent = DataTableCacheGet.Event;
            ICourseClass[] courseClasses = this.relay ? null : Class.GetClassesForEvent(theEvent);
            RelayClass[] relayClasses = this.relay ? RelayClass.GetClassesForEvent(theEvent) : null;
            return IofXmlImportExport.ExportResultList(Application, theEvent, version, theEvent.CombinedEvent.MembershipTypes,
                CompetitiveFlags.Results, courseClasses, relayClasses, false, false, includeCombinedEventDetails, true);
        }
    }

    public class EmmaClientExportViewIndividual : EmmaClientExportViewBase
    {
        public EmmaClientExportViewIndividual(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override string ExportName
        {
            get { return "Emma Client"; }
        }
    }

    public class EmmaClientExportViewRelay : EmmaClientExportViewBase
    {
        public EmmaClientExportViewRelay(SiTiming application, View parentView)
            : base(application, parentView, true)
        {
        }

        protected override string ExportName
        {
            get { return "Emma Client Relay"; }
        }
    }
}

#region GENERATED - DO NOT MODIFY
using System;

using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public partial class StartTimesView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        public StartTimesView(SiTiming application, View parentView) : base(application, parentView, false)
        {
            // View Start Times view
            this.AddToNavigationPanel(new ViewStartTimesView(application, this));
            this.AddToNavigationPanel(new StartTimeAllocatorConfigView(application, this));
            // Allocate Start times 
            this.AddToNavigationPanel(new StartTimeAllocatorView(application, this, false));
            // Validate Start times 
            this.AddToNavigationPanel(new StartTimeAllocatorView(application, this, true));
            // Start Time Validated 
            this.AddToNavigationPanel(new ViewStartTimesValidatedView(application, this));
            this.AddToNavigationPanel(new PrintStartTimesValidatedView(application, this));
            // Import Allocated Start Times
            this.AddToNavigationPanel(new ImportAllocatedStartTimesView(application, this));
            this.AddToNavigationPanel(new CombinedEventStartCalculatorConfigView(application, this));
            this.AddToNavigationPanel(new CombinedEventStartCalculatorView(application, this));
            this.AddToNavigationPanel(new IofXmlExportStartListView(application, this, false));
            // Export times matrix 
            this.AddToNavigationPanel(new ExportStartTimeMatrixView(application, this));
            this.AddToNavigationPanel(new PrintStartListView(application, this));
            this.AddToNavigationPanel(new AdjustStartTimesView(application, this));
            this.AddToNavigationPanel(new IofXmlExportStartListView(application, this, true));
            // Combined Event Start Matrix 
            this.AddToNavigationPanel(new CombinedEventStartMatrixView(application, this));
            // Set Start Time Delay for allocated entries
            this.AddToNavigationPanel(new StartTimeDelayAllocatedView(application, this));
        }

        protected override void DelayedBuild()
        {

        }

        public override String GetName()
        {
            return "Start Times";
        }

        protected override bool CanShowView()
        {
            bool canShowView = base.CanShowView();
            Event evt = this.DataTableCacheGet.Event;

            if (!evt.IsRelay && !evt.UseAllocatedStartTimes && !evt.StartListApplies)
            {
                canShowView = false;
            }

            return canShowView;
        }

    }
}
#endregion

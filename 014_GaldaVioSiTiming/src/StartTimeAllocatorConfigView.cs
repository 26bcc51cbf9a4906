/*
 * Parent navigation view for the start time allocator config, with the raw XML and simple editors
 * as child views. It shows only a big label saying whether raw config text is stored. Like its
 * children, it is offered only when the event uses allocated start times.
 */
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
    public class StartTimeAllocatorConfigView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>
    {
        DataLabel configSetLabel;

        public StartTimeAllocatorConfigView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
            // The child editors are registered at construction, before the view is first built.
            AddToNavigationPanel(new StartTimeAllocatorConfigRawView(application, this));
            AddToNavigationPanel(new StartTimeAllocatorConfigSimpleView(application, this));
        }


        protected override void DelayedBuild()
        {
            configSetLabel = new DataLabel(this);
            configSetLabel.SetFont(Label.FontType.Big);
        }


        public override string GetName()
        {
            return "Start Time Allocator Config";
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

            // "Set" means the raw config string is non-empty.
            configSetLabel.Text = string.IsNullOrEmpty(DataTableCacheGet.Event.StartTimeAllocatorConfigRaw) ? "Config NOT set." : "Config set.";
        }


        /// <summary>
        /// True makes the data show again when returning from a child, so the label reflects a
        /// config just saved there.
        /// </summary>
        protected override bool OpenViewFromChildReshowData
        {
            get { return true; }
        }
    }
}

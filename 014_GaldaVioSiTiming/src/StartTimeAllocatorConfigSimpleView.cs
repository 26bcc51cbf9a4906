/*
 * Builds a start time allocator config holding a single range from a first time to a last time.
 * Saving replaces the event's whole config with a new object that has exactly one StartTimeRange.
 * If raw config text already exists, a confirmation question is added before the save. The view is
 * only offered when the event uses allocated start times.
 */
using System.Collections.Generic;
using GaldaVio.WinBase;
using GaldaVio.SiTimingBase;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
    public partial class StartTimeAllocatorConfigSimpleView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
    {
        TextBoxTime firstTime;
        TextBoxTime lastTime;

        public StartTimeAllocatorConfigSimpleView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }


        protected override void DelayedBuild()
        {
            firstTime = new TextBoxTime(this);
            firstTime.Label = "First Time";

            lastTime = new TextBoxTime(this);
            lastTime.Label = "Last Time";
        }


        public override string GetName()
        {
            return "Start Time Allocator Config Simple";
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

            // Both boxes use the event's display time-of-day format, so the times are read in the
            // same form shown elsewhere.
            firstTime.TimeFormat = DataTableCacheGet.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
            lastTime.TimeFormat = DataTableCacheGet.Event.CombinedEvent.TimeFormatTimeOfDay(TimeFormatType.Display);
        }


        public override MultipleQuestion[] SaveQuestions
        {
            get 
            {
                List<MultipleQuestion> questions = new List<MultipleQuestion>(base.SaveQuestions);

                // Asks before overwriting only when raw config text is already stored. An empty or
                // null string needs no confirmation.
                if (!string.IsNullOrEmpty(DataTableCacheGet.Event.StartTimeAllocatorConfigRaw))
                    questions.Add(new MultipleQuestion("This will overwrite your existing config? Continue?", true, null, null));

                return questions.ToArray();
            }
        }


        public void Save()
        {
            RunTransactionShowErrorOrClose(Save);
        }

        private void Save(DataTransaction transaction)
        {
            Event eventToSave = DataTableCacheGet.Event;

            // A fresh config object is built, so any existing rules are dropped, not merged.
            eventToSave.StartTimeAllocatorConfig = new GaldaVio.SiTimingBase.StartTimeAllocatorConfig.StartTimeAllocatorConfig();
            eventToSave.StartTimeAllocatorConfig.AllocationRules = new GaldaVio.SiTimingBase.StartTimeAllocatorConfig.AllocationRules();
            eventToSave.StartTimeAllocatorConfig.AllocationRules.StartTimeRange = new GaldaVio.SiTimingBase.StartTimeAllocatorConfig.StartTimeRange[1];
            eventToSave.StartTimeAllocatorConfig.AllocationRules.StartTimeRange[0] = new GaldaVio.SiTimingBase.StartTimeAllocatorConfig.StartTimeRange();
            // The nullable values of the time boxes are unwrapped to fill the one range.
            eventToSave.StartTimeAllocatorConfig.AllocationRules.StartTimeRange[0].FirstTime = firstTime.Value.Value;
            eventToSave.StartTimeAllocatorConfig.AllocationRules.StartTimeRange[0].LastTime = lastTime.Value.Value;

            eventToSave.Save(transaction, false, false);
        }
    }
}

/*
 * Modify view opened from one entry event. When a save deletes that same entry event, it calls
 * EntryEventDeleted on the data cache.
 */
using GaldaVio.SiTimingBase;

namespace GaldaVio.SiTiming
{
    public class ModifyCombinedEventEntryFromEntryEventView : ModifyCombinedEventEntryViewBase<DataTableCacheGetEntryEvent>
    {
        // CONSTRUCTOR

        public ModifyCombinedEventEntryFromEntryEventView(SiTiming application, GaldaVio.WinBase.View parentView) : base(application, parentView)
        {
        }

        protected override void DeletedEntryEvent(EntryEvent entryEvent)
        {
            if (entryEvent == DataTableCacheGet.EntryEvent) // if this is the one the view is opened on
            {
                DataTableCacheGet.EntryEventDeleted();
            }
        }
    }
}

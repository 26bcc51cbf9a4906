namespace GaldaVio.SiTiming
{
    public class ModifyCombinedEventEntryView : ModifyCombinedEventEntryViewBase<DataTableCacheGetEventAndEntry>
    {
        // CONSTRUCTOR

        public ModifyCombinedEventEntryView(SiTiming application, GaldaVio.WinBase.View parentView) : base(application, parentView)
        {
        }

        /// <summary>
        /// Nothing to do because this data table comes from the cache and the deletion does not
        /// affect it.
        /// </summary>
        protected override void DeletedEntryEvent(GaldaVio.SiTimingBase.EntryEvent entryEvent)
        {
            // nothing becuase this datatable is from cache and so not relevant
        }
    }
}

/*
 * Edits the combined event's category type config as raw XML. The base view loads CurrentRawConfig
 * into the editor and validates it. Save writes NewConfig, the deserialised editor text or null
 * when the editor is empty, to the combined event in one transaction.
 */
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ModifyCategoryTypeConfigRawView : ModifyCategoryTypeConfigRawViewBase<DataTableCacheGetCombinedEvent>, ISaveView
    {
        /// <summary>
        /// The 6 is the category field size used when the base view validates the XML.
        /// </summary>
        public ModifyCategoryTypeConfigRawView(SiTiming application, View parentView) : base(application, parentView, 6)
        {
        }

        public override string GetName()
        {
            return "Category Type XML";
        }

        protected override string CurrentRawConfig
        {
            get { return DataTableCacheGet.CombinedEvent.CategoryTypeConfigRaw; }
        }

        public void Save()
        {
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                CombinedEvent combinedEvent = DataTableCacheGet.CombinedEvent;
                combinedEvent.CategoryTypeConfig = NewConfig;
                combinedEvent.Save(transaction);
            });
        }
    }
}

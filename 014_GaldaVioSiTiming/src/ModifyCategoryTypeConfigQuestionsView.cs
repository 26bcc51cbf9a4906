/*
 * Saves a category type configuration, built from the question form of the base view, into the
 * combined event. The base view turns the form answers into NewCategoryTypeConfig. SaveQuestions
 * adds an overwrite warning when the combined event already holds a raw config. Save writes the
 * new config and saves the combined event inside a single transaction run by
 * RunTransactionShowErrorOrClose.
 */
using System.Collections.Generic;
using GaldaVio.Data;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public class ModifyCategoryTypeConfigQuestionsView : ModifyCategoryTypeConfigQuestionsViewBase<DataTableCacheGetCombinedEvent>, ISaveView
    {
        /// <summary>
        /// The 6 is the category field size that the base view hands to
        /// CategoryType.GetCategoryType during validation.
        /// </summary>
        public ModifyCategoryTypeConfigQuestionsView(SiTiming application, View parentView) : base(application, parentView, 6)
        {
        }

        public override string GetName()
        {
            return "Category Type Questions";
        }

        public override MultipleQuestion[] SaveQuestions
        {
            get
            {
                List<MultipleQuestion> l = new List<MultipleQuestion>(base.SaveQuestions);
                // A non-empty raw config means a configuration is already saved, so one extra
                // confirmation is added after the base questions; with none saved, the base list
                // is returned unchanged.
                if (!string.IsNullOrEmpty(DataTableCacheGet.CombinedEvent.CategoryTypeConfigRaw))
                {
                    l.Add(new MultipleQuestion("This will overwrite your existing config? Continue?", true));
                }
                return l.ToArray();
            }
        }


        public void Save()
        {
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                CombinedEvent combinedEvent = DataTableCacheGet.CombinedEvent;
                // NewCategoryTypeConfig is rebuilt from the current control values on each read,
                // and the base ExtraValidation fails when it is null.
                combinedEvent.CategoryTypeConfig = NewCategoryTypeConfig;
                combinedEvent.Save(transaction);
            });
        }
    }
}

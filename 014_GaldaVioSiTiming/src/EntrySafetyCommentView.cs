/*
 * Edits the safety comment of the entry event held in the data cache. When opened, it copies the
 * stored comment into a single optional text box of up to 200 characters. Save writes the box's
 * value back onto the entry event and saves it within a transaction. The view's title switches
 * between adding and modifying according to whether a comment is already stored.
 */
using GaldaVio.Base;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Windows.Forms;
using View = GaldaVio.WinBase.View;

namespace GaldaVio.SiTiming
{
    public class EntrySafetyCommentView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEntryEvent>,
                                          ISaveView
    {
        #region Private Fields

        private TextBoxText safetyComment;

        #endregion

        #region Public Methods

        public EntrySafetyCommentView(SiTiming application, View parentView)
            : base(application, parentView)
        {
        }

        #endregion

        #region Private Methods

        protected override void DelayedBuild()
        {
            safetyComment = new TextBoxText(this);
            safetyComment.Length = 200;
            // An empty comment is accepted.
            safetyComment.Required = false;
        }

        public override string GetName()
        {
            // Null and empty both count as no comment and give the Add title.
            if (string.IsNullOrEmpty(DataTableCacheGet.EntryEvent.SafetyComment))
            {
                return "Add Safety Comment";
            }
            return "Modify Safety Comment";
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            safetyComment.Value = DataTableCacheGet.EntryEvent.SafetyComment;
        }

        public void Save()
        {
            RunTransactionShowErrorOrClose(saveView);
        }

        void saveView(DataTransaction transaction)
        {
            EntryEvent entryEvent = DataTableCacheGet.EntryEvent;
            entryEvent.SafetyComment = safetyComment.Value;
            entryEvent.Save(transaction);
        }

        #endregion
    }
}

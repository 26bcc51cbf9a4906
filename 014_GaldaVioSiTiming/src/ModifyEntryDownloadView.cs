/*
 * Edits the existing entry that a card download was matched to, showing the entry and its entry
 * event. A status line says whether the course and class came from an automatic match, are
 * missing, or are already set. The result preview uses the stored entry event, but only when it
 * can calculate a result. Saving updates the entry and entry event together with the download in
 * one transaction.
 */
using GaldaVio.Base;
using GaldaVio.Constants;
using static GaldaVio.Data.Database;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;
using System.Collections.Generic;
using System.Linq;
using System.Drawing;
using GaldaVio.Data;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// View that allows you to modify an Entry using download.
    /// </summary>
    public class ModifyEntryDownloadView : EntryViewDownloadBase<DataTableCacheGetDownloadAndEntryEvent>, ISaveView
    {
        /// <summary>
        /// Initialises a new instance of the ModifyEntryDownloadView class.
        /// </summary>
        public ModifyEntryDownloadView(SiTiming application, View parentView, DownloadControl.GetInterimResultSettingsDelegate getInterimResultSettingsDelegate = null, IAborter aborter = null)
            : base(application, parentView, getInterimResultSettingsDelegate, aborter)
        {
        }

        /// <summary>
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // Runs after the base open, which may already have applied a matched course and class.
            ShowData(DataTableCacheGet.EntryEvent.Entry, DataTableCacheGet.EntryEvent);
            // Three cases: a class from SetCourseAndClassMatched gives the red accept message, no
            // class on the entry event gives the red select message, and otherwise the message is
            // green.
            if (classToSet != null)
            {
                downloadStatus.SetText("Download saved to this existing entry. Course/Class set by AutoDownload course match - save to accept.", Color.Red);
            }
            else if (DataTableCacheGet.EntryEvent.Class == null)
            {
                downloadStatus.SetText("Download saved to this existing entry. You should select a Course/Class.", Color.Red);
            }
            else
            {
                downloadStatus.SetText("Download saved to this existing entry. Modify the details on screen if required.", Color.Green);
            }
            // When the entry event has a class, its course and class are set after the base open,
            // so they replace any matched values in the controls; the preview is then recomputed
            // for them.
            if (DataTableCacheGet.EntryEvent.Class != null)
            {
                // need to order this control stuff do carefully
                course.Value = DataTableCacheGet.EntryEvent.Class.Course;
                RefreshClassList();
                classObj.Value = DataTableCacheGet.EntryEvent.Class;
                ConfigureForceValidResult();
                DisplayCalculatedResultThisCourse();
            }
        }

        /// <summary>
        /// </summary>
        protected override IEntryEventForCalculatedResult EntryEventForCalculatedResult
        {
            get
            {
                EntryEvent entryEvent = DataTableCacheGet.EntryEvent;
                // Returns null when CanCalcResult(false) fails, which leaves the statistics and
                // disqualification labels empty.
                if (entryEvent.CanCalcResult(false))
                {
                    return entryEvent;
                }
                return null;
            }
        }

        /// <summary>
        /// </summary>
        protected override bool ExtraValidation()
        {
            bool valid = base.ExtraValidation();
            // Both checks run against the existing entry and entry event; the view is valid only
            // if neither fails.
            if (!ExtraValidation(DataTableCacheGet.EntryEvent.Entry, DataTableCacheGet.EntryEvent))
            {
                valid = false;
            }
            return valid;
        }

        /// <summary>
        /// </summary>
        public override MultipleQuestion[] SaveQuestions
        {
            get
            {
                // Base questions come first, followed by those for this entry and entry event.
                List<MultipleQuestion> multipleQuestions = new List<MultipleQuestion>(base.SaveQuestions);
                multipleQuestions.AddRange(GetSaveQuestions(DataTableCacheGet.EntryEvent.Entry, DataTableCacheGet.EntryEvent));
                return multipleQuestions.ToArray();
            }
        }

        /// <summary>
        /// </summary>
        public void Save()
        {
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                entryMasterControl.Save(transaction, DataTableCacheGet.EntryEvent.Entry);
                ReassignSiCards(transaction, DataTableCacheGet.EntryEvent.Entry, DataTableCacheGet.EntryEvent);
                // The download is passed here, whereas ModifyEntryView passes null.
                UpdateEntryEvent(transaction, DataTableCacheGet.EntryEvent, DataTableCacheGet.Download);
            });
        }


    }
}

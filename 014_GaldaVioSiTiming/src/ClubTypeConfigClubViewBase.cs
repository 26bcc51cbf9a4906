/*
 * Base class for the views that change the fixed club list. It hides them unless the club type has
 * a list, and it offers UpdateCombinedEvent to store a new list.
 */
using System;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.ClubTypeConfig;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    public abstract class ClubTypeConfigClubViewBase : View<SiTiming, SiTimingDatabase, DataTableCacheGetCombinedEvent>
    {
        public ClubTypeConfigClubViewBase(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }
        
        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            CombinedEvent eventr = this.DataTableCacheGet.CombinedEvent;
            if (eventr.ClubType == null || eventr.ClubType.ClubList == null)
            {
                result = false;
            }
            return result;
        }

        protected void UpdateCombinedEvent(Club[] clubs)
        {
            // Sorts by Name before saving, so the stored list is always in name order whatever
            // order the caller built it in.
            Array.Sort(clubs, delegate(Club x, Club y)
            {
                return x.Name.CompareTo(y.Name);
            });

            this.RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                CombinedEvent eventr = this.DataTableCacheGet.CombinedEvent;
                // An empty list is stored as null rather than as an empty array, and the other
                // views check Club for null before reading it.
                if (clubs.Length == 0)
                {
                    eventr.ClubType.ClubList.Club = null;
                }
                else
                {
                    eventr.ClubType.ClubList.Club = clubs;
                }
                eventr.Save(transaction);
            });
        }
    }
}

using System.Collections.Generic;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.WinBase;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Marks each SI-Card of the entry as lost or broken, so the safety check stops waiting for its
    /// return and the card is listed among the lost cards.
    /// </summary>
    public class LostCardView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEntryEvent>, ISaveView
    {
        /// <summary>
        /// One check box per card; created as needed and reused, extra ones are hidden.
        /// </summary>
        private List<CheckBox> lostBroken;

        public LostCardView(SiTiming application, View parentView)
            : base(application, parentView, false)
        {
        }

        protected override void DelayedBuild()
        {
            this.lostBroken = new List<CheckBox>();
        }

        public override string GetName()
        {
            return "Lost/Broken SI-Card";
        }

        protected override bool CanShowView()
        {
            bool result = base.CanShowView();
            if (this.DataTableCacheGet.EntryEvent.SiCards.Length == 0)
            {
                result = false;
            }
            return result;
        }

        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            SiCard[] siCards = this.DataTableCacheGet.EntryEvent.SiCards;
            while (this.lostBroken.Count < siCards.Length)
            {
                this.lostBroken.Add(new CheckBox(this));
            }
            for (int i = 0; i < this.lostBroken.Count; i++)
            {
                this.lostBroken[i].Visible = i < siCards.Length;
                if (i < siCards.Length)
                {
                    this.lostBroken[i].Text = "SI-Card " + siCards[i].CardNumber + " Lost/Broken?";
                    this.lostBroken[i].Value = siCards[i].CardLostBroken;
                }
            }
        }

        public void Save()
        {
            RunTransactionShowErrorOrClose(delegate(DataTransaction transaction)
            {
                SiCard[] siCards = this.DataTableCacheGet.EntryEvent.SiCards;
                for (int i = 0; i < siCards.Length && i < this.lostBroken.Count; i++)
                {
                    if (siCards[i].CardLostBroken != this.lostBroken[i].Value)
                    {
                        siCards[i].CardLostBroken = this.lostBroken[i].Value;
                        siCards[i].Save(transaction);
                    }
                }
            });
        }
    }
}

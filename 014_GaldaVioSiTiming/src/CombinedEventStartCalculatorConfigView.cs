using System;
using System.Collections.Generic;
using System.Linq;
using GaldaVio.WinBase;
using GaldaVio.Data;
using GaldaVio.SiTimingBase;
using GaldaVio.SiTimingBase.CombinedEventStartCalculatorConfig;

namespace GaldaVio.SiTiming
{
    /// <summary>
    /// Combined Event Start Time Calculator config view.
    /// </summary>
    public class CombinedEventStartCalculatorConfigView : View<SiTiming, SiTimingDatabase, DataTableCacheGetEvent>, ISaveView
    {
        private XmlEditor<CombinedEventStartCalculatorConfig> config;

        /// <summary>
        /// Initialise new instance.
        /// </summary>
        /// <param name="application">Application</param>
        /// <param name="parentView">The view designated as the Parent View.</param>
        public CombinedEventStartCalculatorConfigView(SiTiming application, View parentView) : base(application, parentView, false)
        {
        }

        /// <summary>
        /// Build the view's controls.
        /// </summary>
        protected override void DelayedBuild()
        {
            this.config = new XmlEditor<CombinedEventStartCalculatorConfig>(this, "CombinedEventStartCalculatorConfig.xsd");
            this.config.Text = "Config";
        }

        /// <summary>
        /// Array of legal actions.  Null = none.
        /// </summary>
        protected override View.Action[] Actions
        {
            get
            {
                List<View.Action> actions = new List<View.Action>(base.Actions);
                actions.Add(this.Application.ShowSampleFile("MountainMarathonChasingStart.xml", "Mountain Marathon Chasing Start"));
                actions.Add(this.Application.ShowSampleFile("BritishOrienteeringSprintChampionships.xml", "Orienteering Sprint Championships"));
                actions.Add(this.Application.ShowSampleFile("BritishOrienteeringJKEliteDay3StartTimes.xml", "Orienteering Leader Start Last"));
                return actions.ToArray();
            }
        }

        /// <summary>
        /// Get view name.
        /// </summary>
        /// <returns>The view name as a string.</returns>
        public override string GetName()
        {
            return "Combined Event Start Calc Config";
        }

        /// <summary>
        /// Can show this view?
        /// </summary>
        /// <returns>True = yes.</returns>
        protected override bool CanShowView()
        {
            bool can = base.CanShowView();
            Event thisEvent = this.DataTableCacheGet.Event;
            // Hidden for single events, for the first race of a combined event and for relays,
            // since start times are calculated only for a later race.
            if (thisEvent.CombinedEvent.IsSingleEvent || thisEvent.CombinedEvent.Events[0] == thisEvent || thisEvent.IsRelay)
            {
                can = false;
            }
            return can;
        }

        /// <summary>
        /// Show the data for when a view's database PK changes without opening a new view.
        /// </summary>
        protected override void OpenViewShowData()
        {
            base.OpenViewShowData();
            // The raw XML text is loaded, so an invalid config can still be opened and edited.
            this.config.Value = this.DataTableCacheGet.Event.CombinedEventStartTimeCalculatorConfigRaw;
        }

        public void Save()
        {
            RunTransactionShowErrorOrClose(SaveCode);
        }

        private void SaveCode(DataTransaction transaction)
        {
            Event thisEvent = this.DataTableCacheGet.Event;
            // Only the raw XML is stored; the save itself runs within the transaction passed in.
            thisEvent.CombinedEventStartTimeCalculatorConfigRaw = this.config.Value;
            thisEvent.Save(transaction, false, false);
        }
    }
}

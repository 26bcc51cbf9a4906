/*
 * Results printouts that add up to two extra titles to the base titles: the event's handicap name
 * when handicap results are printed, then the eligibility text when an eligibility filter is
 * given.
 */
using System.Collections.Generic;
using System.Linq;

namespace GaldaVio.SiTimingBase {
    public abstract class PrintResultsBaseExtraTitles : PrintResultsBase {

        private bool handicapResults;
        protected EligibilityFieldResult eligibility;

        public PrintResultsBaseExtraTitles(Base.Application application, Base.PrintJobParameters printJobParameters, Event eventObj, bool printFlags, bool printCompetitorNames, bool newPagePerCourse, int? topN, bool handicapResults, EligibilityFieldResult eligibility) : base(application, printJobParameters, eventObj, printFlags, printCompetitorNames, newPagePerCourse, topN) {
            this.handicapResults = handicapResults;
            this.eligibility = eligibility;
        }

        protected override string[] Titles {
            get {
                var l = new List<string>(base.Titles);
                // The handicap title comes before eligibility; the handicap type is read from the
                // event's combined event on each access.
                if (handicapResults)
                    l.Add(eventObj.CombinedEvent.HandicapType.HandicapName);
                if(eligibility != null)
                    l.Add(eligibility.ToString());
                return l.ToArray();
            }
        }

    }


}

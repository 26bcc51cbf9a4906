/*
 * Holds the settings for computing combined-event results for one class. They are fixed in the
 * constructor and read back through internal getters, with no setters. The constructor refuses one
 * combination of settings. NumberEventsToUse turns the optional event count into the count that is
 * actually used.
 */
using System;

using GaldaVio.Data;
using GaldaVio.Base;
using GaldaVio.Constants;
using GaldaVio.GPS;

namespace GaldaVio.SiTimingBase {
    public class CombinedEventResultOptions : IResultsOptions {

        private CombinedEventClass classObj;
        private bool handicap;
        private CompetitiveFlags competitiveFlag;
        private EligibilityFieldResult eligibility;
        private bool sortEqualByStartTime;
        private bool categoryIncluded;
        private bool handicapIncluded;
        /// <summary>
        /// Null means no cut-off, so every event of the class counts.
        /// </summary>
        private int? afterNumberEvents;
        private bool forPositionImprovement;

        /// <summary>
        /// Only classObj is dereferenced later, by NumberEventsToUse.
        /// </summary>
        internal CombinedEventResultOptions(CombinedEventClass classObj, bool handicap, CompetitiveFlags competitiveFlag, EligibilityFieldResult eligibility, bool sortEqualByStartTime,
            bool categoryIncluded = false, bool handicapIncluded = false, int? afterNumberEvents = null, bool forPositionImprovement = false) {
            // Position improvement and a cut-off after a set number of events cannot be combined.
            // Passing both throws ArgumentException, with no message, before any field is
            // assigned.
            if (forPositionImprovement && afterNumberEvents.HasValue)
                throw new ArgumentException();

            this.classObj = classObj;
            this.handicap = handicap;
            this.competitiveFlag = competitiveFlag;
            this.eligibility = eligibility;
            this.sortEqualByStartTime = sortEqualByStartTime;
            this.categoryIncluded = categoryIncluded;
            this.handicapIncluded = handicapIncluded;
            this.afterNumberEvents = afterNumberEvents;
            this.forPositionImprovement = forPositionImprovement;
        }

        internal CombinedEventClass Class {
            get { return this.classObj; }
        }

        internal bool Handicap {
            get { return this.handicap; }
        }

        internal CompetitiveFlags CompetitiveFlags {
            get { return this.competitiveFlag; }
        }

        internal EligibilityFieldResult Eligibility {
            get { return this.eligibility; }
        }

        internal bool SortEqualByStartTime {
            get { return this.sortEqualByStartTime; }
        }

        internal bool CategoryIncluded {
            get { return this.categoryIncluded; }
        }

        internal bool HandicapIncluded {
            get { return this.handicapIncluded; }
        }

        internal int? AfterNumberEvents {
            get { return this.afterNumberEvents; }
        }

        /// <summary>
        /// For example, with no cut-off and a class with 5 EventDetails this gives 5. With
        /// afterNumberEvents 3 it gives 3, whatever the class length.
        /// </summary>
        internal int NumberEventsToUse {
            get { return this.afterNumberEvents.HasValue ? this.afterNumberEvents.Value : this.classObj.EventDetails.Length; }
        }

        internal bool ForPositionImprovement {
            get { return this.forPositionImprovement; }
        }
    }

}

/*
 * Collects, for one entry on a stage course, each stage's penalty value plus the overall time
 * penalty adjustment, as read-only pairs of stage name and value. Get looks up values by the names
 * ManualValuePrototype builds. An entry without a class, or on a course without stages, gets an
 * empty array.
 */
using System;
using System.Collections.Generic;
using GaldaVio.SiTimingBase.ManualValue;

namespace GaldaVio.SiTimingBase
{
    public class StagePenalty
    {
        /// <summary>
        /// This label is used for the overall time penalty, which is not tied to any single stage.
        /// </summary>
        private const String StageNameForOverallTimeAdjust = "Course";

        private String stageName;
        private ManualValueSeconds penalty;

        /// <summary>
        /// Stage penalties come first in StageNames order, followed by the overall one. A stage
        /// with no value, or with a value that is not in seconds, is skipped.
        /// </summary>
        public static StagePenalty[] Get(EntryEvent entryEvent)
        {
            if (entryEvent.Class == null || !entryEvent.Class.Course.UseStages)
            {
                return new StagePenalty[0];
            }

            List<StagePenalty> ret = new List<StagePenalty>();

            foreach (String stageName in entryEvent.Class.CourseDetails.StageNames)
            {
                ManualValueSeconds manualValueSecs = entryEvent.GetManualValue(
                    ManualValuePrototype.StagePenaltyName(stageName)) as ManualValueSeconds;

                if (manualValueSecs != null)
                {
                    ret.Add(new StagePenalty(stageName, manualValueSecs));
                }
            }

            ManualValueSeconds manualValueTimeAdj = entryEvent.GetManualValue(
                    ManualValuePrototype.FixedNameTimePenaltyAdjust) as ManualValueSeconds;
            if (manualValueTimeAdj != null)
            {
                ret.Add(new StagePenalty(StageNameForOverallTimeAdjust, manualValueTimeAdj));
            }

            return ret.ToArray();
        }

        private StagePenalty(String stageName, ManualValueSeconds penalty)
        {
            this.stageName = stageName;
            this.penalty = penalty;
        }

        public String StageName
        {
            get { return stageName; }
        }

        /// <summary>
        /// The time is read through the wrapped seconds value each time the property is accessed.
        /// </summary>
        public TimeSpan Value
        {
            get { return penalty.ValueAsTimeSpan; }
        }

        public String Description
        {
            get
            {
                return penalty.Description;
            }
        }
    }
}

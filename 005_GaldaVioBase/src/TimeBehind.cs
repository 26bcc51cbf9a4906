using System;

namespace GaldaVio.Base
{
    /// <summary>
    /// A result's time behind a reference (the leader, or a best time): negative when ahead.
    /// applyPlusOne marks a result placed behind the leader with the same time.
    /// </summary>
    public class TimeBehind
    {
        private static readonly TimeSpan PlusOne = TimeSpan.FromSeconds(1);

        private readonly TimeSpan time;
        private readonly bool applyPlusOne;

        public TimeBehind(TimeSpan time, bool applyPlusOne)
        {
            this.time = time;
            this.applyPlusOne = applyPlusOne;
        }

        internal TimeBehind(TimeSpan time, bool applyPlusOne, Position position)
            : this(time, applyPlusOne)
        {
            this.position = position;
        }

        private readonly Position position;

        /// <summary>
        /// The time behind as the settings ask; null when a TopN setting leaves this result out.
        /// </summary>
        public TimeSpan? Time(TimeBehindSettings settings = null)
        {
            settings = settings ?? TimeBehindSettings.Always;
            if (settings.TopN != null && this.position != null && this.position.SortIndex > settings.TopN.Value)
            {
                return null;
            }
            if (settings.ApplyPlusOne && this.applyPlusOne && this.time == TimeSpan.Zero)
            {
                return PlusOne;
            }
            return this.time;
        }
    }
}

/*
 * Extends Stopwatch with split times: AddSplit records the elapsed ticks and the gap from the
 * previous split in two parallel lists, and Reset empties both lists before resetting the timer.
 */
using System.Collections.Generic;
using System.Diagnostics;

namespace GaldaVio.Common {
    public sealed class DebugWatch : Stopwatch {
        public List<long> Splits { get; private set; } = new List<long>();
        public List<long> DeltaSplits { get; private set; } = new List<long>();

        public long AddSplit() {
            if (!IsRunning)
                return 0;

            long now = ElapsedTicks;
            // The first split gets a delta of 0; splits at 100 and then 250 ticks give deltas of 0
            // and 150.
            long delta = Splits.Count > 0 ? now - Splits[Splits.Count - 1] : 0;
            DeltaSplits.Add(delta);
            Splits.Add(now);
            return delta;
        }

        public long TicksSinceLastSplit {
            get {
                if (!IsRunning)
                    return 0;

                return Splits.Count > 0 ? ElapsedTicks - Splits[Splits.Count - 1] : ElapsedTicks;
            }
        }

        public new void Reset() {
            Splits = new List<long>();
            DeltaSplits = new List<long>();
            base.Reset();
        }
    }
}

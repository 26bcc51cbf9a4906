/*
 * Handicap rules that adjust a race time or a points score by a competitor's handicap value, with
 * one nested subclass per rule set. Each subclass fixes its enum value through the private base
 * constructor, so only nested classes can derive. GetHandicapType finds a subclass by that enum
 * value through reflection. Equality and hashing go by the enum value alone. Callers get an
 * adjusted time or score, the factor behind it and a label for the factor's unit.
 */
using System;

namespace GaldaVio.SiTimingBase {
    public abstract class HandicapType {

        /// <summary>
        /// The only state; set once by the constructor and the sole basis of Name, Equals and
        /// GetHashCode.
        /// </summary>
        private HandicapTypeEnum handicapType;

        public enum HandicapTypeEnum {
            MountainMarathonOld,
            HighPeakMarathon,
            MountainMarathon2018
        }

        public abstract TimeSpan? HandicapTime(TimeSpan? raceTime, bool disq, int? handicap);

        public abstract string HandicapTimeFactorLabel { get; }

        public abstract int HandicapTimeFactor(int handicap);

        public abstract decimal? HandicapPoints(decimal? finalScore, int? handicap);

        public abstract string HandicapPointsFactorLabel { get; }

        public abstract decimal HandicapPointsFactor(int handicap);

        public class MountainMarathon2018 : HandicapType {

            public MountainMarathon2018() : base(HandicapTypeEnum.MountainMarathon2018) { }

            public override string HandicapName { get { return "Vet"; } }

            public override TimeSpan? HandicapTime(TimeSpan? raceTime, bool disq, int? handicap) {
                if (raceTime == null | disq | handicap == null)
                    return null;
                // Example: handicap 55 gives factor 10, so a 3 h race (10800 s) becomes 10800 ×
                // 0.9 = 9720 s, 2:42:00, rounded to whole seconds with halves away from zero.
                return TimeSpan.FromSeconds(Math.Round(raceTime.Value.TotalSeconds * ((100 - HandicapTimeFactor(handicap.Value))/100f), MidpointRounding.AwayFromZero));
            }

            /// <summary>
            /// Handicap 45 gives 0; lower values give a negative percentage, which lengthens the
            /// time and lowers the score.
            /// </summary>
            private int CalcHandicapPercentage(int handicap) {
                return handicap - 45;
            }

            public override int HandicapTimeFactor(int handicap) {
                return CalcHandicapPercentage(handicap);
            }

            public override string HandicapTimeFactorLabel { get { return "%"; } }

            public override decimal? HandicapPoints(decimal? finalScore, int? handicap) {
                if (finalScore == null | handicap == null)
                    return null;
                if (finalScore < 0)
                    return finalScore;
                // Negative scores were returned unadjusted above; otherwise score 200 with
                // handicap 55 becomes 200 + round(200 × 10 / 100) = 220.
                return finalScore + Math.Round(finalScore.Value * HandicapPointsFactor(handicap.Value) / 100, MidpointRounding.AwayFromZero);
            }

            public override decimal HandicapPointsFactor(int handicap) {
                return CalcHandicapPercentage(handicap);
            }

            public override string HandicapPointsFactorLabel { get { return "%"; } }

        }

        public class MountainMarathonOld : HandicapType {
            public MountainMarathonOld() : base(HandicapTypeEnum.MountainMarathonOld) { }

            public override string HandicapName { get { return "Vet"; } }

            public override TimeSpan? HandicapTime(TimeSpan? raceTime, bool disq, int? handicap) {
                if (raceTime == null | disq | handicap == null)
                    return null;

                // Subtracts the factor in minutes per hour raced: handicap 95 gives factor 3, so a
                // 4 h race loses 12 min and becomes 3:48:00.
                var adjustedTime = raceTime.Value - TimeSpan.FromMinutes(raceTime.Value.TotalHours * HandicapTimeFactor(handicap.Value));

                // Adding 500 ms and then dropping the millisecond part rounds to the nearest
                // second, halves up: 3:47:59.600 becomes 3:48:00.100, then 3:48:00.
                adjustedTime += TimeSpan.FromMilliseconds(500.0);
                adjustedTime -= TimeSpan.FromMilliseconds(adjustedTime.Milliseconds);
                return adjustedTime;
            }

            /// <summary>
            /// Integer division steps the factor every two units: 90 and 91 give 1, 92 gives 2;
            /// below 90 there is no allowance.
            /// </summary>
            public override int HandicapTimeFactor(int handicap) {
                if (handicap >= 90)
                    return 1 + ((handicap - 90) / 2);
                return 0;
            }

            public override string HandicapTimeFactorLabel { get { return "Min/Hr"; } }

            public override decimal? HandicapPoints(decimal? finalScore, int? handicap) {
                // | binds tighter than ||, so a null handicap short-circuits before handicap.Value
                // is read; handicaps under 90 get no handicap score.
                if (finalScore == null | handicap == null || handicap.Value < 90)
                    return null;
                if (finalScore < 0)
                    return finalScore;
                return finalScore + Math.Round(finalScore.Value * HandicapPointsFactor(handicap.Value) / 100, MidpointRounding.AwayFromZero);
            }

            public override decimal HandicapPointsFactor(int handicap) {
                // Handicap 96 gives 9, so a score of 200 becomes 200 + round(18) = 218.
                return (handicap - 90) * 1.5m;
            }

            public override string HandicapPointsFactorLabel { get { return "%"; } }

        }

        public class HighPeakMarathon : HandicapType {
            public HighPeakMarathon() : base(HandicapTypeEnum.HighPeakMarathon) { }

            public override string HandicapName { get { return "Veteran"; } }

            public override TimeSpan? HandicapTime(TimeSpan? raceTime, bool disq, int? handicap) {
                // Handicaps under 160 give null; otherwise the same minutes-per-hour subtraction
                // and rounding to the second as MountainMarathonOld.
                if (raceTime == null | handicap == null || handicap.Value < 160)
                    return null;

                var adjustedTime = raceTime.Value - TimeSpan.FromMinutes(raceTime.Value.TotalHours * HandicapTimeFactor(handicap.Value));

                adjustedTime += TimeSpan.FromMilliseconds(500.0);
                adjustedTime -= TimeSpan.FromMilliseconds(adjustedTime.Milliseconds);
                return adjustedTime;
            }

            public override int HandicapTimeFactor(int handicap) {
                // Handicap 170 gives 2 min per hour, so a 5 h race loses 10 min; 160 to 163 give
                // 0.
                return (handicap - 160) / 4;
            }

            public override string HandicapTimeFactorLabel { get { return "Min/Hr"; } }

            public override decimal? HandicapPoints(decimal? finalScore, int? handicap) {
                // This rule set has no points adjustment.
                return null;
            }

            public override decimal HandicapPointsFactor(int handicap) {
                return 0;
            }

            public override string HandicapPointsFactorLabel { get { return ""; } }

        }

        public static HandicapTypeEnum[] StandardOrder() {
            return new HandicapTypeEnum[] {
                HandicapTypeEnum.MountainMarathon2018,
                HandicapTypeEnum.HighPeakMarathon,
                HandicapTypeEnum.MountainMarathonOld
            };
        }

        /// <summary>
        /// The reference check first makes two nulls equal and one null unequal before Equals
        /// compares enum values.
        /// </summary>
        public static bool operator ==(HandicapType x, HandicapType y) {
            if (object.ReferenceEquals(x, y))
                return true;
            if (object.ReferenceEquals(x, null) || object.ReferenceEquals(y, null))
                return false;
            return x.Equals(y);
        }

        public static bool operator !=(HandicapType x, HandicapType y) {
            return !(x == y);
        }

        /// <summary>
        /// Scans the public nested types, creates one instance of each concrete subclass and
        /// returns the first whose enum value matches, or null. Each call builds fresh instances,
        /// so compare results with == or Equals.
        /// </summary>
        public static HandicapType GetHandicapType(HandicapTypeEnum handicapType) {
            var nestedTypes = typeof(HandicapType).GetNestedTypes();
            foreach (var nestedType in nestedTypes) {
                if (!nestedType.IsAbstract && nestedType.IsSubclassOf(typeof(HandicapType))) {
                    HandicapType status = (HandicapType)Activator.CreateInstance(nestedType);
                    if (status.handicapType == handicapType)
                        return status;
                }
            }
            return null;
        }

        private HandicapType(HandicapTypeEnum handicapType) {
            this.handicapType = handicapType;
        }

        public string Name { get { return GaldaVio.Base.CommonFunctions.FormatEnumName(handicapType.ToString()); } }

        public override string ToString() {
            return Name;
        }

        public HandicapTypeEnum HandicapTypeValue { get { return handicapType; } }

        /// <summary>
        /// Any HandicapType with the same enum value is equal, whatever the instance; other objects
        /// fall back to the base comparison.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj is HandicapType)
                return this.Equals(obj as HandicapType);
            return base.Equals(obj);
        }

        public bool Equals(HandicapType other) {
            return this.handicapType == other.handicapType;
        }

        public override int GetHashCode() {
            return ((int)handicapType).GetHashCode();
        }

        /// <summary>
        /// Shown as a results title column; the nested classes override it with their own wording.
        /// </summary>
        public virtual string HandicapName { get { return "Handicap"; } }

    }


}

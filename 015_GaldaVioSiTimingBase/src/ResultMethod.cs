/*
 * Works out which features each ResultMethod supports and which combinations of a result method,
 * complex scoring and stages are allowed. ResultMethodHelper answers per-method questions with
 * switch statements; any value not listed gets false or an empty title. The
 * ResultMethodExtraOptions constructor uses the helper to reject invalid combinations, and the
 * fields cannot change after it runs, so every instance holds a valid triple. GetOptionsAvailable
 * builds the allowed lists for relay and non-relay use. Equality and hashing compare the three
 * fields, so two instances built separately with the same settings count as equal.
 */
using System;

namespace GaldaVio.SiTimingBase
{
    public static class ResultMethodHelper
    {
        public static bool CanDoTimeBehind(ResultMethod method)
        {
            switch (method)
            {
                case ResultMethod.Time: return true;
                default: return false;
            }
        }

        public static bool CanDoMeasurements(ResultMethod method)
        {
            switch (method)
            {
                case ResultMethod.Time:
                case ResultMethod.LiveEventMonitor:
                    return true;
                default: return false;
            }
        }

        /// <summary>
        /// The constructor of ResultMethodExtraOptions relies on this to refuse complex scoring, so
        /// only Time and Points can carry it.
        /// </summary>
        public static bool CanDoComplexScoring(ResultMethod method)
        {
            switch (method)
            {
                case ResultMethod.Time:
                case ResultMethod.Points: return true;
                default: return false;
            }
        }

        public static bool TimeLimitApplies(ResultMethod method)
        {
            switch (method)
            {
                case ResultMethod.Time:
                case ResultMethod.Points:
                case ResultMethod.Laps: return true;
                default: return false;
            }
        }

        public static bool PenaltiesApply(ResultMethod method)
        {
            switch (method)
            {
                case ResultMethod.Points: return true;
                default: return false;
            }
        }

        /// <summary>
        /// Gives the column heading for a method; Points is headed "Score", not by its own name.
        /// </summary>
        public static String ResultTitle(ResultMethod method)
        {
            switch (method)
            {
                case ResultMethod.Time:
                    return "Time";
                case ResultMethod.Points:
                    return "Score";
                case ResultMethod.Laps:
                    return "Laps";
                case ResultMethod.LiveEventMonitor: return "Location/Time";
                default: return String.Empty;
            }
        }
    }

    /// <summary>
    /// Holds one allowed pairing of a result method with the complex-scoring and stages flags,
    /// checked once at construction.
    /// </summary>
    public class ResultMethodExtraOptions
    {
        private ResultMethod method; // scoring method for result

        private bool complexScoring;
        private bool useStages;

        /// <summary>
        /// Compares by value through Equals rather than by reference, so two separately built
        /// options with the same three settings are equal.
        /// </summary>
        public static bool operator ==(ResultMethodExtraOptions x, ResultMethodExtraOptions y)
        {
            // If both are null, or both are same instance, return true.
            if (System.Object.ReferenceEquals(x, y)) return true;
            // If one is null, but not both, return false.
            if (((object)x == null) || ((object)y == null)) return false;
            return (x.Equals(y));
        }

        public static bool operator !=(ResultMethodExtraOptions x, ResultMethodExtraOptions y)
        {
            return !(x == y);
        }

        /// <summary>
        /// Returns a new array on each call. Relay gets only plain Time. Other events get seven
        /// entries, and each one passes the constructor's checks.
        /// </summary>
        public static ResultMethodExtraOptions[] GetOptionsAvailable(bool isRelay)
        {
            if (isRelay)
            {
                return new[] { new ResultMethodExtraOptions(ResultMethod.Time, false, false) };                
            }
            else
            {
                return new[] {new ResultMethodExtraOptions(ResultMethod.Time, false, false),
                                new ResultMethodExtraOptions(ResultMethod.Time, false, true), // time with stages
                                new ResultMethodExtraOptions(ResultMethod.Points, false, false),
                                new ResultMethodExtraOptions(ResultMethod.Laps, false, false),
                                new ResultMethodExtraOptions(ResultMethod.LiveEventMonitor, false, false),
                                new ResultMethodExtraOptions(ResultMethod.Time, true, false), // complex scoring
                                new ResultMethodExtraOptions(ResultMethod.Points, true, false) // complex scoring
                                };
            }
        }

        public ResultMethodExtraOptions(ResultMethod method, bool complexScoring, bool useStages)
        {
            // Example: (Laps, true, false) throws here, because Laps is not in
            // CanDoComplexScoring's list.
            if (complexScoring && !ResultMethodHelper.CanDoComplexScoring(method))
            {
                throw new NotSupportedException("Cannot set Complex Scoring with result method " + method);
            }
            // Stages need plain Time. For example, (Time, true, true) passes the first check but
            // fails here on complexScoring.
            if (useStages)
            {
                if (method != ResultMethod.Time)
                    throw new NotSupportedException("Cannot use stages with result method " + method);
                if (complexScoring)
                    throw new NotSupportedException("Cannot use stages with Complex Scoring.");
            }
            this.method = method;
            this.complexScoring = complexScoring;
            this.useStages = useStages;
        }

        public ResultMethod Method { get { return method; } }
        public bool ComplexScoring { get { return complexScoring; } }
        public bool UseStages { get { return useStages; } }

   

        public string Legend
        {
            get
            {
                // Stages take priority, so the method name and complex-scoring suffix never show
                // when stages are on.
                if (UseStages) return "Stages";
                string legend = Base.CommonFunctions.FormatEnumName(Method.ToString());
                // Example: Points with complex scoring becomes the formatted "Points" followed by
                // " (Complex Scoring)".
                if (ComplexScoring) legend += " (Complex Scoring)";
                return legend;
            }
        }

        public override string ToString()
        {
            return Legend;
        }

        #region equals and hashcode
        public override bool Equals(object obj)
        {
            if (obj is ResultMethodExtraOptions)
            {
                return Equals((ResultMethodExtraOptions)obj);
            }
            else
            {
                // For anything that is not this type, including null, this falls back to object's
                // reference comparison, so the result is false.
                return base.Equals(obj);
            }
        }

        public bool Equals(ResultMethodExtraOptions other)
        {
            return this.method == other.method && this.complexScoring == other.complexScoring && this.useStages == other.useStages;
        }

        public override int GetHashCode()
        {
            // Hashes the same three fields that Equals compares, so equal options always hash
            // alike.
            return method.GetHashCode() ^ complexScoring.GetHashCode() ^ useStages.GetHashCode();
        }
        #endregion

    }
}

using System;

namespace GaldaVio.SiTimingBase
{
    /// <summary>
    /// The mean and standard deviation of a set of values.
    /// </summary>
    public struct StandardDeviation
    {
        public StandardDeviation(double mean, double stdDev)
            : this()
        {
            Mean = mean;
            StdDev = stdDev;
        }

        public double Mean { get; private set; }

        public double StdDev { get; private set; }
    }

    /// <summary>
    /// Collects values one at a time and gives their mean and standard deviation; a sample
    /// deviation (dividing by n - 1) when asked, otherwise the population one (dividing by n).
    /// </summary>
    public class StandardDeviationCalculator
    {
        private readonly bool sample;
        private int count;
        private double sum;
        private double sumOfSquares;

        public StandardDeviationCalculator(bool sample)
        {
            this.sample = sample;
        }

        public void AddValue(double value)
        {
            count++;
            sum += value;
            sumOfSquares += value * value;
        }

        public double Mean
        {
            get { return count == 0 ? 0 : sum / count; }
        }

        public double StdDev
        {
            get
            {
                int divisor = sample ? count - 1 : count;
                if (divisor <= 0)
                    return 0;

                double variance = (sumOfSquares - sum * sum / count) / divisor;
                return variance > 0 ? Math.Sqrt(variance) : 0;
            }
        }

        public StandardDeviation ToStdDev()
        {
            return new StandardDeviation(Mean, StdDev);
        }
    }
}

/*
 * Keeps a running arithmetic mean as a sum and a count. Add rejects NaN inputs, and Value reads
 * NaN until at least one number has been added. Reset sets both the sum and the count back to
 * zero.
 */
using System;

namespace Tobii.EyeX.Interaction.Modules.ScreenTime.Aggregation
{
    public sealed class Average : IAggregatedValue
    {
        private double Sum { get; set; }
        private long Count { get; set; }

        public Average (double sum = 0.0, long count = 0)
        {
            if (sum < 0.0)
            {
                throw new Exception ("sum must be zero or positive");
            }

            if (count < 0)
            {
                throw new Exception ("count must be zero or positive");
            }

            Sum = sum;
            Count = count;
        }

        /// <summary>
        /// Example: adding 2 and then 4 gives Sum 6 and Count 2, so Value is 3.
        /// </summary>
        public double Value => HasValue ? Sum / Count : double.NaN;

        public bool HasValue => Count > 0;

        public void Reset ()
        {
            Sum = 0.0;
            Count = 0;
        }

        public bool Add (double value)
        {
            if (double.IsNaN (value)) return false;

            Sum += value;
            ++Count;

            return true;
        }
    }
}

/*
 * Tracks the smallest non-NaN number added, with NaN meaning empty. The first number after
 * construction or Reset is taken as it is, and after that only smaller numbers replace it.
 */
namespace Tobii.EyeX.Interaction.Modules.ScreenTime.Aggregation
{
    public sealed class Min : IAggregatedValue
    {
        public Min (double initialValue = double.NaN)
        {
            Value = initialValue;
        }

        public bool HasValue => !double.IsNaN (Value);

        public double Value { get; private set; }

        public bool Add (double value)
        {
            if (double.IsNaN (value)) return false;

            // This branch is needed because any comparison with NaN is false, so value < Value
            // alone would never store the first sample.
            if (double.IsNaN (Value))
            {
                Value = value;
            }
            else
            {
                if (value < Value)
                {
                    Value = value;
                }
            }

            return true;
        }

        public void Reset ()
        {
            Value = double.NaN;
        }
    }
}

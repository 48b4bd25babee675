/*
 * Holds the most recently added non-NaN number, using NaN as the empty marker, so HasValue stays
 * false until a number arrives and turns false again after Reset.
 */
namespace Tobii.EyeX.Interaction.Modules.ScreenTime.Aggregation
{
    public sealed class Last : IAggregatedValue
    {
        public Last (double initialValue = double.NaN)
        {
            Value = initialValue;
        }

        public bool HasValue => !double.IsNaN (Value);

        public double Value { get; private set; }

        public bool Add (double value)
        {
            if (double.IsNaN (value)) return false;

            Value = value;

            return true;
        }

        public void Reset ()
        {
            Value = double.NaN;
        }
    }
}

using System;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    /// <summary>
    ///     Actually holds an integer value that could be interpolated
    /// </summary>
    public sealed class IntegerValue : InterpolatableValue<int>
    {
        public IntegerValue(int value) : base(value)
        {
        }

        public override Lerp<int> Lerp
        {
            get
            {
                // The linear weighting is used, then rounded to the nearest value. For example,
                // from 0, to 10, t 0.25 gives 2.5, which rounds to 2 by banker's rounding.
                return (from, to, t) => (int)Math.Round(from * (1.0 - t) + to * t);
            }
        }
    }
}

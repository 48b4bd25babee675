namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    /// <summary>
    ///     Actually holds a double value that could be interpolated
    /// </summary>
    public sealed class DoubleValue : InterpolatableValue<double>
    {
        public DoubleValue(double value) : base(value)
        {
        }

        public override Lerp<double> Lerp
        {
            get
            {
                // The same weighting as Interpolation.Lerp: t = 0 yields from and t = 1 yields to.
                // For example, from 10, to 20, t 0.25 gives 12.5.
                return (from, to, t) => (from * (1.0 - t) + to * t);
            }
        }
    }
}

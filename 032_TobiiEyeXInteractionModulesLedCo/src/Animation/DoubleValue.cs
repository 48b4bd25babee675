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
                // Weights are reversed compared with Interpolation.Lerp: t = 1 yields from and t =
                // 0 yields to. For example, from 10, to 20, t 0.25 gives 17.5.
                return (from, to, t) => (from * t + to * (1.0 - t));
            }
        }
    }
}

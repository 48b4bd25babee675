using Tobii.EyeX.Interaction.Modules.LedControl.Drawing;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    /// <summary>
    ///     Actually holds a float value that could be interpolated
    /// </summary>
    public sealed class FloatValue : InterpolatableValue<float>
    {
        public FloatValue(float value) : base(value)
        {
        }

        public override Lerp<float> Lerp
        {
            get
            {
                // The same weighting as DoubleValue applies: t = 0 returns from.
                return (from, to, t) => (float)(from * (1.0 - t) + to * t);
            }
        }
    }
}

using System;
using Tobii.EyeX.Interaction.Modules.LedControl.Drawing;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    /// <summary>
    /// Transition that fades to and from values. Uses <see cref="Interpolation.Lerp(float, float, double)"/> as interpolation function.
    /// </summary>
    public sealed class FadeTransition : Transition<float>
    {
        /// <summary>
        ///     Performs a fade transition from the current value to the specified value.
        /// </summary>
        /// <param name="duration">Duration of the transition</param>
        /// <param name="to">Value to fade to</param>
        /// <param name="target">The target, whose value will be faded</param>
        public FadeTransition(TimeSpan duration, float to, IFadeable target) : base(duration, new WritableValue<float>(val => { target.Opacity = val; }), Interpolation.Lerp, target.Opacity, to)
        {

        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FadeTransition" /> class with the specified duration, from and to opacity and target
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <param name="from">From.</param>
        /// <param name="to">To.</param>
        /// <param name="target">The target.</param>
        public FadeTransition(TimeSpan duration, float from, float to, IFadeable target) : base(duration, new WritableValue<float>(val => { target.Opacity = val; }), Interpolation.Lerp, from, to)
        {

        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FadeTransition" /> class with the specified duration, from and to opacity and target
        /// </summary>
        /// <param name="duration">The duration.</param>
        /// <param name="from">The from.</param>
        /// <param name="to">The to.</param>
        /// <param name="target">The target.</param>
        /// <param name="tickProvider">The tick provider to use</param>
        public FadeTransition(TimeSpan duration, float from, float to, IFadeable target, ITickProvider tickProvider) : base(duration, new WritableValue<float>(val => { target.Opacity = val; }), Interpolation.Lerp, from, to, tickProvider)
        {

        }

        protected override void AssertValueInRange(float value)
        {
            // Opacity is limited to the closed range [0, 1]; values outside it throw.
            if (value < 0 || value > 1)
            {
                throw new ArgumentOutOfRangeException("Opacity must be in range [0, 1]");
            }
        }
    }
}

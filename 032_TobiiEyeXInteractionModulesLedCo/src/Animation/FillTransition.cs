using System;
using Tobii.EyeX.Interaction.Modules.LedControl.Drawing;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    /// <summary>
    ///     Transition used to fill shapes with colors
    /// </summary>
    public sealed class FillTransition : Transition<Color>
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="FillTransition" /> class.
        /// </summary>
        /// <param name="duration">The duration of the animation.</param>
        /// <param name="to">The target fill color.</param>
        /// <param name="target">The shape to fill</param>
        /// <exception cref="ObjectDisposedException">When shape has been disposed</exception>
        public FillTransition(TimeSpan duration, Color to, IFillable target) : base(duration, new WritableValue<Color>((Color val) => target.Fill = val), Color.Lerp, target.Fill.GetColor(Bounds.Empty, Vector2.Zero), to)
        {
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="FillTransition" /> class.
        /// </summary>
        /// <param name="duration">The duration of the animation.</param>
        /// <param name="from">The from fill color</param>
        /// <param name="to">The to fill color.</param>
        /// <param name="target">The shape to fill</param>
        /// <exception cref="ObjectDisposedException">When shape has been disposed</exception>
        public FillTransition(TimeSpan duration, Color from, Color to, IFillable target) : base(duration, new WritableValue<Color>((Color val) => { target.Fill = val; }), Color.Lerp, from, to)
        {
        }


        /// <summary>
        ///     Initializes a new instance of the <see cref="FillTransition" /> class.
        /// </summary>
        /// <param name="duration">The duration of the animation.</param>
        /// <param name="from">The from fill color</param>
        /// <param name="to">The to fill color.</param>
        /// <param name="target">The shape to fill</param>
        /// <param name="tickProvider">The tick provider to use</param>
        /// <exception cref="ObjectDisposedException">When shape has been disposed</exception>
        public FillTransition(TimeSpan duration, Color from, Color to, IFillable target, ITickProvider tickProvider) : base(duration, new WritableValue<Color>((Color val) => { target.Fill = val; }), Color.Lerp, from, to, tickProvider)
        {
        }

        /// <summary>
        /// Colors have no range limit, so any value is accepted.
        /// </summary>
        protected override void AssertValueInRange(Color value)
        {
            // noop!
        }
    }
}

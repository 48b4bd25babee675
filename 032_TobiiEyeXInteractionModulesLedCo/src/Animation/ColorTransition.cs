using Tobii.EyeX.Interaction.Modules.LedControl.Drawing;

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    /// <summary>
    ///     Actually holds values for a color transition
    /// </summary>
    public class ColorTransition : Transition<Color>
    {
        /// <summary>
        ///     Performs a color transition on the specified device, as specified by the writer.
        /// </summary>
        /// <param name="duration">Duration of the transition</param>
        /// <param name="control">The device / writer that defines the target device</param>
        /// <param name="from">Color to</param>
        /// <param name="to">Color at the end of transition</param>
        public ColorTransition(System.TimeSpan duration, IColorWriter control, Color from, Color to) :
            base(duration, CreateAdapter(control), Interpolation.Lerp, from, to)
        {
        }

        /// <summary>
        ///     Performs a color transition on the specified device, as specified by the writer.
        /// </summary>
        /// <param name="duration">Duration of the transition</param>
        /// <param name="control">The device / writer that defines the target device</param>
        /// <param name="led">The led to transition</param>
        /// <param name="from">Color to</param>
        /// <param name="to">Color at the end of transition</param>
        public ColorTransition(System.TimeSpan duration, IColorWriter control, LedId led, Color from,
            Color to) : base(duration, CreateAdapter(control, led), Interpolation.Lerp, from, to)
        {
        }

        /// <summary>
        ///     Polymorphically transition something that has no color property but a readable and writable value set.
        /// </summary>
        /// <param name="duration">The duration of the animation (Total time)</param>
        /// <param name="writableValue">Indicates the value setter and-/or getter for the target property</param>
        public ColorTransition(System.TimeSpan duration, WritableValue<Color> writableValue) : base(duration,
            writableValue, Interpolation.Lerp)
        {
        }

        /// <summary>
        ///     Polymorphically transition something that has no color property but a readable and writable value set.
        /// </summary>
        /// <param name="duration">The duration of the animation (Total time)</param>
        /// <param name="writableValue">Indicates the value setter and-/or getter for the target property</param>
        /// <param name="from">The starting value for the transition</param>
        /// <param name="to">The goal value for the transition</param>
        public ColorTransition(System.TimeSpan duration, WritableValue<Color> writableValue, Color from,
            Color to) : base(duration, writableValue, Interpolation.Lerp, from, to)
        {
        }

        /// <summary>
        ///     Polymorphically transition something that has no color property but a readable and writable value set.
        /// </summary>
        /// <param name="duration">The duration of the animation (Total time)</param>
        /// <param name="writableValue">Indicates the value setter and-/or getter for the target property</param>
        /// <param name="from">The starting value for the transition</param>
        /// <param name="to">The goal value for the transition</param>
        /// <param name="tickProvider">The tick provider to use</param>
        public ColorTransition(System.TimeSpan duration, WritableValue<Color> writableValue, Color from,
            Color to, ITickProvider tickProvider) : base(duration, writableValue, Interpolation.Lerp, from, to, tickProvider)
        {
        }

        /// <summary>
        ///     Polymorphically transition something that has no color property but a readable and writable value set.
        /// </summary>
        /// <param name="duration">The duration of the animation (Total time)</param>
        /// <param name="writableValue">Indicates the value setter and-/or getter for the target property</param>
        /// <param name="targetFrameRate">The update frequency to use</param>
        public ColorTransition(System.TimeSpan duration, WritableValue<Color> writableValue, double targetFrameRate) :
            base(duration, writableValue, Interpolation.Lerp, targetFrameRate)
        {
        }

        /// <summary>
        ///     Creates the color adapter.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <returns>The value adapter</returns>
        private static WritableValue<Color> CreateAdapter(IColorWriter writer)
        {
            // Every write sets all LEDs at once and asks the device to refresh.
            return new WritableValue<Color>(color =>
            {
                writer.SetColor(color);
                writer.RequestUpdate();
            });
        }

        /// <summary>
        ///     Creates the color adapter, for a single led.
        /// </summary>
        /// <param name="writer">The writer.</param>
        /// <param name="led">The led.</param>
        /// <returns>The value adapter</returns>
        private static WritableValue<Color> CreateAdapter(IColorWriter writer, LedId led)
        {
            return new WritableValue<Color>(color =>
            {
                // Only the given LED is recolored. Each step still triggers a full update request.
                writer.SetColor(led, color);
                writer.RequestUpdate();
            });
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

namespace Tobii.EyeX.Interaction.Modules.LedControl.Animation
{
    /// <summary>
    ///     Provides readable and writable state.
    /// </summary>
    /// <typeparam name="T">The type of value to provide.</typeparam>
    public abstract class InterpolatableValue<T> : IInterpolatable<T>
    {
        /// <summary>
        ///     Gets a readable value.
        /// </summary>
        /// <value>
        ///     The readable.
        /// </value>
        public ReadableValue<T> Readable
        {
            // Each get returns a new delegate that reads Value at call time, not at the time of
            // the get.
            get { return () => Value; }
        }

        /// <summary>
        ///     Gets a writable value.
        /// </summary>
        /// <value>
        ///     The writable.
        /// </value>
        public WritableValue<T> Writable
        {
            // Writes go through the Value property, so a transition targeting this object updates
            // it in place.
            get { return value => Value = value; }
        }

        /// <summary>
        ///     Gets or sets the value.
        /// </summary>
        /// <value>
        ///     The value.
        /// </value>
        public T Value { get; set; }


        /// <summary>
        ///     Initializes a new instance of the <see cref="InterpolatableValue{T}" /> class.
        /// </summary>
        /// <param name="value">The initial value.</param>
        protected InterpolatableValue(T value)
        {
            Value = value;
        }

        /// <summary>
        ///     Gets the lerp (linear interpolation) function associated with this value
        /// </summary>
        /// <value>
        ///     The lerp method for the object type.
        /// </value>
        /// <see cref="Interpolation.Lerp(bool ,bool ,double)"/>
        /// <see cref="Interpolation.Lerp(double, double, double)"/>
        /// <see cref="Interpolation.Lerp(float, float, double)"/>
        /// <see cref="Interpolation.Lerp(byte, byte, double)"/>
        /// <see cref="Interpolation.Lerp(short, short, double)"/>
        /// <see cref="Interpolation.Lerp(int, int, double)"/>
        /// <see cref="Interpolation.Lerp(uint, uint, double)"/>
        /// <see cref="Interpolation.Lerp(long, long, double)"/>
        /// <see cref="Interpolation.Lerp(ulong, ulong, double)"/>
        /// <see cref="Interpolation.Lerp(Color, Color, double)"/>
        /// <see cref="Interpolation.Lerp(Vector2, Vector2, double)"/>
        public abstract Lerp<T> Lerp
        {
            get;
        }
    }
}

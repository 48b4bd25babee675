namespace Tobii.Interaction.Framework
{
    /// <summary>
    /// Wrap a integer value to be interpreted as a boolean.
    /// Note that this wrapper is used in conjunction with raw memory access. This has consequences. 
    /// Firstly; this does not represent a boolean type of any defined 'length'. Execpt for '0' or '1'.
    /// Anything else is both unspecified behavior and implementaiton defined behavior. So don't do try to
    /// access it directly. Always use the implicit conversion.
    /// Do not add any fields to this structure either, since it will break this code.
    /// </summary>
    public struct EyeXBoolean
    {
        /// <summary>
        /// False value.
        /// </summary>
        public const int False = 0;

        /// <summary>
        /// True value.
        /// </summary>
        public const int True = 1;

        /// <summary>
        /// Holds the actual value. No other fields allowed in this structure. Do NOT chache the value!
        /// </summary>
        public int integerValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="EyeXBoolean"/> struct.
        /// </summary>
        /// <param name="booleanValue">
        /// The boolean value.
        /// </param>
        public EyeXBoolean(bool booleanValue)
        {
            // Only 0 or 1 is ever written here, the two values the type defines.
            integerValue = booleanValue ? True : False;
        }

        /// <summary>
        /// Accessor that transforms the raw value into a boolean.
        /// </summary>
        public bool IsTrue
        {
            get
            {
                // Any nonzero value reads as true, so raw memory holding something other than 0 or
                // 1 still converts to true.
                return integerValue != False;
            }
        }

        /// <summary>
        /// Automatically convert to a boolean, just access the IsTrue property.
        /// </summary>
        /// <param name="b">The value to convert to a boolean.</param>
        public static implicit operator bool(EyeXBoolean b)
        {
            // A default-initialized instance holds 0, so it converts to false.
            return b.IsTrue;
        }
    }
}

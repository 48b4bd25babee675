namespace Tobii.EyeX.Model
{
    /// <summary>
    /// Wrapper class for generic pinning of EyeX.Model types.
    /// </summary>
    /// <typeparam name="TObject">The type of object to pin.</typeparam>
    internal class Pin<TObject> : Pin
    {
        /// <summary>
        /// Creates a new pin wrapper.
        /// </summary>
        internal Pin(TObject obj) : base(obj)
        {
        }

        /// <summary>
        /// Gets the pinned object.
        /// </summary>
        public TObject Object
        {
            // The base keeps the object untyped; the constructor only accepts a TObject, so this
            // cast returns the type passed in.
            get { return (TObject) base.Object; }
        }
    }
}

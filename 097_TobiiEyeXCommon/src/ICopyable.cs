namespace Tobii.EyeX.Common
{
    /// <summary>
    ///     An interface implemented by instances that can be copied.
    /// </summary>
    public interface ICopyable<out T> : ICopyableObject
    {
        /// <summary>
        ///     Returns a deep copy of the objects represented by this instance.
        /// </summary>
        /// <returns>A deep copied object.</returns>
        T CreateDeepCopy();
    }

    /// <summary>
    ///     An interface implemented by objects that can be copied.
    /// </summary>
    public interface ICopyableObject
    {
        /// <summary>
        ///     Creates a deep copy of the object.
        /// </summary>
        /// <returns>A copy of the object.</returns>
        /// <remarks>The object itself does not need to handle types deriving from itself, this will be done automatically.</remarks>
        object CreateDeepObjectCopy();
    }
}

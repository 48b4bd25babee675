namespace Tobii.EyeX.Common
{
    /// <summary>
    ///     An interface to be implemented by classes that requires service location ready to be used
    ///     for initialization of the same.
    /// </summary>
    public interface IInitializable
    {
        /// <summary>
        ///     Initializes this instance.
        /// </summary>
        void Initialize();
    }
}

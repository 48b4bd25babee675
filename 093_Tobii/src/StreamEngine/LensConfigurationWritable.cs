namespace Tobii.StreamEngine
{
    /// <summary>
    /// Explicit values 0 and 1 keep the numeric encoding fixed for interop.
    /// </summary>
    public enum LensConfigurationWritable
    {
        /// <summary>
        /// The lens configuration is read only.
        /// </summary>
        Readonly = 0,
        /// <summary>
        /// The lens configuration can be writtten.
        /// </summary>
        Writable = 1,
    }
}

namespace Tobii.Tech.NETCommon.Mathematics.Filtering
{
    #region Using Statements

    using Timing;

    #endregion

    /// <summary>
    /// A filter which operates on timestamped data. The type of data is to be determined by the implementer, and could
    /// e.g. be a Vector4, a Point or a float.
    /// All filters should implement this interface to ensure a common API.
    /// A filter might be stateful, in which case the state <i>might</i> have to be reset - this depends on the implementation.
    /// A filter can be reused as many times as wanted by calling reset between uses.
    /// An example usage of the <c>ITimestampedDataFilter</c> can e.g. be in a ModifierBase class, where the filter is used
    /// to smooth a stream of incoming data, such as eye tracking samples.
    /// </summary>
    /// <typeparam name="T">The data type of the filter.</typeparam>
    public interface ITimestampedDataFilter<T>
    {
        /// <summary>
        /// Process a new input value through the filter.
        /// </summary>
        /// <param name="data">The timestamped data.</param>
        /// <returns>The filtered output.</returns>
        ITimestampedData<T> Process(ITimestampedData<T> data);

        /// <summary>
        /// Resets the filter. Some filters will have a state which needs to be reset in case the tracking is lost
        /// (e.g. via clutching/origin reset).
        /// </summary>
        void Reset();
    }
}

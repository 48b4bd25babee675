namespace Tobii.EyeX.Framework.States.Helpers
{
    /// <summary>
    /// Interface for exposing metadata for containted state data. Path and a methods for updating the value from a state bag
    /// </summary>
    internal interface IStateValueContainerMetadata
    {
        /// <summary>
        /// Replaces the contained value with the value taken from the given bag.
        /// </summary>
        void UpdateValue(IStateBag stateBag);
        PropertyPath Path { get; }
    }

    /// <summary>
    /// Holds a typed state value that can be read and set.
    /// </summary>
    public interface IStateValueContainer<T>
    {
        T Value { get; set; }
    }
}

namespace Tobii.EyeX.Framework.States
{
    /// <summary>
    /// Interface for a simple state store that provides and observes states
    /// </summary>
    public interface ISimpleStateStore : IStateProvider, IStateGetter,  IStateObserver
    {
        /// <summary>
        /// Start acting as provider and store or the supplied path.
        /// </summary>
        /// <param name="pathToStore">Path to provide and store.</param>
        void AddPath(PropertyPath pathToStore);
    }
}

namespace Tobii.EyeX.Framework.States
{
    /// <summary>
    /// Interface for state manager.
    /// </summary>
    public interface IStateManager : IHieararchicalStateProvider, IStateSetter, IStateResetter
    {
        /// <summary>
        /// Adds an observer that is notified of changes on its observed paths.
        /// </summary>
        void AddObserver(IStateObserver observer);

        /// <summary>
        /// Removes an observer that was added with AddObserver.
        /// </summary>
        void RemoveObserver(IStateObserver observer);
    }
}

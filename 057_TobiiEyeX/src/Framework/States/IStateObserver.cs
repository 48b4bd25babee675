using System.Collections.Generic;

namespace Tobii.EyeX.Framework.States
{
    /// <summary>
    /// An interface for classes observing state.
    /// </summary>
    public interface IStateObserver
    {
        /// <summary>
        /// Returns an enumerable of all observed paths.
        /// </summary>
        IEnumerable<PropertyPath> ObservesPaths { get; }

        /// <summary>
        /// The state observer acts as a store and thereby is unaffected by resets.
        /// </summary>
        bool IsStore { get; }

        /// <summary>
        /// Is called when state observed has changed.
        /// </summary>
        /// <param name="stateBag"></param>
        void StateChanged(IStateBag stateBag);
    }
}

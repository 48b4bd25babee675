using System;

namespace Tobii.EyeX.Framework.States
{
    /// <summary>
    /// Client side state host
    /// </summary>
    public interface IClientStateHost : IStateSetter, IStateGetter, IStateObserver, IStateMessenger, IDisposable
    {
        /// <summary>
        /// Observe state on the path
        /// </summary>
        /// <param name="pathToObserve">The state path to observe</param>
        void ObservePath(PropertyPath pathToObserve);

        /// <summary>
        /// Stop current observation of the state path
        /// </summary>
        /// <param name="pathToStopObserving">The state path to stop observing</param>
        bool StopObservePath(PropertyPath pathToStopObserving);
    }
}

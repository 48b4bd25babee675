/*
 * Wraps one path as both provider and observer of a state manager, sending reads to onGetState and
 * change notifications to onStateChanged. It registers itself in the constructor and offers no way
 * to unregister.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tobii.EyeX.Framework.States.Helpers
{
    /// <summary>
    /// Helper class to simplify handling and observing state at one property path.
    /// </summary>
    public class SimpleStateHandler : IStateProvider, IStateGetter, IStateObserver
    {
        private readonly string _path;

        private readonly Func<PropertyPath, Task<IStateBag>> _onGetState;
        private readonly Action<IStateBag> _onStateChanged;

        public SimpleStateHandler(IStateManager stateManager, string path, Func<PropertyPath, Task<IStateBag>> onGetState, Action<IStateBag> onStateChanged)
        {
            _path = path;

            _onGetState = onGetState;
            _onStateChanged = onStateChanged;

            stateManager.AddProvider(this);
            stateManager.AddObserver(this);
        }

        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            return _onGetState.Invoke(pathToState);
        }

        /// <summary>
        /// The path string becomes a PropertyPath by implicit conversion, and each read builds a
        /// new one-element list.
        /// </summary>
        public IEnumerable<PropertyPath> ProvidesPaths => new List<PropertyPath> {_path};

        public IEnumerable<PropertyPath> ObservesPaths => new List<PropertyPath> {_path};

        /// <summary>
        /// As a non-store, StateManager.SetState notifies it asynchronously, after the stores have
        /// been notified.
        /// </summary>
        public bool IsStore => false;

        public void StateChanged(IStateBag stateBag)
        {
            _onStateChanged.Invoke(stateBag);
        }
    }
}

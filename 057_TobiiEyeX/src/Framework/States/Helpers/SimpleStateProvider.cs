/*
 * Serves state from one getter delegate per path. ProvideForState registers a getter, GetState
 * runs it on request and wraps the result in a state bag, and PushState runs it and writes the
 * value into the manager. The provider registers with the manager in its constructor.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Tobii.EyeX.Common;

namespace Tobii.EyeX.Framework.States.Helpers
{
    /// <summary>
    /// Helper class to simplify providing straight-forward state one path at a time, may also be used as a base class.
    /// </summary>
    public class SimpleStateProvider : IStateProvider
    {
        private readonly IStateManager _stateManager;

        private readonly ConcurrentDictionary<PropertyPath, Func<object>> _providesStates = new ConcurrentDictionary<PropertyPath, Func<object>>();
        private readonly List<PropertyPath> _providesPaths = new List<PropertyPath>();

        public SimpleStateProvider(IStateManager stateManager)
        {
            _stateManager = stateManager;
            _stateManager.AddProvider(this);
        }

        public bool ProvideForState(PropertyPath path, Func<object> getValueForPath)
        {
            // A duplicate path returns false and keeps the first getter; only a successful add
            // appends to the path list, so no path is listed twice.
            if (_providesStates.TryAdd(path, getValueForPath))
            {
                _providesPaths.Add(path);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Force a push of state.
        /// </summary>
        /// <param name="path"></param>
        public void PushState(PropertyPath path)
        {
            Func<object> getValue = GetValueFunc(path);
            // A path with no registered getter is ignored without error.
            if (getValue != null)
            {
                _stateManager.SetStateValue(path, getValue());
            }
        }
        
        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            Func<object> getValue = GetValueFunc(pathToState);
            // An unregistered path yields a completed task with a null bag, which
            // StateManager.GetState reads as no state from this provider; the getter runs
            // synchronously.
            return Task.FromResult<IStateBag>(getValue != null ? StateBag.CreateForValue(pathToState, getValue()) : null);
        }

        protected Func<object> GetValueFunc(PropertyPath path)
        {
            Func<object> getValue;
            _providesStates.TryGetValue(path, out getValue);
            return getValue;
        }

        public IEnumerable<PropertyPath> ProvidesPaths => _providesPaths;
    }
}

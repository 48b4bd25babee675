/*
 * Hands out value containers bound to state paths, keeps at most one container per path, and
 * routes the manager's change notifications to the matching container. The client registers itself
 * as an observer when it is constructed. Each new container is then seeded with the manager's
 * current state. GetState and SetState pass straight through to the manager.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Tobii.EyeX.Framework.States.Helpers
{
    public class StateValueContainerClient : IStateObserver, IStateGetter, IStateSetter
    {
        private readonly IStateManager _manager;
        private readonly ConcurrentDictionary<PropertyPath, IStateValueContainerMetadata> _containers =
            new ConcurrentDictionary<PropertyPath, IStateValueContainerMetadata>();

        public StateValueContainerClient(IStateManager manager)
        {
            _manager = manager;
            // The observed paths are read from the container map, so they grow as containers are
            // handed out after registration.
            manager.AddObserver(this);
        }

        public IStateValueContainer<T> GetContainer<T>(PropertyPath path)
        {
            var container = new StateValueContainer<T>(path, _manager);
            if (!SetupContainer(container, path))
                return null;

            return container;
        }

        /// <summary>
        /// Returns a dummy holding fallbackValue if the path already has a container or the manager
        /// has no state for it.
        /// </summary>
        public IStateValueContainer<T> GetContainerOrDummy<T>(PropertyPath path, T fallbackValue)
        {
            var container = new StateValueContainer<T>(path, _manager);
            if (!SetupContainer(container, path, false))
                return new DummyContainer<T>(fallbackValue);

            return container;
        }

        public IStateValueContainer<T> GetNotifyingContainer<T>(PropertyPath path)
        {
            var container = new NotifyingStateValueContainer<T>(path, _manager);
            // Returns null if a container for this path was already handed out.
            if (!SetupContainer(container, path))
                return null;

            return container;
        }

        public NotifyingRawStateValueContainer GetRawContainer(PropertyPath path)
        {
            var container = new NotifyingRawStateValueContainer(path, _manager);
            if (!SetupContainer(container, path))
                return null;

            return container;
        }

        /// <summary>
        /// TryAdd rejects a second container for the same path, so only the first request for a
        /// path succeeds.
        /// </summary>
        private bool SetupContainer(IStateValueContainerMetadata container, PropertyPath path, bool setupEvenIfValueNotPresent = true)
        {
            if (!_containers.TryAdd(container.Path, container))
                return false;

            // Waits synchronously for the manager's current state for the path.
            IStateBag state = _manager.GetState(path).Result;
            if (state == null && !setupEvenIfValueNotPresent)
            {
                // Undoes the registration, so a later request for this path can try again.
                _containers.TryRemove(container.Path, out _);
                return false;
            }

            // With the default flag, this runs even when the state is null.
            container.UpdateValue(state);

            return true;
        }


        public Task<IStateBag> GetState(PropertyPath pathToState)
        {
            return _manager.GetState(pathToState);
        }

        public Task SetState(IStateBag stateBag)
        {
            return _manager.SetState(stateBag);
        }

        /// <summary>
        /// ConcurrentDictionary.Keys returns a snapshot taken at the time of the read.
        /// </summary>
        public IEnumerable<PropertyPath> ObservesPaths => _containers.Keys;
        public bool IsStore => false;

        public void StateChanged(IStateBag stateBag)
        {
            // A bag whose RepresentsNode has no registered container is ignored.
            if (_containers.TryGetValue(stateBag.RepresentsNode, out var container))
                container.UpdateValue(stateBag);
        }
    }
}

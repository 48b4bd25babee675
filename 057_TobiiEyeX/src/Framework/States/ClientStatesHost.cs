/*
 * Sits between an IStateManager and external observers. It registers itself with the manager on
 * construction, forwards SetState and GetState unchanged, and re-raises each StateChanged call as
 * ObservedStateChanged. ObservePath and StopObservePath keep a per-path reference count. For
 * "userPresence" and "status.faceid" they also write 1 or -1 to a matching subscriber-count path
 * through the manager. Disposal writes the negated leftover counts for those two paths, then
 * unregisters from the manager.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Framework.States.Helpers;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Framework.States
{
    /// <summary>
    /// Distributes observed state changes from an <see cref="IStateManager"/> to external observers, delegates <see cref="IStateSetter.SetState"/>
    /// calls to the <see cref="IStateManager"/>, and counts the observers of each path observed through
    /// <see cref="IStateObserver.ObservePath"/> and <see cref="IStateObserver.StopObservePath"/>.
    /// Other client state get calls are forwarded directly to the <see cref="IStateManager"/> instance.
    /// </summary>
    public class ClientStatesHost : DisposableBase, IClientStateHost
    {
        private readonly IStateManager _manager;
        private readonly object _pathsLock = new object();
        /// <summary>
        /// Keyed by path string. Each entry holds the number of outstanding ObservePath calls and
        /// the PropertyPath from the first call. Updates run under _pathsLock, so a read followed
        /// by a replace of a count cannot interleave with another.
        /// </summary>
        private readonly ConcurrentDictionary<string, Tuple<int, PropertyPath>> _observedPaths = new ConcurrentDictionary<string, Tuple<int, PropertyPath>>();
        
        public ClientStatesHost(IStateManager manager)
        {
            _manager = manager;
            // Undone by RemoveObserver in DisposeManagedResources.
            _manager.AddObserver(this);
        }

        public Task SetState(IStateBag stateBag)
        {
            return _manager.SetState(stateBag);
        }

        public Task<IStateBag> GetState(PropertyPath path)
        {
            return _manager.GetState(path);
        }

        /// <summary>
        /// Returns a new list with one PropertyPath per distinct observed path, whatever its count.
        /// </summary>
        public IEnumerable<PropertyPath> ObservesPaths => _observedPaths.Values.Select(countPath => countPath.Item2).ToList();

        public bool IsStore => false;

        public void StateChanged(IStateBag stateBag)
        {
            ObservedStateChanged.Raise(this, new StateChangedEventArgs(stateBag));
        }

        public void ObservePath(PropertyPath pathToObserve)
        {
            lock (_pathsLock)
            {
                if (_observedPaths.ContainsKey(pathToObserve.Path))
                {
                    // Tuple is immutable, so the entry is replaced. For example, observing
                    // "userPresence" twice leaves count 2 with the first call's PropertyPath.
                    _observedPaths[pathToObserve.Path] = new Tuple<int, PropertyPath>(_observedPaths[pathToObserve.Path].Item1 + 1, _observedPaths[pathToObserve.Path].Item2);
                }
                else
                {
                    _observedPaths[pathToObserve.Path] = new Tuple<int, PropertyPath>(1, pathToObserve);
                }
            }

            // SetStateValue blocks until the manager's SetState task completes. Here it runs after
            // the lock is released.
            if (pathToObserve.Path == "userPresence")
            {
                this.SetStateValue((PropertyPath)"signal.presence.updateSubscriberCount", 1);
            }
            else if (pathToObserve.Path == "status.faceid")
            {
                this.SetStateValue((PropertyPath)"signal.faceid.updateSubscriberCount", 1);
            }
        }

        public bool StopObservePath(PropertyPath pathToStopObserving)
        {
            lock (_pathsLock)
            {
                // A path that was never observed returns false without writing any subscriber
                // count.
                if (!_observedPaths.ContainsKey(pathToStopObserving.Path)) return false;
                // Unlike in ObservePath, the -1 is written while the lock is held, before the
                // local count changes.
                if (pathToStopObserving.Path == "userPresence")
                {
                    this.SetStateValue((PropertyPath)"signal.presence.updateSubscriberCount", -1);
                }
                else if (pathToStopObserving.Path == "status.faceid")
                {
                    this.SetStateValue((PropertyPath)"signal.faceid.updateSubscriberCount", -1);
                }

                // At count 1 the entry is removed and the TryRemove result is returned. Otherwise
                // the count drops by one, e.g. 3 becomes 2, and true is returned.
                if (_observedPaths[pathToStopObserving.Path].Item1 == 1)
                {
                    return _observedPaths.TryRemove(pathToStopObserving.Path, out _);
                }
                else
                {
                    _observedPaths[pathToStopObserving.Path] = new Tuple<int, PropertyPath>(_observedPaths[pathToStopObserving.Path].Item1 - 1, _observedPaths[pathToStopObserving.Path].Item2);
                }
            }
            return true;
        }

        public event EventHandler<StateChangedEventArgs> ObservedStateChanged;

        /// <summary>
        /// Releases the subscriber counts still held for observed signal paths and
        /// stops observing the <see cref="IStateManager"/>.
        /// </summary>
        protected override void DisposeManagedResources()
        {
            // Writes the negated remaining count in one step, e.g. -2 when two "userPresence"
            // observations were never stopped.
            if (_observedPaths.TryGetValue("userPresence", out var presenceObservers))
            {
                this.SetStateValue((PropertyPath)"signal.presence.updateSubscriberCount", -presenceObservers.Item1);
            }
            if (_observedPaths.TryGetValue("status.faceid", out var faceidObservers))
            {
                this.SetStateValue((PropertyPath)"signal.faceid.updateSubscriberCount", -faceidObservers.Item1);
            }

            // Undoes the AddObserver made in the constructor.
            _manager.RemoveObserver(this);
            base.DisposeManagedResources();
        }
    }
}

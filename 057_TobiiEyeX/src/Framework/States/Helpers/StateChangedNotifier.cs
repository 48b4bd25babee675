/*
 * Turns the state manager's observer callbacks into a plain .NET event raised with each incoming
 * bag. Registration is lazy and counted in the event accessors: the first handler added attaches
 * to the manager, and removing the last one detaches it. ObservesPaths returns the live list, so
 * AddPath changes what the manager matches on later notifications.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Framework.States.Helpers
{
    /// <summary>
    /// Helper class to simplify observing state. Will fire on first observed field of any path and observe all observed fields.
    /// Consider using <see cref="SimpleStateChangedNotifier{T}"/> or <see cref="SimpleStateChangedObservable{T}"/>
    /// for simple notification operations.
    /// </summary>
    public class StateChangedNotifier : IStateObserver, IStateMessenger
    {
        private readonly IStateManager _stateManager;
        /// <summary>
        /// Goes up on every add and down on every remove, even for duplicate handlers.
        /// </summary>
        private int _observerCount;

        private readonly List<PropertyPath> _pathsToObserve = new List<PropertyPath>();

        public StateChangedNotifier(IStateManager stateManager, IEnumerable<PropertyPath> pathsToObserve)
        {
            _stateManager = stateManager;

            _pathsToObserve.AddRange(pathsToObserve);
        }

        public void AddPath(PropertyPath path)
        {
            _pathsToObserve.Add(path);
        }

        private event EventHandler<StateChangedEventArgs> _internalObservedStateChanged;
        public event EventHandler<StateChangedEventArgs> ObservedStateChanged
        {
            add
            {
                _internalObservedStateChanged += value;

                if (++_observerCount == 1)
                {
                    _stateManager.AddObserver(this);
                }
            }
            remove
            {
                _internalObservedStateChanged -= value;

                // A remove with no earlier add also lands here, detaches, and resets the count to
                // zero.
                if (--_observerCount > 0)
                {
                    return;
                }

                _stateManager.RemoveObserver(this);
                _observerCount = 0;
            }
        }

        public IEnumerable<PropertyPath> ObservesPaths => _pathsToObserve;

        public bool IsStore => false;

        public void StateChanged(IStateBag stateBag)
        {
            // As a non-store observer, this runs from StateManager's per-observer Task.Run
            // dispatch.
            _internalObservedStateChanged.Raise(this, new StateChangedEventArgs(stateBag));
        }
    }
}

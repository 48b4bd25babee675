/*
 * Turns the provider into a store. Each path given to BeStoreForState is both provided by its
 * getter and observed, and incoming bags for that path are unwrapped to the registered type and
 * passed to a typed callback. Because IsStore is true, StateManager.SetState notifies it under the
 * write lock, before the other observers.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;

namespace Tobii.EyeX.Framework.States.Helpers
{
    /// <summary>
    /// Helper class to simplify making a provider and observer with data storing capacity.
    /// </summary>
    public class SimpleStateStore : SimpleStateProvider, IStateObserver
    {
        private readonly List<PropertyPath> _storesPaths = new List<PropertyPath>();
        /// <summary>
        /// For each path this holds the callback that casts object to T, the type used to read the
        /// bag, and whether unchanged values are skipped.
        /// </summary>
        private readonly ConcurrentDictionary<PropertyPath, Tuple<Action<object>, Type, bool>> _storesStates = new ConcurrentDictionary<PropertyPath, Tuple<Action<object>, Type, bool>>();

        public SimpleStateStore(IStateManager stateManager)
            : base(stateManager)
        {
            stateManager.AddObserver(this);
        }

        public void BeStoreForState<T>(PropertyPath path, Func<object> getValueForPath, Action<T> valueChangedForPath, bool detectChangedValue)
        {
            // If the path is already provided, ProvideForState returns false and the store entry
            // is never added.
            if (ProvideForState(path, getValueForPath) && _storesStates.TryAdd(path, Tuple.Create<Action<object>, Type, bool>(value => valueChangedForPath((T) value), typeof (T), detectChangedValue)))
            {
                _storesPaths.Add(path);
            }
        }

        public IEnumerable<PropertyPath> ObservesPaths => _storesPaths;

        public bool IsStore => true;
        public void StateChanged(IStateBag stateBag)
        {
            // Only a bag whose node is exactly a registered path is handled; bags for parent or
            // child paths are ignored.
            PropertyPath observedPath = stateBag.RepresentsNode;

            Tuple<Action<object>, Type, bool> bundle;
            if (!_storesStates.TryGetValue(observedPath, out bundle))
            {
                return;
            }

            Type type = bundle.Item2;

            object value;
            // The value is looked up under the path's last segment, using the registered type.
            if (!stateBag.Data.TryGetValue(observedPath.Leaf().Path, type, out value))
            {
                return;
            }

            Action<object> action = bundle.Item1;

            if (bundle.Item3)
            {
                Func<object> func = GetValueFunc(observedPath);
                if (func == null)
                {
                    return;
                }
                object otherValue = func.Invoke();
                // Returns when both values are null or the getter's value equals the incoming one;
                // e.g. getter 5 and incoming 5 skips, getter null and incoming 3 calls back.
                if ((otherValue == null || otherValue.Equals(value)) && (otherValue != null || value == null))
                {
                    return;
                }
                action.Invoke(value);
            }
            else
            {
                action.Invoke(value);
            }
        }
    }
}

/*
 * Wraps a property bag stored at one state path as an IDictionary<string, TValue> and keeps a
 * local copy of it. Reads first reload the copy when it has been marked stale, which StateChanged
 * does whenever the path changes, but only if auto-sync-from-read is enabled. Writes change the
 * local copy and, if auto-sync-to-write is enabled, try to push the whole dictionary back to the
 * store. SyncToState and SyncFromState do the transfers explicitly; the Try variants return false
 * instead of throwing.
 */
using System;
using System.Collections.Generic;
using Tobii.EyeX.Common.PropertyBag;
using Tobii.EyeX.Framework.States;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.EyeTracking.StateComponents
{
    public sealed class StateDictionary<TValue> : IDictionary<string, TValue>, IStateObserver
    {
        public const int DefaultTimeoutMilliseconds = 2000;

        private readonly IStateGetter _getter;
        private readonly IStateSetter _setter;
        private readonly bool _autoSyncToStateOnWrite;
        private readonly bool _autoSyncFromStateOnRead;

        /// <summary>
        /// This is replaced by a new instance on every sync from state, so references to its Keys
        /// or Values collections keep showing the old contents.
        /// </summary>
        private IDictionary<string, TValue> _dictionary;
        /// <summary>
        /// Starts true and is cleared by any successful sync in either direction. Only StateChanged
        /// sets it again.
        /// </summary>
        private bool _invalidated = true;

        public StateDictionary(
            PropertyPath path,
            IStateGetter getter,
            IStateSetter setter,
            bool autoSyncToStateOnWrite = false,
            bool autoSyncFromStateOnRead = false)
        {
            if (path == null)
            {
                throw new ArgumentNullException(nameof(path));
            }
            if (getter == null)
            {
                throw new ArgumentNullException(nameof(getter));
            }
            if (setter == null)
            {
                throw new ArgumentNullException(nameof(setter));
            }

            Path = path;
            _getter = getter;
            _setter = setter;
            _autoSyncFromStateOnRead = autoSyncFromStateOnRead;
            _autoSyncToStateOnWrite = autoSyncToStateOnWrite;

            // When nothing can be read from the path yet, the store is initialized with an empty
            // dictionary so later reads and writes have data to work with. Data that is stored but
            // cannot be read is left in place.
            try
            {
                // Loads the store into the local copy. This throws when nothing is stored at the
                // path, or when a stored property cannot be converted to TValue.
                SyncFromState();
            }
            catch (Exception)
            {
                // On failure the local copy starts empty and is treated as current, so reads do
                // not keep retrying the failed load.
                _dictionary = new Dictionary<string, TValue>(0);
                _invalidated = false;
                // An empty bag is written only when no bag exists at the path. A bag that exists
                // but could not be converted stays in the store untouched.
                if (!_getter.TryGetStateValue(out IPropertyBag _, Path))
                {
                    SyncToState();
                }
            }
        }

        public PropertyPath Path { get; }

        public void SyncFromState()
        {
            _dictionary = ReadDictionary(_getter, Path);
            _invalidated = false;
        }

        public bool TrySyncFromState()
        {
            try
            {
                SyncFromState();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public void SyncToState(int timeoutMilliseconds = DefaultTimeoutMilliseconds)
        {
            // Writes the whole dictionary and not just the changed entries. It throws
            // TimeoutException if the setter does not finish within the timeout, and in that case
            // _invalidated is left as it was.
            WriteDictionary(_setter, Path, _dictionary, timeoutMilliseconds);
            _invalidated = false;
        }

        public bool TrySyncToState(int timeoutMilliseconds = DefaultTimeoutMilliseconds)
        {
            try
            {
                SyncToState(timeoutMilliseconds);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public TValue this[string key]
        {
            get
            {
                SyncFromStateIfInvalidated();
                return _dictionary[key];
            }
            set
            {
                SyncFromStateIfInvalidated();
                // If the auto push fails, the change stays local. It can be overwritten when a
                // later StateChanged causes a reload.
                _dictionary[key] = value;
                if (_autoSyncToStateOnWrite)
                {
                    TrySyncToState();
                }
            }
        }

        public int Count
        {
            get
            {
                SyncFromStateIfInvalidated();
                return _dictionary.Count;
            }
        }

        public bool IsReadOnly => false;

        public ICollection<string> Keys
        {
            get
            {
                SyncFromStateIfInvalidated();
                return _dictionary.Keys;
            }
        }

        public ICollection<TValue> Values
        {
            get
            {
                SyncFromStateIfInvalidated();
                return _dictionary.Values;
            }
        }

        public void Add(KeyValuePair<string, TValue> item)
        {
            SyncFromStateIfInvalidated();
            // Dictionary.Add throws on a duplicate key; the push to the store is then skipped.
            _dictionary.Add(item);
            if (_autoSyncToStateOnWrite)
            {
                TrySyncToState();
            }
        }

        public void Add(string key, TValue value)
        {
            SyncFromStateIfInvalidated();
            _dictionary.Add(key, value);
            if (_autoSyncToStateOnWrite)
            {
                TrySyncToState();
            }
        }

        public void Clear()
        {
            SyncFromStateIfInvalidated();
            _dictionary.Clear();
            if (_autoSyncToStateOnWrite)
            {
                TrySyncToState();
            }
        }

        public bool Contains(KeyValuePair<string, TValue> item)
        {
            SyncFromStateIfInvalidated();
            return _dictionary.Contains(item);
        }

        public bool ContainsKey(string key)
        {
            SyncFromStateIfInvalidated();
            return _dictionary.ContainsKey(key);
        }

        public void CopyTo(KeyValuePair<string, TValue>[] array, int arrayIndex)
        {
            SyncFromStateIfInvalidated();
            _dictionary.CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<string, TValue>> GetEnumerator()
        {
            SyncFromStateIfInvalidated();
            // The sync happens when the enumerator is requested, not on each MoveNext.
            return _dictionary.GetEnumerator();
        }

        public bool Remove(KeyValuePair<string, TValue> item)
        {
            SyncFromStateIfInvalidated();
            var removed = _dictionary.Remove(item);
            if (_autoSyncToStateOnWrite)
            {
                TrySyncToState();
            }
            return removed;
        }

        public bool Remove(string key)
        {
            SyncFromStateIfInvalidated();
            var removed = _dictionary.Remove(key);
            if (_autoSyncToStateOnWrite)
            {
                TrySyncToState();
            }
            return removed;
        }

        /// <summary>
        /// This is the only read that turns a failed reload into a false result. All other reads
        /// let the exception from ReadDictionary propagate.
        /// </summary>
        public bool TryGetValue(string key, out TValue value)
        {
            try
            {
                SyncFromStateIfInvalidated();
            }
            catch (Exception)
            {
                value = default(TValue);
                return false;
            }

            return _dictionary.TryGetValue(key, out value);
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            SyncFromStateIfInvalidated();
            return _dictionary.GetEnumerator();
        }

        private void SyncFromStateIfInvalidated()
        {
            // When auto-sync-from-read is off, the local copy is never reloaded implicitly, even
            // after the store changes.
            if (_autoSyncFromStateOnRead && _invalidated)
            {
                SyncFromState();
            }
        }

        public static IDictionary<string, TValue> ReadDictionary(IStateGetter getter, PropertyPath path)
        {
            // A missing bag at the path throws rather than producing an empty dictionary.
            if (!getter.TryGetStateValue(out IPropertyBag props, path))
            {
                throw new Exception($"Failed to get data from path: {path.Path}");
            }

            var properties = props.GetProperties();
            var dict = new Dictionary<string, TValue>(properties.Length);
            properties.ForEach(p =>
            {
                var value = p.GetConvertedValue<TValue>();
                // Each property becomes one entry, converted to TValue. A conversion failure or a
                // repeated property name throws, and the current local copy is kept.
                dict.Add(p.Name, value);
            });
            return dict;
        }

        public static void WriteDictionary(
            IStateSetter setter, PropertyPath path, IDictionary<string, TValue> dictionary, int timeoutMilliseconds = DefaultTimeoutMilliseconds)
        {
            var propertyBag = CreatePropertyBagFromDictionary(dictionary);
            var task = setter.SetState(StateBag.CreateForValue(path, propertyBag));

            // Blocks the calling thread for up to the timeout. A faulted setter task is rethrown
            // by Wait.
            if (!task.Wait(timeoutMilliseconds))
            {
                throw new TimeoutException($"Unable to set state witin timeout: {timeoutMilliseconds} ms");
            }
        }

        public IPropertyBag ToPropertyBag()
        {
            SyncFromStateIfInvalidated();
            // Passes this wrapper rather than the inner dictionary, so keys and values are read
            // through the members above.
            return CreatePropertyBagFromDictionary(this);
        }

        private static IPropertyBag CreatePropertyBagFromDictionary<TVal>(IDictionary<string, TVal> dictionary)
        {
            var result = new PropertyBagBuilder();
            foreach (var key in dictionary.Keys)
            {
                // Each entry is declared with the class's TValue as its type, whatever the
                // method's TVal argument is.
                result.Add(key, dictionary[key], typeof(TValue));
            }
            return result.Build();
        }

        #region IStateObserver

        public void StateChanged(IStateBag stateBag)
        {
            // Only marks the copy as stale. The reload is deferred to the next read and happens
            // only with auto-sync-from-read enabled.
            _invalidated = true;
        }

        public IEnumerable<PropertyPath> ObservesPaths => new[] { Path };

        /// <summary>
        /// Reports itself as a store only when it reloads from the store on read.
        /// </summary>
        public bool IsStore => _autoSyncFromStateOnRead;

        #endregion IStateObserver
    }
}

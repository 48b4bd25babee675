/*
 * Provides state values for paths, either computed on demand or held in containers, and lets each
 * path also be served under a parameter root written as "{param}". Subclasses register paths
 * through AddValueByGetter and AddValueByContainer. Activate then copies every unrooted provided
 * path under the parameter's root, GetState strips that root again to find the registered getter,
 * and DeActivate removes the rooted copies. Needed paths flagged for pre-evaluation are likewise
 * expanded per parameter by PreEvaluateEligibility. All bookkeeping lives in concurrent
 * dictionaries that these methods share.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Framework.States.Components
{
    public abstract class ValueStateComponentBase : ICompetingStateProvider
    {
        /// <summary>
        /// A true flag marks a template path that PreEvaluateEligibility re-roots under each
        /// parameter; NeedsPaths hides such templates.
        /// </summary>
        protected readonly ConcurrentDictionary<PropertyPath, bool> _needsPaths = new ConcurrentDictionary<PropertyPath, bool>();
        /// <summary>
        /// Keys are active parameters; values are only ever set to true, and IsActive checks for
        /// any key.
        /// </summary>
        protected readonly ConcurrentDictionary<string, bool> _isActiveForPaths = new ConcurrentDictionary<string, bool>();
        /// <summary>
        /// Holds registered paths and their parameter-rooted copies; only presence matters, since
        /// values are only ever true.
        /// </summary>
        protected readonly ConcurrentDictionary<PropertyPath, bool> _providesForPaths = new ConcurrentDictionary<PropertyPath, bool>();
        /// <summary>
        /// Keyed only by registered paths as given, which GetState reaches after stripping any
        /// parameter root.
        /// </summary>
        protected readonly ConcurrentDictionary<PropertyPath, IValueGetter> _providesByGetter = new ConcurrentDictionary<PropertyPath, IValueGetter>();

        protected ValueStateComponentBase()
        {
            // Generic equals 2000; subclasses may change it through the protected setter.
            Rank = (int) StateComponentRank.Generic;
        }

        protected void AddNeededPath(PropertyPath path, bool requiresPreEvaluationWithParam)
        {
            // TryAdd keeps the first flag if the same path is added twice.
            _needsPaths.TryAdd(path, requiresPreEvaluationWithParam);
        }

        protected void RemoveNeededPath(PropertyPath path)
        {
            _needsPaths.Remove(path);
        }


        protected ValueGetter<T> AddValueByGetter<T>(PropertyPath path, Func<string, T> getterFunc, IStateSetter setter = null)
        {
            var valueGetter = new ValueGetter<T>(path, getterFunc, setter);

            // Both maps use TryAdd, so registering a path again keeps the first getter and the
            // returned new one is never served.
            _providesForPaths.TryAdd(path, true);
            _providesByGetter.TryAdd(path, valueGetter);
            return valueGetter;
        }

        protected ValueContainer<T> AddValueByContainer<T>(PropertyPath path, T initialValue, IStateSetter setter, string param = null)
        {
            // With a param, the container publishes under the rooted path but is looked up by the
            // plain key, and it answers only GetState calls rooted at that same param.
            var valueContainer = new ValueContainer<T>(path, initialValue, setter, param);

            _providesForPaths.TryAdd(path, true);
            _providesByGetter.TryAdd(path, valueContainer);
            return valueContainer;
        }

        public virtual Task<IStateBag> GetState(PropertyPath pathToState)
        {
            if (_providesForPaths.ContainsKey(pathToState))
            {
                var getterPath = pathToState;
                var root = pathToState.Root();
                var param = string.Empty;
                // Example: "{42}.a.b" yields param "42" and getter path "a.b" without its root; an
                // unrooted path keeps param empty. Trim strips every leading and trailing brace.
                if (root.Path.StartsWith("{"))
                {
                    param = root.Path.Trim('{', '}');
                    getterPath = pathToState.DropRoot();
                }

                // The stripped path must have been registered through AddValueByGetter or
                // AddValueByContainer, because the indexer needs the key to exist.
                var replyStateBag = StateBag.CreateForValue(pathToState, _providesByGetter[getterPath].GetValue(param));
                return Task.FromResult((IStateBag) replyStateBag);
            }

            // Paths not provided complete with a null bag rather than a faulted task.
            return Task.FromResult((IStateBag) null);
        }

        public IEnumerable<PropertyPath> ProvidesPaths
        {
            // ToList snapshots the keys so callers never enumerate the live dictionary.
            get { return _providesForPaths.Select(kvp => kvp.Key).ToList(); }
        }

        public IEnumerable<PropertyPath> NeedsPaths
        {
            // Only flag-false entries: plain needs and the per-parameter copies made during
            // pre-evaluation.
            get { return _needsPaths.Where(kvp => kvp.Value == false).Select(kvp => kvp.Key).ToList(); }
        }

        public int Rank { get; protected set; }
        public abstract bool EvaluateEligibility(string param, out IStateComponentEvaluationError evaluationError);

        public virtual bool PreEvaluateEligibility(string param)
        {
            var needsById = _needsPaths.Where(kvp => kvp.Value == true).Select(kvp => kvp.Key).ToList();
            if (needsById.Any())
                return needsById.Aggregate(false, (current, path) => current | _needsPaths.TryAdd(path.AddRoot("{" + param + "}"), false));
            return false;
        }

        public virtual bool Activate(string param)
        { 
            bool paramExists;
            // Already active for this param: nothing to copy, so report false.
            if (_isActiveForPaths.TryGetValue(param, out paramExists) && paramExists)
                return false;

            // TryAdd fails if another thread added the param in between, which also reports false.
            if (_isActiveForPaths.TryAdd(param, true))
            {
                //Add provides with param in path
                foreach (var path in _providesForPaths.Select(kvp=> kvp.Key).Where(path => path.Root().Path.StartsWith("{") == false).ToList())
                {
                    // Example: with "a.b" registered and param "x", the "{x}"-rooted copy of "a.b"
                    // becomes provided; already rooted paths are skipped, so copies are never
                    // rooted twice.
                    _providesForPaths.TryAdd(path.AddRoot("{" + param + "}"), true);
                }
                return true;
            }
            return false;
        }

        public virtual bool DeActivate(string param)
        { 
            // An unknown param returns false without touching any paths.
            if (_isActiveForPaths.ContainsKey(param) == false)
                return false; 

             
            //Remove provides with param as root
            foreach (var path in _providesForPaths.Select(kvp => kvp.Key).Where(path => path.Root().Path == "{" + param + "}").ToList())
            {
                _providesForPaths.Remove(path);
            } 
            // Needs rooted at the same param are dropped too, including copies made by
            // PreEvaluateEligibility.
            foreach (var path in _needsPaths.Where(kvp => (kvp.Key.Root().Path == "{" + param + "}")).Select(kvp => kvp.Key).ToList())
            {
                _needsPaths.Remove(path);
            }

            _isActiveForPaths.Remove(param);

            return true;
        }

        public bool IsActive
        {
            // True while at least one param remains active.
            get { return _isActiveForPaths.Any(); }
        }

        public virtual bool NeedsReEvaluation(string param)
        {
            // Default never asks for re-evaluation; subclasses override it.
            return false;
        }

        protected class ValueContainer<T> : IValueGetter
        {
            private readonly PropertyPath _path;
            private readonly string _id;
            private readonly IStateSetter _stateSetter;
            private T _value;

            public ValueContainer(PropertyPath path, T initialValue, IStateSetter stateSetter = null, string id = null)
            {
                // With an id, values publish under "{id}." plus the path, the same root form
                // Activate and PreEvaluateEligibility use.
                _path = string.IsNullOrEmpty(id) ? path : new PropertyPath("{" + id + "}." + path.Path);
                _value = initialValue;
                _stateSetter = stateSetter;
                _id = id;
            }

            public T Value
            {
                get { return _value; }
                set
                {
                    // Setting an equal value, or null over null, is a no-op, so the setter hears
                    // only real changes.
                    if (_value != null && _value.Equals(value))
                    {
                        return;
                    }

                    if (Equals(_value, null) && Equals(value, null))
                    {
                        return;
                    }

                    _value = value;
                    // Publishing is skipped when no setter was given.
                    _stateSetter?.SetStateValue(_path, _value);
                }
            }

            object IValueGetter.GetValue(string param)
            {
                // Answers only for its own id: returns Value when param equals _id or both are
                // null or empty, else null. Example: _id "7" with param "7" gives Value, and with
                // param "" gives null. param must be non-null; GetState passes at least an empty
                // string.
                if (param.Equals(_id) == false)
                {
                    if (!_id.IsNullOrEmpty() || !param.IsNullOrEmpty())
                        return null;
                }
                return Value;
            }
        }

        protected class ValueGetter<T> : IValueGetter
        {
            private readonly PropertyPath _path;
            private readonly Func<string, T> _getterFunc;
            private readonly IStateSetter _setter;

            public ValueGetter(PropertyPath path, Func<string, T> getterFunc, IStateSetter setter)
            {
                _path = path;
                _getterFunc = getterFunc;
                _setter = setter;
            }

            public T GetValue(string param)
            {
                // Computes the value on every call, passing the param to the function.
                return _getterFunc(param);
            }

            public void SetValue(string param, T value)
            {
                // Publishes through the setter given at construction, so it needs a non-null
                // setter; an empty param targets the plain path, otherwise the path rooted at
                // "{param}".
                _setter.SetState(StateBag.CreateForValue(param.IsNullOrEmpty() ? _path : _path.AddRoot("{" + param + "}"), value));
            }

            object IValueGetter.GetValue(string param)
            {
                return GetValue(param);
            }
        }

        protected interface IValueGetter
        {
            /// <summary>
            /// Untyped access that lets GetState treat containers and getters alike.
            /// </summary>
            object GetValue(string param);
        }

    }
}

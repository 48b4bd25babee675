/*
 * Caches one value computed from a parameter. The value is reused while it is younger than maxAge
 * and was produced for an equal parameter. A lock guards every read and store of the cached state,
 * but the producer runs outside the lock. So concurrent misses each call the producer, and
 * whichever finishes last overwrites the cache. Ages are differences of the timestamper's
 * GetTimestampMs values.
 */
using System;
using System.Threading.Tasks;
using Tobii.EyeX.Common.Extensions;
using Tobii.Tech.NETCommon.Timing;
using Tobii.Tech.NETCommon.ClrExtensions;

namespace Tobii.EyeX.Common.Utils
{
    public class LazyCache<TValue, TParam>
    {
        private readonly double _maxAge;
        private double? _currentValueTimestamp;
        private readonly Func<TParam, Task<TValue>> _getValueAsync;
        private readonly Func<TParam, TParam, bool> _compareParams;
        private TValue _currentValue;
        private TParam _currentParam;

        private readonly object _lock = new object();
        private readonly ITimestamper _timestamper;
        
        /// <summary>
        /// The synchronous producer is adapted to the async signature by setting a
        /// TaskCompletionSource's result from getValue(param). Both constructors then share one
        /// path.
        /// </summary>
        public LazyCache(double maxAge, ITimestamper timestamper, Func<TParam, TValue> getValue,
            Func<TParam, TParam, bool> compareParams = null)
            : this(maxAge, timestamper, param =>
                new TaskCompletionSource<TValue>().Work(cs => cs.SetResult(getValue(param))),
                compareParams)
        {
        }

        public LazyCache(double maxAge, ITimestamper timestamper, Func<TParam, Task<TValue>> getValueAsync, Func<TParam, TParam, bool> compareParams = null)
        {
            // When no comparer is given, parameters are compared with the SafeEquals extension.
            if (compareParams == null)
                compareParams = (p0, p1) => p0.SafeEquals(p1);

            _maxAge = maxAge;
            _timestamper = timestamper;
            _getValueAsync = getValueAsync;
            _compareParams = compareParams;
        }

        public async Task<TValue> GetValueAsync(TParam param)
        {
            TValue value;
            // A miss means the cache is empty, expired or holds a different parameter. In each
            // case the value is recomputed and replaces the cached entry.
            if (!TryGetCachedValue(out value, param))
                value = await UpdateValueASync(param);

            return value;
        }

        public TValue GetValue(TParam param)
        {
            var task = GetValueAsync(param);
            // Blocks the caller until the value arrives. If the producer fails, the failure
            // surfaces from Wait as an AggregateException.
            task.Wait();
            return task.Result;
        }

        private bool TryGetCachedValue(out TValue value, TParam param)
        {
            lock (_lock)
            {
                if (CachedValueHasExpired())
                {
                    value = default;
                    return false;
                }

                // Expiry is checked first. That way the default _currentParam is never matched
                // before any value has been stored.
                if (!ParamIsSameAsCached(param))
                {
                    value = default;
                    return false;
                }

                value = _currentValue;
                return true;
            }
        }

        private async Task<TValue> UpdateValueASync(TParam param)
        {
            var newValue = await _getValueAsync(param);

            lock (_lock)
            {
                // The timestamp is taken after the producer finishes, so a value's age counts from
                // completion, not from the request.
                _currentValueTimestamp = _timestamper.GetTimestampMs();
                _currentValue = newValue;
                _currentParam = param;
            }

            return newValue;
        }

        private bool CachedValueHasExpired()
        {
            if (_currentValueTimestamp == null)
                return true;

            // Example: with maxAge 1000 and a value stored at 5000, the value is still served at
            // 5999 and has expired at 6000.
            return (_timestamper.GetTimestampMs() - _currentValueTimestamp.Value) >= _maxAge;
        }

        private bool ParamIsSameAsCached(TParam param)
        {
            return _compareParams(param, _currentParam);
        }
    }
}

using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Common.Linq
{
    /// <summary>
    /// Equality comparers that compare items by a key.
    /// </summary>
    internal static class EqualityComparerFactory<T>
    {
        public static IEqualityComparer<T> Create<TKey>(Func<T, TKey> keySelector)
        {
            return new KeyEqualityComparer<TKey>(keySelector);
        }

        private sealed class KeyEqualityComparer<TKey> : IEqualityComparer<T>
        {
            private readonly Func<T, TKey> _keySelector;

            public KeyEqualityComparer(Func<T, TKey> keySelector)
            {
                _keySelector = keySelector;
            }

            public bool Equals(T x, T y)
            {
                return EqualityComparer<TKey>.Default.Equals(_keySelector(x), _keySelector(y));
            }

            public int GetHashCode(T obj)
            {
                var key = _keySelector(obj);
                return key == null ? 0 : EqualityComparer<TKey>.Default.GetHashCode(key);
            }
        }
    }
}

/*
 * Walks one or more sequences in lockstep, calling an action with the current items and a
 * zero-based position. The typed overloads wrap their sequences in an IEnumerable array and cast
 * each boxed item back. All overloads end in the untyped Multiple, which stops as soon as any
 * sequence runs out, so the shortest sequence sets the number of calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Tobii.EyeX.Common.Utils
{
    public static class Enumerate
    {
        /// <summary>
        /// For example, ["a","b"] gives the calls ("a",0) and then ("b",1).
        /// </summary>
        public static void Single<T>(IEnumerable<T> values, Action<T, int> action)
        {
            var i = 0;
            foreach (var value in values)
                action(value, i++);
        }

        public static void Multiple<T0, T1>(IEnumerable<T0> values0, IEnumerable<T1> values1, Action<T0, T1, int> action)
        {
            Multiple(new IEnumerable[] { values0, values1 },
                (value, index) =>
                {
                    var v0 = (T0)value[0];
                    var v1 = (T1)value[1];
                    action(v0, v1, index);
                });
        }

        public static void Multiple<T0, T1, T2>(IEnumerable<T0> values0, IEnumerable<T1> values1, IEnumerable<T2> values2, Action<T0, T1, T2, int> action)
        {
            Multiple(new IEnumerable[] { values0, values1, values2 },
                (value, index) =>
                {
                    var v0 = (T0)value[0];
                    var v1 = (T1)value[1];
                    var v2 = (T2)value[2];
                    action(v0, v1, v2, index);
                });
        }

        public static void Multiple<T0, T1>(IEnumerable<T0> values0, IEnumerable<T1> values1, Action<T0, T1> action)
        {
            Multiple<T0, T1>(values0, values1, (v0, v1, index) => action(v0, v1));
        }

        public static void Multiple<T0, T1, T2>(IEnumerable<T0> values0, IEnumerable<T1> values1, IEnumerable<T2> values2, Action<T0, T1, T2> action)
        {
            Multiple<T0, T1, T2>(values0, values1, values2, (v0, v1, v2, i) => action(v0, v1, v2));
        }

        public static void Multiple(IEnumerable[] enumerables, Action<object[]> action)
        {
            Multiple(enumerables, (values, index) => action(values));
        }

        public static void Multiple(IEnumerable[] enumerables, Action<object[], int> action)
        {
            // Null entries are skipped, so the array passed to the action holds one item per
            // non-null sequence, in order.
            var enumerators = enumerables
                .Where(enumerable => enumerable != null)
                .Select(enumerable => enumerable.GetEnumerator())
                .ToArray();

            var i = 0;
            while (true)
            {
                // Any stops at the first MoveNext that returns false, so sequences after that one
                // are not advanced in the last round. For example, lengths 3 and 5 give three
                // calls.
                if (enumerators.Any(enumerator => !enumerator.MoveNext()))
                    break;

                // A fresh object array is built for every step, so the action may keep the array
                // it receives.
                action(enumerators.Select(enumerator => enumerator.Current).ToArray(), i);
                ++i;
            }
        }
    }
}

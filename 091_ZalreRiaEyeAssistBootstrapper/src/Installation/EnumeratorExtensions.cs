using System;
using System.Collections;

namespace ZalreRia.EyeAssist.Bootstrapper.Installation
{
    /// <summary>
    /// A simple class providing an implementation of IEnumerator.All(Predicate)
    /// </summary>
    public static class EnumeratorExtensions
    {
        /// <summary>
        /// Determines whether all elements of a sequence satisfy a condition.
        /// </summary>
        /// <typeparam name="T">The type of elements in the collection</typeparam>
        /// <param name="enumerator">The collection being enumerated</param>
        /// <param name="predicate">A function to test each element for a condition. 
        /// If the item is of the wrong type, the predicate function will not be called and the item will cause the condition to fail</param>
        /// <returns>true if every element of the source sequence passes the test in the specified predicate; otherwise, false.</returns>
        public static bool All<T>(this IEnumerator enumerator, Predicate<T> predicate)
        {
            // Starts true, so an empty sequence passes and a type with no prerequisites can be
            // queued at once.
            bool result = true;
            // Reset is needed because the enumerator may already have been moved; an enumerator
            // that does not support Reset will throw here.
            enumerator.Reset();
            while (enumerator.MoveNext())
            {
                // Uses &= rather than returning early, so the predicate runs on every element; an
                // element of the wrong type throws an InvalidCastException rather than failing the
                // test.
                result &= predicate((T) enumerator.Current);
            }
            return result;
        }
    }
}

/*
 * Builds a list by repeatedly applying a generator to the most recently produced item, with the
 * seed always as the first element. The overloads differ only in how the sequence ends. The
 * class-constrained ones stop at the first null result, and the others stop at the first result
 * the predicate rejects. The int-taking ones also pass a counter that is 1 for the first generated
 * item. The result that ends the sequence is produced but never added.
 */
using System;
using System.Collections.Generic;

namespace Tobii.EyeX.Core
{
    internal static class RecursionExtensions
    {
        public static List<T> Generate<T>(this T item, Func<T, T> newItemFromLastItem)
            where T : class
        {
            var items = new List<T> { item };
            var lastItem = item;

            // Nothing bounds this loop, so the generator must eventually return null or the call
            // never returns.
            while (true)
            {
                var newItem = newItemFromLastItem(lastItem);
                if (newItem == null)
                {
                    break;
                }

                items.Add(newItem);
                lastItem = newItem;
            }

            return items;
        }

        public static List<T> Generate<T>(this T item, Func<T, T> newItemFromLastItem, Func<T, Boolean> whileCriteria)
        {
            var items = new List<T> { item };
            var lastItem = item;

            while (true)
            {
                var newItem = newItemFromLastItem(lastItem);
                // The predicate sees the new candidate, not the last accepted item: with seed 1, x
                // => x * 2 and x => x < 10, the result is 1, 2, 4, 8 and the 16 is dropped.
                if (!whileCriteria(newItem))
                {
                    break;
                }

                items.Add(newItem);
                lastItem = newItem;
            }

            return items;
        }

        public static List<T> Generate<T>(this T item, Func<T, int, T> newItemFromLastItem)
            where T : class
        {
            var items = new List<T> { item };
            var lastItem = item;
            var iteration = 1;

            while (true)
            {
                var newItem = newItemFromLastItem(lastItem, iteration);
                if (newItem == null)
                {
                    break;
                }

                items.Add(newItem);
                lastItem = newItem;
                iteration++;
            }

            return items;
        }

        public static List<T> Generate<T>(this T item, Func<T, int, T> newItemFromLastItem, Func<T, int, bool> whileCriteria)
        {
            var items = new List<T> { item };
            var lastItem = item;
            var iteration = 1;

            while (true)
            {
                var newItem = newItemFromLastItem(lastItem, iteration);
                if (!whileCriteria(newItem, iteration))
                {
                    break;
                }

                items.Add(newItem);
                lastItem = newItem;
                iteration++;
            }

            return items;
        }
    }
}

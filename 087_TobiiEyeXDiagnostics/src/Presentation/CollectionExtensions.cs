using System.Collections.Generic;

namespace Tobii.EyeX.Common.Presentation.Extensions
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Adds the items one by one, in order (an observable collection raises a change for each).
        /// </summary>
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
            {
                collection.Add(item);
            }
        }
    }
}

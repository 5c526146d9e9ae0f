using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// ForEach with the position of each element, and Union and Distinct by a key, for the
    /// object model's collections.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            int i = 0;
            foreach (T item in source)
                action(item, i++);
        }

        /// <summary>The elements of both sequences, the first of those with the same key only.</summary>
        public static IEnumerable<T> Union<T, TKey>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, TKey> keySelector)
        {
            return first.Concat(second).Distinct(keySelector);
        }

        /// <summary>The elements, the first of those with the same key only, in their order.</summary>
        public static IEnumerable<T> Distinct<T, TKey>(this IEnumerable<T> source, Func<T, TKey> keySelector)
        {
            HashSet<TKey> seen = new HashSet<TKey>();
            foreach (T item in source)
                if (seen.Add(keySelector(item)))
                    yield return item;
        }
    }
}

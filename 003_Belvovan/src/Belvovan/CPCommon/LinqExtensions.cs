using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvovan.CPCommon
{
    /// <summary>
    /// Set operations that compare items by a key, and splitting a sequence into batches.
    /// </summary>
    public static class LinqExtensions
    {
        /// <summary>True when an item of the list has the same key as item.</summary>
        public static bool Contains<T, TKey>(this IEnumerable<T> list, T item, Func<T, TKey> keySelector)
        {
            TKey key = keySelector(item);
            return list.Any(i => EqualityComparer<TKey>.Default.Equals(keySelector(i), key));
        }

        /// <summary>The items of first whose key an item of second also has.</summary>
        public static IEnumerable<T> Intersect<T, TKey>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, TKey> keySelector)
        {
            HashSet<TKey> keys = new HashSet<TKey>(second.Select(keySelector));
            return first.Where(i => keys.Contains(keySelector(i)));
        }

        /// <summary>The items in batches of size (the last one may be smaller).</summary>
        public static IEnumerable<List<T>> Partitioner<T>(this IEnumerable<T> source, int size)
        {
            List<T> batch = new List<T>(size);
            foreach (T item in source)
            {
                batch.Add(item);
                if (batch.Count == size)
                {
                    yield return batch;
                    batch = new List<T>(size);
                }
            }
            if (batch.Count > 0)
                yield return batch;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvovan.SPAccessAdmin
{
    /// <summary>
    /// Set difference by key: the elements of first whose key no element of second has.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static IEnumerable<T> Except<T, TKey>(this IEnumerable<T> first, IEnumerable<T> second, Func<T, TKey> keySelector)
        {
            HashSet<TKey> keys = new HashSet<TKey>(second.Select(keySelector));
            return first.Where(e => !keys.Contains(keySelector(e)));
        }
    }
}

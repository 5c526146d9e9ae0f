using System;
using System.Collections.Generic;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// ForEach with the position of each element, for the object model's collections.
    /// </summary>
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T, int> action)
        {
            int i = 0;
            foreach (T item in source)
                action(item, i++);
        }
    }
}

using System;
using System.Collections.Generic;

namespace Belvovan.CPCommon
{
    /// <summary>
    /// Equality of two items by a comparison given as a lambda, or by a key taken from each item.
    /// With a comparison only, every item hashes alike so that the comparison decides.
    /// </summary>
    public class KeyEqualityComparer<T> : IEqualityComparer<T>
    {
        private readonly Func<T, T, bool> comparer;
        private readonly Func<T, object> keyExtractor;

        public KeyEqualityComparer(Func<T, object> keyExtractor) : this(keyExtractor, null)
        {
        }

        public KeyEqualityComparer(Func<T, T, bool> comparer) : this(null, comparer)
        {
        }

        public KeyEqualityComparer(Func<T, object> keyExtractor, Func<T, T, bool> comparer)
        {
            this.keyExtractor = keyExtractor;
            this.comparer = comparer;
        }

        public bool Equals(T x, T y)
        {
            if (comparer != null)
                return comparer(x, y);
            return object.Equals(keyExtractor(x), keyExtractor(y));
        }

        public int GetHashCode(T obj)
        {
            if (keyExtractor == null)
                return 0;
            object key = keyExtractor(obj);
            return key == null ? 0 : key.GetHashCode();
        }
    }
}

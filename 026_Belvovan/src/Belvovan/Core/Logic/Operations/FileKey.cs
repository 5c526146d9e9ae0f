using System;
using System.Collections.Generic;

namespace Belvovan.Core.Logic.Operations
{
    /// <summary>
    /// Key of the duplicate files report: a file name with its size. Two keys are the same file when
    /// the names match (ignoring case) and the sizes differ by no more than the comparer's threshold,
    /// a fraction of the larger size (0.05: five percent; 0: equal sizes only).
    /// </summary>
    public class FileKey
    {
        public readonly string _fileName;
        public readonly int _size;

        public FileKey(string fileName, int size)
        {
            _fileName = fileName ?? string.Empty;
            _size = size;
        }

        public class EqualityComparer : IEqualityComparer<FileKey>
        {
            private readonly decimal _threshold;

            public EqualityComparer(decimal threshold)
            {
                _threshold = threshold < 0 ? 0 : threshold;
            }

            public bool Equals(FileKey x, FileKey y)
            {
                if (ReferenceEquals(x, y))
                    return true;
                if (x == null || y == null)
                    return false;
                if (!string.Equals(x._fileName, y._fileName, StringComparison.OrdinalIgnoreCase))
                    return false;
                decimal larger = Math.Max(x._size, y._size);
                return Math.Abs((decimal)x._size - y._size) <= larger * _threshold;
            }

            /// <summary>By name only, so that keys whose sizes are within the threshold meet in one bucket.</summary>
            public int GetHashCode(FileKey key)
            {
                return key == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(key._fileName);
            }
        }
    }
}

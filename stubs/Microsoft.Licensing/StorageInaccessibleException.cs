// Stand-in for the licensing vendor's SDK: the licence storage could not be opened.
using System;

namespace Microsoft.Licensing
{
    [Serializable]
    public class StorageInaccessibleException : Exception
    {
        public StorageInaccessibleException(string message) : base(message) { }
    }
}

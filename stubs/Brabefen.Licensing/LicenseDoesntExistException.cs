// Stand-in for the licence vendor's SDK: no licence is stored.
using System;

namespace Brabefen.Licensing
{
    [Serializable]
    public class LicenseDoesntExistException : Exception
    {
        public LicenseDoesntExistException(string message) : base(message) { }
    }
}

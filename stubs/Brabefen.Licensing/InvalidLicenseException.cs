// Stand-in for the licence vendor's SDK: a licence that is missing, unsigned, for another product or
// farm, out of date, or refused by the licence server.
using System;

namespace Brabefen.Licensing
{
    [Serializable]
    public class InvalidLicenseException : Exception
    {
        public InvalidLicenseException(string message) : base(message) { }
    }
}

// Stand-in for the licence vendor's SDK: a named value attached to a licence (a product feature switch).
using System;

namespace Brabefen.Licensing.LicenseServer.Service
{
    [Serializable]
    public class CustomField
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

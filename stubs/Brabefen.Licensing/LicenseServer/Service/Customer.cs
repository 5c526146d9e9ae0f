// Stand-in for the licence vendor's SDK: the customer a licence is registered to.
using System;

namespace Brabefen.Licensing.LicenseServer.Service
{
    [Serializable]
    public class Customer
    {
        public string Name { get; set; }
    }
}

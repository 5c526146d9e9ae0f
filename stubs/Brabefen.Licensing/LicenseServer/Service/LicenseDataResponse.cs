// Stand-in for the licence vendor's SDK: the licence server's answer to a licence data query.
using System;

namespace Brabefen.Licensing.LicenseServer.Service
{
    [Serializable]
    public class LicenseDataResponse
    {
        public LicenseInfo License { get; set; }
        public Customer Customer { get; set; }
        public CustomFields CustomFields { get; set; }
    }
}

// Stand-in for the licence vendor's SDK: the licence server's answer to an activation request.
using System;

namespace Brabefen.Licensing.LicenseServer.Service
{
    [Serializable]
    public class LicenseInfoResponse
    {
        public LicenseInfo License { get; set; }
        public string CustomerName { get; set; }
        public CustomFields CustomFields { get; set; }
        public string Server { get; set; }

        // The licence XML exactly as the licence server signed it, and its signature (Base64), when the
        // response came with one (an offline activation file, a stored licence).
        internal string SignedXml { get; set; }
        internal string Signature { get; set; }
    }
}

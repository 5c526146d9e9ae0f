// Stand-in for the licence vendor's SDK: an activation request sent to the licence server (online or
// through an offline activation file).
using System;

namespace Brabefen.Licensing.LicenseServer.Service
{
    [Serializable]
    public class LicenseInfoRequest
    {
        public string Key { get; set; }
        public long UsedData { get; set; }
        public string Server { get; set; }
        public int ServerCount { get; set; }
        public string Admin { get; set; }
        public int ProductCode { get; set; }
        public string ProductVersion { get; set; }
    }
}

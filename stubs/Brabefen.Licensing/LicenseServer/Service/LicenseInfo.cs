// Stand-in for the licence vendor's SDK: one licence record (key, limits, use, dates, type, status).
using System;

namespace Brabefen.Licensing.LicenseServer.Service
{
    [Serializable]
    public class LicenseInfo
    {
        public string Key { get; set; }
        public int LicensedServers { get; set; }
        public int UsedServers { get; set; }
        public int LicensedAdmins { get; set; }
        public int UsedAdmins { get; set; }
        public DateTime LicenseExpiration { get; set; }
        public DateTime MaintenanceExpiration { get; set; }
        public int OfflineRevalidationDays { get; set; }
        public string MaxAllowedSetupVersion { get; set; }
        public LicenseType Type { get; set; }
        public LicenseStatus Status { get; set; }
    }
}

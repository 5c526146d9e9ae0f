/*
 * Issuer names for external services and property keys for connection data, as compile-time string
 * constants; comparisons and lookups match the exact value, so changing a value breaks matching
 * against anything stored under the old one.
 */
namespace Brabefen.Cloud.Core.Server.Constants
{
    /// <summary>OAuth Constants related to specific Services. Provides a single place to distinguish these issuers</summary>
    public class WellKnownIssuerNames
    {
        /// <summary>
        /// The value differs from the member name, so nameof(Box) cannot stand in for it.
        /// </summary>
        public const string Box = "Box.NET";
        public const string OneDrive = "OneDrive";
        public const string SharePoint = "SharePoint";
        public const string Yammer = "Yammer";
        public const string Dropbox = "Dropbox";
        public const string ExchangeOnline = "ExchangeOnline";
        public const string Google = "Google";
        public const string Salesforce = "Salesforce";
    }

    public class WellKnownConnectionProperties
    {
        public const string OneDriveForBusinessYammerLink = "yammerLink";
        public const string AdminUser = "AdminUser";
        public const string GoogleEnterprisePrivateKey = "GoogleEnterprisePrivateKey";
        public const string TenantId = "TenantId";
        public const string Account = "Account";
        public const string AccountId = "AccountId";
    }

}

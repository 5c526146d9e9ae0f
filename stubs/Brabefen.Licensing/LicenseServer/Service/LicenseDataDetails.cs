// Stand-in for the licence vendor's SDK: how much of a licence record a GetLicenseData call asks for.
namespace Brabefen.Licensing.LicenseServer.Service
{
    public enum LicenseDataDetails
    {
        LicenseExpirationDates,
        All
    }
}

// Stand-in for the licence vendor's SDK: the state of a licence as the licence server reports it.
namespace Brabefen.Licensing.LicenseServer.Service
{
    public enum LicenseStatus
    {
        None = 0,
        Expired,
        Disabled
    }
}

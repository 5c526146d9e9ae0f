// Stand-in for the licence vendor's SDK: the state of a licence as the licence server reports it
// (None until one is read).
namespace Brabefen.Licensing.LicenseServer.Service
{
    public enum LicenseStatus
    {
        None = 0,
        Valid,
        Expired,
        Disabled
    }
}

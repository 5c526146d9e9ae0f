// Stand-in for the licence vendor's SDK: the kind of a licence as the licence server reports it.
namespace Brabefen.Licensing.LicenseServer.Service
{
    public enum LicenseType
    {
        None = 0,
        Trial
    }
}

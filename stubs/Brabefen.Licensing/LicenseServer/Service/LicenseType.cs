// Stand-in for the licence vendor's SDK: the kind of a licence as the licence server reports it
// (None until one is read).
namespace Brabefen.Licensing.LicenseServer.Service
{
    public enum LicenseType
    {
        None = 0,
        Perpetual,
        Trial,
        Term
    }
}

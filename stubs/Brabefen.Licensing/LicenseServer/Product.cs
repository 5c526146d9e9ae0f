// Stand-in for the licence vendor's SDK: the product codes a licence key starts with (ControlPoint's code
// is the 723 the product's own ProductCode.CP and its key checks use).
namespace Brabefen.Licensing.LicenseServer
{
    public enum Product
    {
        ControlPoint = 723
    }
}

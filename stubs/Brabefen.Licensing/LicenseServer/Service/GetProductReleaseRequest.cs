// Stand-in for the licence vendor's SDK: asks the licence server for the latest product release a key may use.
namespace Brabefen.Licensing.LicenseServer.Service
{
    public class GetProductReleaseRequest
    {
        public string LicenseKey { get; set; }
        public int ProductCode { get; set; }
    }
}

// Stand-in for the licence vendor's SDK: the latest product release a key may use.
namespace Brabefen.Licensing.LicenseServer.Service
{
    public class GetProductReleaseResponse
    {
        public string Version { get; set; }
    }
}

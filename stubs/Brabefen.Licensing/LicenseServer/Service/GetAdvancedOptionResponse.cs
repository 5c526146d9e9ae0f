// Stand-in for the licence vendor's SDK: the licence server's answer listing a licence's named options.
namespace Brabefen.Licensing.LicenseServer.Service
{
    public class GetAdvancedOptionResponse
    {
        public AdvancedOptionFields AdvancedOptionFields { get; set; }
    }
}

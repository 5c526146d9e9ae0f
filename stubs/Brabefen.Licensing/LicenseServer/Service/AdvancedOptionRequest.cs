// Stand-in for the licence vendor's SDK: adds or updates one named option of a licence on the licence server.
namespace Brabefen.Licensing.LicenseServer.Service
{
    public class AdvancedOptionRequest
    {
        public string Key { get; set; }
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

// Stand-in for the licence vendor's SDK: one named option of a licence.
namespace Brabefen.Licensing.LicenseServer.Service
{
    public class AdvancedOptionField
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}

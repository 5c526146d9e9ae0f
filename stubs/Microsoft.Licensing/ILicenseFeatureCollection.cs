// Stand-in for the licensing vendor's SDK: the features a licence grants, by name.
namespace Microsoft.Licensing
{
    public interface ILicenseFeatureCollection
    {
        bool Contains(string featureName);

        ILicenseFeature this[string featureName] { get; }
    }
}

// Stand-in for the licensing vendor's SDK: a feature a licence grants, with its own limits.
namespace Microsoft.Licensing
{
    public interface ILicenseFeature
    {
        string Name { get; }

        ILicenseLimitations Limitations { get; }
    }
}

// Stand-in for the licensing vendor's SDK: a licence held in the licence storage.
namespace Microsoft.Licensing
{
    public interface ILicense
    {
        string ActivationKey { get; }

        ILicenseLimitations Limitations { get; }

        LicenseState State { get; }

        string PackageName { get; }

        string LicenseLevel { get; }

        System.DateTime IssueDate { get; }

        ILicenseFeatureCollection Features { get; }

        System.Collections.Generic.IEnumerable<IFeatureRuntimeData> FeaturesRuntimeData { get; }
    }
}

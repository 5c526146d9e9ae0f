// Stand-in for the licensing vendor's SDK: the states a licence in the licence storage can be in.
namespace Microsoft.Licensing
{
    public enum LicenseState
    {
        Unknown,
        Valid,
        Active,
        Expired,
        Revoked
    }
}

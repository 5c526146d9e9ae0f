// Stand-in for Microsoft.SharePoint.Administration.Claims.SPTrustedClaimProvider: a trusted identity
// provider (ADFS ...) of the farm.
namespace Microsoft.SharePoint.Administration.Claims
{
    public class SPTrustedClaimProvider
    {
        public SPTrustedClaimProvider(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

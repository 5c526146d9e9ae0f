// Stand-in for Microsoft.SharePoint.Administration.Claims.SPClaimProviderDefinition: a claim provider
// registered in the farm (its internal and display names).
namespace Microsoft.SharePoint.Administration.Claims
{
    public class SPClaimProviderDefinition
    {
        internal SPClaimProviderDefinition(string name, string displayName)
        {
            ClaimProvider = new SPClaimProviderInfo(name);
            DisplayName = displayName;
        }

        public SPClaimProviderInfo ClaimProvider { get; private set; }
        public string DisplayName { get; private set; }
        /// <summary>
        /// Always true and read-only in this stub, unlike SharePoint, where IsEnabled can be set to
        /// disable a provider.
        /// </summary>
        public bool IsEnabled { get { return true; } }

        public class SPClaimProviderInfo
        {
            internal SPClaimProviderInfo(string name) { Name = name; }
            public string Name { get; private set; }
        }
    }
}

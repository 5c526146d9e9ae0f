// Stand-in for Microsoft.SharePoint.Administration.SPWindowsAuthenticationProvider: Windows sign-in.
namespace Microsoft.SharePoint.Administration
{
    public class SPWindowsAuthenticationProvider : SPAuthenticationProvider
    {
        public override string DisplayName { get { return "Windows Authentication"; } }
    }
}

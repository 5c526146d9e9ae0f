// Stand-in for Microsoft.SharePoint.Administration.SPAuthenticationProvider: a way users of a web
// application zone sign in.
namespace Microsoft.SharePoint.Administration
{
    public abstract class SPAuthenticationProvider
    {
        public abstract string DisplayName { get; }
    }
}

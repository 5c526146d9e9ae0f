// Stand-in for Microsoft.SharePoint.Administration.SPProcessIdentity: the account a SharePoint
// process (an application pool) runs under.
namespace Microsoft.SharePoint.Administration
{
    public class SPProcessIdentity : SPPersistedObject
    {
        protected SPProcessIdentity()
        {
        }

        public string Username { get; set; }
    }
}

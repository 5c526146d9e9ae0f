// Stand-in for Microsoft.SharePoint.SPPrincipal: a user or group of a site collection.
namespace Microsoft.SharePoint
{
    public abstract class SPPrincipal : SPMember
    {
        internal SPPrincipal(SPSite site, int id, string name, string loginName) : base(id)
        {
            Site = site;
            Name = name;
            LoginName = loginName;
        }

        public string Name { get; set; }
        public string LoginName { get; internal set; }
        public SPWeb ParentWeb { get { return Site.RootWeb; } }
        internal SPSite Site { get; private set; }

        public override string ToString()
        {
            return LoginName;
        }
    }
}

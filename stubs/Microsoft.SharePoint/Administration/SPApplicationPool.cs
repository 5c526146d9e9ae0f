// Stand-in for Microsoft.SharePoint.Administration.SPApplicationPool: the application pool a web
// application runs in.
namespace Microsoft.SharePoint.Administration
{
    public class SPApplicationPool : SPProcessIdentity
    {
        internal SPApplicationPool(string name)
        {
            Name = name;
        }

    }
}

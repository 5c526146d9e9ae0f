// Stand-in for Microsoft.SharePoint.Administration.SPApplicationPool: the application pool a web
// application runs in.
namespace Microsoft.SharePoint.Administration
{
    public class SPApplicationPool : SPPersistedObject
    {
        internal SPApplicationPool(string name)
        {
            Name = name;
        }

        public string Username { get; set; }
    }
}

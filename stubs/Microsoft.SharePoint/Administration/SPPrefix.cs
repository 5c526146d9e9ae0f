// Stand-in for Microsoft.SharePoint.Administration.SPPrefix: a managed path of a web application
// ("" for the root, "sites" for the wildcard path every new web application gets).
namespace Microsoft.SharePoint.Administration
{
    public class SPPrefix
    {
        internal SPPrefix(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }
}

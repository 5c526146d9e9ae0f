// Stand-in for Microsoft.SharePoint.Administration.SPConfigurationDatabase: the farm's configuration
// database (named as the farm), on the farm's database server.
namespace Microsoft.SharePoint.Administration
{
    public class SPConfigurationDatabase : SPDatabase
    {
        internal SPConfigurationDatabase(string name, SPServer server) : base(name, server)
        {
        }
    }
}

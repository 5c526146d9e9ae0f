// Stand-in for Microsoft.SharePoint.Administration.SPDatabaseService: the farm's database service,
// whose instances are its database servers.
namespace Microsoft.SharePoint.Administration
{
    public class SPDatabaseService : SPService
    {
    }
}

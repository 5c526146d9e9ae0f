// Stand-in for Microsoft.SharePoint.Administration.SPUsageApplicationProxy: a web application's
// connection to the farm's usage and health data collection application and its logging database.
namespace Microsoft.SharePoint.Administration
{
    public class SPUsageApplicationProxy : SPServiceApplicationProxy
    {
        public SPUsageApplicationProxy(SPUsageApplication application) : base(application.Name)
        {
            Application = application;
        }

        public SPUsageApplication Application { get; private set; }

        /// <summary>The connection string of the usage (logging) database.</summary>
        public string DatabaseConnectionString { get { return Application.UsageDatabase.DatabaseConnectionString; } }
    }
}

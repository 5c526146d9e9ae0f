// Stand-in for Microsoft.SharePoint.Administration.SPUsageApplication: the farm's usage and health
// data collection application and its logging database (WSS_Logging on the farm's database server).
namespace Microsoft.SharePoint.Administration
{
    public class SPUsageApplication : SPServiceApplication
    {
        internal SPUsageApplication(SPServer server) : base("Usage and Health data collection", null)
        {
            UsageDatabase = new SPDatabase(UsageDatabaseName, server);
        }

        internal const string UsageDatabaseName = "WSS_Logging";

        public SPDatabase UsageDatabase { get; private set; }

        public static SPUsageApplication DefaultApplication
        {
            get
            {
                return new SPUsageApplication(SPDatabase.FarmDatabaseServer(SPFarm.Local));
            }
        }
    }
}

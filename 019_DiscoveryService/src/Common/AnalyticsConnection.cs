/*
 * Chooses between two stored connection strings and reports the choice through an out flag.
 */
using System;
using Microsoft.SharePoint;


namespace DiscoveryService.Common
{
    public class AnalyticsConnection
    {
        public Guid WAPGUID = new Guid();
        public string sLoggingConnectionString;
        public string sAnalyticsConnectionString;

        public string getAnalyticsConnection(out bool isLoggingConnection)
        {

            isLoggingConnection = false;

            // Falls back to the logging connection when the SharePoint major version is below 14
            // or the analytics string is empty.
            if ((SharePointHelper.SPVersion < 14)
                ||(sAnalyticsConnectionString == ""))
            {
                    isLoggingConnection = true;
                    return sLoggingConnectionString;
            }
            else
                return sAnalyticsConnectionString;
        }

    }
}

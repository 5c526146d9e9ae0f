/*
 * Picks the connection string for analytics queries and reports, through the out flag, whether the
 * logging database was chosen instead.
 */
using System;
using Belvovan.Core.Logic.CommonProcessing;

namespace galsaRio.Logic
{
    [Serializable()]
    public class AnalyticsConnection
    {
        public Guid WAPGUID;

        //to support existing query when analytics db is not available
        public string sLoggingConnectionString;
        public string sAnalyticsConnectionString;

        public string getAnalyticsConnection(out bool isLoggingConnection)
        {
            isLoggingConnection = false;
            // The logging string is used below SPV14 or when the analytics string is exactly
            // empty; a null analytics string is still returned.
            if (VersionCompatible.VersionNumber < Belvovan.SPAccessCore.SPVersion.SPV14 || sAnalyticsConnectionString == "")
            {
                isLoggingConnection = true;
                return sLoggingConnectionString;
            }
            else
                return sAnalyticsConnectionString;
        }
    }
}

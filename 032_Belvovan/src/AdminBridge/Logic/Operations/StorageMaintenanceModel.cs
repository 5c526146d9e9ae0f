/*
 * StorageMaintenanceModel holds the data behind storage maintenance. GetFarms reads farm and
 * session table pairs from historical data on the first call and caches them for the life of the
 * instance. ExecuteAction hands a task and its data to ActionManager.
 */
namespace Belvovan.AdminBridge.Logic.Operations
{
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;
    
    using Belvovan.Core.Logic.Operations.Actions;
    using Belvovan.Datalayer;
    using Belvovan.Lib;

    using Microsoft.SharePoint.Administration;

    using quaveRex.Logic.CommonProcessing;
    using galsaRio.Logic;

    public class StorageMaintenanceModel
    {
        public StorageMaintenanceData Data;

        /// <summary>
        /// This cache stays null until the first GetFarms call, and later calls return the same
        /// dictionary without querying again.
        /// </summary>
        private Dictionary<string, string> farms;
        public Dictionary<string, string> GetFarms()
        {
            if (farms == null)
            {
                WebDataManager xm = CommonC.OpenAdminConnection("DBCONN");
                string sql = xm.getSQL("SQL_Actions", "GET_FARMS_FROM_HISTORICAL_DATA");
                DataTable farmsTable = new DataTable();
                
                //get farms
                // result should have 3 columns
                // 1.server name, 2. sessiontable name, 3. timestamp

                CPSqlDataReader reader = xm.GetDatareader("DBCONN", sql);
                farmsTable.Load(reader);
                // Rows are ordered by timestamp (column 2) and then by session table name (column
                // 1). Each entry maps server name (column 0) to session table name (column 1), and
                // ToDictionary throws if a server name appears twice.
                farms = farmsTable.AsEnumerable().OrderBy(row => row[2]).ThenBy(row => row[1]).ToDictionary(row => row[0].ToString(), row => row[1].ToString());
            }

            return farms;
        }

        public void ExecuteAction(string taskID, StorageMaintenanceData data)
        {
            ActionManager manager = new ActionManager();
            // The task id and data are passed on as given, along with a fixed false flag.
            manager.StorageMaintenanceAction(taskID, data, false);
        }
    }
}

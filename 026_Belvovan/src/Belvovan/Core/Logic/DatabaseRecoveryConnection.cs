/*
 * Reads the farms and one farm's web applications in xcTopHierarchy into dictionaries keyed by
 * GUID string, with display text as value. Each method opens its own MAIN admin connection, closes
 * the reader in a finally block, and then closes the data manager.
 */
namespace Belvovan.Core.Logic
{
    using Belvovan.CPCommon;
    using Belvovan.Datalayer;
    using Belvovan.Lib;
    using System.Collections.Generic;
    using quaveRex.Logic.CommonProcessing;
    public static class DatabaseRecoveryConnection
    {
        /// <summary>
        /// Returns a list of GUID/name pairs of all Farms in the xcTopHierarchy database.
        /// </summary>
        /// <returns>List holding GUID/name pairs.</returns>
        public static Dictionary<string, string> GetFarms()
        {
            Dictionary<string, string> Ret = new Dictionary<string, string>();
            WebDataManager dataManager = new WebDataManager();
            CommonC.OpenAdminConnection("MAIN", dataManager);
            // The LEFT JOIN keeps farms that have no xcFARM row; those fall back to the GUID alone
            // as display text when their name comes back empty.
            string Query = @"SELECT DISTINCT xcTopHierarchy.FARMGUID, FARMNAME
                              FROM xcTopHierarchy 
                              LEFT JOIN xcFARM ON xcTopHierarchy.FARMGUID = xcFARM.FARMGUID";
            CPSqlDataReader dr = dataManager.GetDatareader("MAIN", Query);
            try
            {
                while (dr.Read())
                {
                    string guid = galsaRio.Logic.Common.xc2string(dr["FARMGUID"]);
                    string name = galsaRio.Logic.Common.xc2string(dr["FARMNAME"]);
                    // Display text is name followed by the GUID in parentheses, e.g. Portal
                    // (3f2504e0-...); with an empty name it is just the GUID.
                    Ret.Add(guid, string.IsNullOrEmpty(name) ? guid : string.Format("{0} ({1})", name, guid));
                }
            }
            finally
            {
                dr.Close();
            }
            dataManager.CloseAll();
            return Ret;
        }

        /// <summary>
        /// Returns a list of GUID/name pairs of all Web Applications in the xcTopHierarchy database.
        /// </summary>
        /// <param name="FarmGuid">GUID of Farm to filter results by.</param>
        /// <returns>List holding GUID/name pairs.</returns>
        public static Dictionary<string, string> GetWaps(string FarmGuid)
        {
            Dictionary<string, string> Ret = new Dictionary<string, string>();
            // An empty farm GUID returns an empty dictionary without opening a connection; null
            // goes on and is queried as an empty string.
            if (FarmGuid == string.Empty)
            {
                return Ret;
            }
            WebDataManager dataManager = new WebDataManager();
            CommonC.OpenAdminConnection("MAIN", dataManager);
            string Query = string.Format(@"SELECT DISTINCT WAPGUID, WAP
                                            FROM xcTopHierarchy 
                                            WHERE FARMGUID = '{0}'", (FarmGuid ?? string.Empty).Replace("'", "''"));

            CPSqlDataReader dr = dataManager.GetDatareader("MAIN", Query);
            try
            {
                while (dr.Read())
                {
                    string guid = galsaRio.Logic.Common.xc2string(dr["WAPGUID"]);
                    string name = galsaRio.Logic.Common.xc2string(dr["WAP"]);
                    // Same display format as GetFarms: name (guid), or the GUID alone when the
                    // name is empty.
                    Ret.Add(guid, string.IsNullOrEmpty(name) ? guid : string.Format("{0} ({1})", name, guid));
                }
            }
            finally
            {
                dr.Close();
            }
            dataManager.CloseAll();
            return Ret;
        }
    }
}

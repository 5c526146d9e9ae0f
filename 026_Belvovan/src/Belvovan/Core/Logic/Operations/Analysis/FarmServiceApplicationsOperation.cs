/*
 * Builds a one-table DataSet that lists, for every web application in the content service, each
 * service application proxy in its proxy group, with its status and whether that group is custom.
 * On versions from SPV14 up, the table has five named columns. On older versions, an empty table
 * named "empty" is added instead. Rows are filled only when the server object model is in use.
 * With the client object model, the caller gets the table with no rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Microsoft.SharePoint;
using System.Data.SqlClient;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Utilities;
using galsaRio.Logic;
using Belvovan.SPAccessCore;
using Belvovan.Core.Logic.CommonProcessing;
using System.Web;

namespace Belvovan.Core.Logic.Operations.Analysis
{
    public class FarmServiceApplicationsOperation : OperationBase
    {
        public FarmServiceApplicationsOperation()
        {
        }

        /// <summary>
        /// Returns the DataSet holding the proxy table. The selection, context, user and scheduler
        /// arguments are not read by this method.
        /// </summary>
        public static DataSet GetWapServiceAppsOnFarm(List<PTTreeNode> selection, HttpContext Context, System.String sUser, Boolean isFromScheduler)
        {
            String[] colnames = new String[] { "WAP", "URL", "SERVICEAPP", "SERVICEAPPSTATUS","ISCUSTOM" };


            DataSet dsResult = new DataSet();

            DataTable dtHeaderTable = new DataTable();
            if (VersionCompatible.VersionNumber >= SPVersion.SPV14)
            {
                foreach (string column in colnames)
                {
                    dtHeaderTable.Columns.Add(column);
                }

                dsResult.Tables.Add(dtHeaderTable);
            }
            else
            {
                DataTable tableDefault = new DataTable();
                dsResult.Tables.Add("empty");
            }

            // The farm is fetched only on the server object model. The rows themselves come from
            // the content service's web applications.
            if (!SPAccessC.isClientOM)
            {
                SPFarm myFarm = SPAccessC.GetFarm();

                FillServiceAppsDataSet(dtHeaderTable, myFarm);
            }

            return dsResult;
        }

        public static void FillServiceAppsDataSet(DataTable dt, SPFarm myFarm)
        {
            try
            {
                // Web applications are taken from SPWebService.ContentService, not from the farm
                // argument.
                SPWebApplicationCollection webApps = SPWebService.ContentService.WebApplications;
                //loop through web apps to grab list of Service Applications, what proxies they are connected to, and what proxies they are not connected to.
                foreach (SPWebApplication webApp in webApps)
                {
                        // There is one row per proxy per web application, so a proxy shared by
                        // three web applications appears in three rows.
                        foreach (SPServiceApplicationProxy serviceProxy in webApp.ServiceApplicationProxyGroup.Proxies)
                        {
                            
                            DataRow drServiceRow = dt.NewRow();
                            //WAP
                            drServiceRow["WAP"] = galsaRio.Logic.Common.GetDisplayName(SPAccessC.GetCPWap(webApp), false);
                            //URL
                            drServiceRow["URL"] = SPAccessC.GetWAPUrl(webApp);

                            //Service App Name
                            drServiceRow["SERVICEAPP"] = serviceProxy.DisplayName;
                            //Service App Status
                            drServiceRow["SERVICEAPPSTATUS"] = serviceProxy.Status;

                            Object oServiceApp = webApp.ServiceApplicationProxyGroup;
                            Type type = oServiceApp.GetType();
                            // This reads the non-public instance field m_Custom of the proxy group
                            // through reflection. If that field is absent from the loaded
                            // SharePoint assembly, GetField returns null and the call throws.
                            bool value = (Boolean)typeof(SPServiceApplicationProxyGroup).GetField("m_Custom", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(webApp.ServiceApplicationProxyGroup);
                            drServiceRow["ISCUSTOM"] = (value ? "Custom Proxy Group" : "Default Proxy Group");

                            dt.Rows.Add(drServiceRow);
                        }

                }

            }
            catch (Exception ex)
            {
                // Any failure ends the whole fill and reaches the caller. Rows already added stay
                // in the table.
                throw ex;
            }

          }

    }
}

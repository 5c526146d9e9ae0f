/*
 * For one server, appends a row to the caller's table for each service application that
 * SPAccess14.GetServiceApplications returns. Each row is flagged IS2010, carries the server name
 * with a resource suffix and the app name, and holds the permissions and manage link URLs with one
 * leading slash removed. The table must already have these columns. ISSHARED is written only for
 * apps that implement ISharedServiceApplication.
 */
using System;
using System.Collections.Generic;
using galsaRio.Logic;
using System.Data;
using Microsoft.SharePoint.Administration;
using System.Web;
using Belvovan.CommonCore;
using Belvovan.SPAccessCore;

namespace Belvovan.Core.Logic.Operations.Analysis
{
    /// <summary>
    /// ServersOperation specialised operation of farm nodes 
    /// </summary>
    class ServersOperation2010 
    {
           
        /// <summary>
        /// Fills the table with the service applications of a server
        /// </summary>
        /// <param name="myFarm"></param>
        /// <param name="spser"></param>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static System.Data.DataTable Fill2010ServiceDataTable(SPFarm myFarm, SPServer spser, System.Data.DataTable dt)
        {
            foreach (SPServiceApplication servApp in SPAccess14.GetServiceApplications(myFarm, spser))
            {
                
                System.Data.DataRow drServiceRow = dt.NewRow();
                drServiceRow["IS2010"] = true;
                drServiceRow["SERVER"] = string.Format("{0} {1}", spser.DisplayName, xcAdminResources.ServiceApplications);
                drServiceRow["SERVICE"] = servApp.DisplayName;
                // A missing link is stored as an empty string. This also keeps null away from
                // RemoveSlash.
                drServiceRow["SERVICEPERMISSIONS"] = servApp.PermissionsLink == null ? string.Empty : RemoveSlash(servApp.PermissionsLink.Url);
                drServiceRow["SERVICESETTINGS"] = servApp.ManageLink == null ? string.Empty : RemoveSlash(servApp.ManageLink.Url);

                dt.Rows.Add(drServiceRow);

                // Column IsShared is added in schema page context.
                if ((servApp as ISharedServiceApplication) != null)
                {
                    // The row is already in the table, so this assignment updates the added row in
                    // place.
                    drServiceRow["ISSHARED"] = ((ISharedServiceApplication)servApp).Shared;
                }
            }
            return dt;
        }

        /// <summary>
        /// Removes at most one leading slash: "/_admin/a.aspx" becomes "_admin/a.aspx", and "//a"
        /// becomes "/a".
        /// </summary>
        private static string RemoveSlash(string relativeUrl)
        {
            if (relativeUrl.StartsWith("/"))
            {
                relativeUrl = relativeUrl.Remove(0, 1);
            }
            return relativeUrl;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Security.Principal;
using System.Windows.Forms;
using Microsoft.SharePoint.Administration;

namespace InstallerChecks
{
    /// <summary>
    /// Pre-install checks the installer runs against the local SharePoint farm and the SQL server.
    /// </summary>
    public static class InstallChecks
    {
        /// <summary>
        /// The URLs of the farm's content web applications, separated by ';'. On failure the
        /// value is left as it was and, with bShowMsg, the error is shown.
        /// </summary>
        public static void GetWAPS(ref string strWAPS, bool bShowMsg)
        {
            try
            {
                List<string> urls = new List<string>();
                SPWebService webService = SPWebService.ContentService;
                if (webService != null)
                {
                    foreach (SPWebApplication webApp in webService.WebApplications)
                    {
                        urls.Add(webApp.GetResponseUri(SPUrlZone.Default).ToString());
                    }
                }
                strWAPS = String.Join(";", urls.ToArray());
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetWAPS: " + ex.ToString());
                if (bShowMsg)
                {
                    MessageBox.Show(ex.Message, "Warning");
                }
            }
        }

        /// <summary>
        /// The managed paths of the web application at strWapUrl, separated by ';'; empty when
        /// there is no such web application.
        /// </summary>
        public static string GetManagedPaths(string strWapUrl)
        {
            List<string> paths = new List<string>();
            try
            {
                SPWebApplication webApp = SPWebApplication.Lookup(new Uri(strWapUrl));
                if (webApp != null)
                {
                    foreach (SPPrefix prefix in webApp.Prefixes)
                    {
                        paths.Add(prefix.Name);
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetManagedPaths: " + ex.ToString());
            }
            return String.Join(";", paths.ToArray());
        }

        /// <summary>
        /// The application pool account of Central Administration; left as it was when the farm
        /// has none.
        /// </summary>
        public static void GetCASA(ref string strCASA)
        {
            try
            {
                SPWebApplication caWebApp = SPAdministrationWebApplication.Local;
                if (caWebApp != null && caWebApp.ApplicationPool != null)
                {
                    strCASA = caWebApp.ApplicationPool.Username;
                }
            }
            catch (Exception ex)
            {
                Trace.WriteLine("GetCASA: " + ex.ToString());
            }
        }

        public static string GetMachineName()
        {
            return Environment.MachineName;
        }

        /// <summary>
        /// Whether the login holds the sysadmin server role on dbServer; false when the server
        /// cannot be asked.
        /// </summary>
        public static bool HasSysAdminRole(string username, string dbServer)
        {
            bool isSysAdmin = false;
            try
            {
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
                builder.DataSource = dbServer;
                builder.InitialCatalog = "master";
                builder.IntegratedSecurity = true;
                using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
                using (SqlCommand command = new SqlCommand("SELECT IS_SRVROLEMEMBER('sysadmin', @login)", connection))
                {
                    command.Parameters.AddWithValue("@login", username);
                    connection.Open();
                    object result = command.ExecuteScalar();
                    isSysAdmin = result != null && result != DBNull.Value && Convert.ToInt32(result) == 1;
                }
                Trace.WriteLine(isSysAdmin ? Resource1.SysadminEnabled : Resource1.SysadminDisabled);
            }
            catch (Exception ex)
            {
                Trace.WriteLine(Resource1.SQLAccountException + ": " + ex.Message);
            }
            return isSysAdmin;
        }

        /// <summary>
        /// Whether the logged-in account is the farm account, the account Central Administration
        /// runs as.
        /// </summary>
        public static bool IsFarmAccount()
        {
            string farmAccount = "";
            GetCASA(ref farmAccount);
            bool isFarmAccount = !String.IsNullOrEmpty(farmAccount) &&
                String.Equals(farmAccount, WindowsIdentity.GetCurrent().Name, StringComparison.OrdinalIgnoreCase);
            Trace.WriteLine(isFarmAccount ? Resource1.IsFarmAdministrator : Resource1.IsNotFarmAdministrator);
            return isFarmAccount;
        }
    }
}

/*
 * CPDiscovery is a thin front over discovery work. isDiscoveryRunning passes straight through to
 * DiscoveryOperation. UpdateUsersInfo opens an admin connection named DISCOVERY and resolves every
 * user of the current web through CommonC.GetUserId while running with elevated privileges. A
 * failure for one user is only traced, so the loop goes on; a failure outside the loop is logged,
 * wrapped and rethrown. The connection is closed in every case.
 */
namespace Belvovan.AdminBridge.Logic.Operations
{
    using Belvovan.Core.Logic.Operations;
    using System;
    using Belvovan.Lib;
    using Belvovan.SPObjects;
    using Belvovan.SPAccessAdmin;
    using Belvovan.CPCommon;
    using System.Diagnostics;
    using galsaRio.Logic;
    using quaveRex.Logic.CommonProcessing;

    public class CPDiscovery
    {
        /// <summary>
        /// Get the running state of the discovery operation
        /// </summary>
        public static DateTime isDiscoveryRunning()
        {
            // The result is a DateTime rather than a flag, taken unchanged from
            // DiscoveryOperation.
            return DiscoveryOperation.isDiscoveryRunning();
        }

        /// <summary>
        /// Update the info of all users of the current web
        /// </summary>
        public static void UpdateUsersInfo()
        {
            // The same connection name is passed to both OpenAdminConnection and GetUserId, so the
            // lookups refer to the connection opened here.
            string p_sConName = "DISCOVERY";
            WebDataManager dbman = CommonC.OpenAdminConnection(p_sConName); 
            try
            {
                // The current web is resolved before elevation and is then captured by the
                // delegate.
                IxcCPWeb oWeb = SPAccessA.GetCurrentWeb();
                
                xcSecurity.RunWithElevatedPrivileges(() =>  
                {
                    if (SNames.IsTrue("PureSP"))
                    {
                        // With the PureSP setting, the web is reopened by site id and web id
                        // inside the elevated block, and the using disposes that second instance;
                        // otherwise the object resolved before elevation is used directly.
                        using (IxcCPWeb objWeb = SPAccessA.GetWeb(oWeb.GetSiteId(), oWeb.ID))
                        {
                            UpdateUsersInfoAction(objWeb, dbman, p_sConName);
                        }
                    }
                    else
                    {
                        UpdateUsersInfoAction(oWeb, dbman, p_sConName);
                    } 
                });
            }
            catch (Exception ex)
            {
                Common.LogError(ex, string.Empty, "UpdateUserInfo");
                // Callers receive an exception with the message "UpdateUserInfo" and the original
                // error as its InnerException.
                throw new Exception("UpdateUserInfo", ex);
            }
            finally
            {
                // This runs after success and after failure, so the DISCOVERY connection is
                // released either way.
                dbman.CloseAll();
            }
        }

        /// <summary>
        /// user info update logic
        /// </summary>
        /// <param name="oWeb"></param>
        /// <param name="dbman"></param>
        /// <param name="conName"></param>
        private static void UpdateUsersInfoAction(IxcCPWeb oWeb, WebDataManager dbman, string conName)
        {
            foreach (IxcCPUser User in oWeb.GetAllUsers())
            {
                try
                {
                    // The return value is not used; the call is made only for its effect. Its own
                    // catch keeps one failing login from stopping the remaining users.
                    CommonC.GetUserId(User.Login, dbman, conName);
                }
                catch (Exception ex)
                {
                    LoggingUtil.WriteTrace(System.Diagnostics.TraceLevel.Error, "UpdateUserInfo: " + ex.ToString(), Traverse.TraverseTimingSwitch, 170);
                }
            }
        }
    }
}

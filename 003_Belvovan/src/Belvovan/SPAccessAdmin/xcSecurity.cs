using System;
using System.Security;
using System.Security.Permissions;
using Microsoft.SharePoint;
using System.Web;
using System.Security.Policy;

namespace Belvovan.SPAccessAdmin
{
    public class xcSecurity
    {
        /// <summary>
        /// Shared static flag read by the one-argument RunWithElevatedPrivileges.
        /// </summary>
        public static bool IsClientOM;
        public static bool IsInitialized;

        /// <summary>
        /// Always elevates, whatever IsClientOM holds.
        /// </summary>
        public static void RunWithSystemPrivileges(System.Action codeToRun)
        {
            SPSecurity.RunWithElevatedPrivileges(delegate()
            {
                codeToRun();
            });
        }
        public static void RunWithElevatedPrivileges(Action codeToRun)
        {
            //Not required to elevate under client OM as permission is handled
            RunWithElevatedPrivileges(codeToRun, IsClientOM);
        }
        /// <summary>
        /// Under the client model the code runs as the current user, since its permissions are
        /// handled there.
        /// </summary>
        public static void RunWithElevatedPrivileges(Action codeToRun, bool isClientOM)
        {

            //Not required to elevate under client OM as permission is handled
            if (isClientOM)
            {
                codeToRun();
            }
            else
            {
                SPSecurity.RunWithElevatedPrivileges(delegate()
                {
                    codeToRun();
                });
            }
        }
    }
}

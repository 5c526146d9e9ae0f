// Stand-in for Microsoft.SharePoint.SPSecurity: runs code with the rights of the system account.
// While the code runs, webs report the system account as their current user.
using System;

namespace Microsoft.SharePoint
{
    public static class SPSecurity
    {
        public delegate void CodeToRunElevated();

        [ThreadStatic]
        private static int elevation;

        internal static bool IsElevated { get { return elevation > 0; } }

        public static void RunWithElevatedPrivileges(CodeToRunElevated secureCode)
        {
            elevation++;
            try
            {
                secureCode();
            }
            finally
            {
                elevation--;
            }
        }

        /// <summary>Whether access-denied errors send the request to the access-denied page (kept, not acted on outside a page).</summary>
        public static bool CatchAccessDeniedException { get; set; } = true;
    }
}

/*
 * Web-level receivers for a web being added, provisioned or deleted, and a site collection being
 * deleted. Each switches the thread to the process identity, calls one PolicyCommon2010 routine
 * and restores the identity in finally. On exception each clears Cancel and logs, so no error in
 * the routine ever cancels the event. Site deletion reuses the web-deletion routine.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using TalvoNex.SharePoint.Diagnostics;
using System.Security.Principal;

namespace xcCPPolicy
{
    /// <summary>
    /// Web Events
    /// </summary>
    public class ControlPointPolicyEventReceiver : SPWebEventReceiver
    {
        /// <summary>
        /// Called when [web adding] useful for securing creation of sites
        /// </summary>
        /// <param name="properties">The <see cref="Microsoft.SharePoint.SPWebEventProperties"/> instance containing the event data.</param>
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void WebAdding(SPWebEventProperties properties)
        {
            try
            {
                // Impersonating IntPtr.Zero runs the routine as the process account; Undo in the
                // finally puts the caller's identity back.
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Only this handler passes properties by ref, so the routine may replace the
                    // object whose Cancel the catch later clears.
                    PolicyCommon2010.CPPolicyEventReceiverWebAdding(ref properties);
                }
                finally
                {
                    if (impContext != null)
                        impContext.Undo();
                }
            }
            catch (Exception exc)
            {
                // A failed check lets the web be created rather than blocking it.
                properties.Cancel = false;
                Logging.LogException("PolicyLog", exc);
            }
        }
        
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void WebProvisioned(SPWebEventProperties properties)
        {
           try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Runs after the web exists; properties are passed by value.
                    PolicyCommon2010.CPPolicyEventReceiverWebProvisioned(properties);
                }
                finally
                {
                    if (impContext != null)
                        impContext.Undo();
                }
            }
            catch (Exception exc)
            {
                properties.Cancel = false;
                Logging.LogException("PolicyLog", exc);
            }
        }
    
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void WebDeleting(SPWebEventProperties properties)
        {
            try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Deleting is a before-event, so the routine runs before the web is removed.
                    PolicyCommon2010.CPPolicyEventReceiverWebDeleting(properties);
                }
                finally
                {
                    if (impContext != null)
                        impContext.Undo();
                }
            }
            catch (Exception exc)
            {
                properties.Cancel = false;
                Logging.LogException("PolicyLog", exc);
            }         
        }

        /// <summary>
        /// Provides transition support for SITE DELETE from while to new triggering of SITE event
        /// </summary>
        /// <param name="properties"></param>
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void SiteDeleting(SPWebEventProperties properties)
        {
            try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Routed to the web-deletion routine, so removing a site collection is handled
                    // with the same logic as removing a web.
                    PolicyCommon2010.CPPolicyEventReceiverWebDeleting(properties);
                }
                finally
                {
                    if (impContext != null)
                        impContext.Undo();
                }
            }
            catch (Exception exc)
            {
                properties.Cancel = false;
                Logging.LogException("PolicyLog", exc);
            }
        }
    }
}

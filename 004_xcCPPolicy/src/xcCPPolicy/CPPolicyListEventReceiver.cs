/*
 * Three list receivers that react after a list is created, each passing the event to its own
 * PolicyCommon2010 routine. All share one pattern: switch the thread to the process identity and
 * call the routine with the properties by value. The identity switch is undone in finally, and on
 * any exception Cancel is cleared and the error logged.
 */
using System;
using System.Security.Permissions;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using TalvoNex.SharePoint.Diagnostics;
using System.Security.Principal;

namespace xcCPPolicy
{
    /// <summary>
    /// List Events
    /// </summary>
    public class ControlPointPolicyListEventReceiver : SPListEventReceiver
    {
        /// <summary>
        /// A list was added.
        /// </summary>
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void ListAdded(SPListEventProperties properties)
        {
            try
            {
                // Reverting to the process account lets the routine run with that account's
                // rights; Undo restores the caller's identity even when the routine throws.
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Properties go by value here, unlike the by-ref calls in the item receivers.
                    PolicyCommon2010.CPPolicyListEventReceiverListAdded(properties);
                }
                finally
                {
                    if (impContext != null)
                        impContext.Undo();
                }
            }
            catch (Exception exc)
            {
                // Errors never cancel the operation; they are only logged.
                properties.Cancel = false;
                Logging.LogException("PolicyLog", exc);
            }
        }
    }

    /// <summary>
    /// Same wrapper as above, calling the list-added routine for item deletion.
    /// </summary>
    public class ControlPointPolicyListEventReceiverItemDeletion : SPListEventReceiver
    {
        /// <summary>
        /// A list was added.
        /// </summary>
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void ListAdded(SPListEventProperties properties)
        {
            try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    PolicyCommon2010.CPPolicyListEventReceiverItemDeletionListAdded(properties);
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

    /// <summary>
    /// Same wrapper again, calling the list-added routine for content insertion.
    /// </summary>
    public class ControlPointPolicyListEventReceiverContentInsertion : SPListEventReceiver
    {
        /// <summary>
        /// A list was added.
        /// </summary>        
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void ListAdded(SPListEventProperties properties)
        {
            try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    PolicyCommon2010.CPPolicyListEventReceiverContentInsertionListAdded(properties);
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

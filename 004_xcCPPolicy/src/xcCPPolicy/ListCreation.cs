/*
 * Three list receivers for a list being added, a list having been added and a list being deleted.
 * Each calls one PolicyCommon2010 routine under the process identity and restores the caller's
 * identity in finally. On any exception each clears Cancel and logs, so an error in the routine
 * never stops the list operation. The before-events pass properties by ref; the after-event passes
 * them by value.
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
    /// Handles the before-event for list creation, so the routine runs before the list exists.
    /// </summary>
    public class ControlPointPolicyListCreationEventReceiver : SPListEventReceiver
    {
        /// <summary>
        /// Called when the list is being added.
        /// </summary>        
        /// <param name="properties">The <see cref="Microsoft.SharePoint.SPListEventProperties"/> instance containing the event data.</param>
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void ListAdding(SPListEventProperties properties)
        {
            try
            {
                // IntPtr.Zero reverts the thread to the process account; Undo restores the
                // original identity whether or not the routine throws.
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Passed by ref, so the routine may replace the properties object that the
                    // catch then updates.
                    PolicyCommon2010.CPPolicyEventReceiverListAdding(ref properties);
                }
                finally
                {
                    if (impContext != null)
                        impContext.Undo();
                }
            }
            catch (Exception exc)
            {
                // Errors let the list be created and are only logged.
                properties.Cancel = false;
                Logging.LogException("PolicyLog", exc);
            }
        }
    }

    /// <summary>
    /// After-event counterpart; the list already exists when the routine runs, and properties go by
    /// value.
    /// </summary>
    public class ControlPointPolicyListAddedEventReceiver : SPListEventReceiver
    {
        /// <summary>
        /// Called when the list is added.
        /// </summary>        
        /// <param name="properties">The <see cref="Microsoft.SharePoint.SPListEventProperties"/> instance containing the event data.</param>
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void ListAdded(SPListEventProperties properties)
        {
            try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    PolicyCommon2010.CPPolicyEventReceiverListAdded(properties);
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
    /// Handles the before-event for list deletion.
    /// </summary>
    public class ControlPointPolicyListDeletionEventReceiver : SPListEventReceiver
    {
        /// <summary>
        /// Called when the list is deleting.
        /// </summary>        
        /// <param name="properties">The <see cref="Microsoft.SharePoint.SPListEventProperties"/> instance containing the event data.</param>
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void ListDeleting(SPListEventProperties properties)
        {
            try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Passed by ref like ListAdding; the catch clears Cancel so an error does not
                    // block the delete.
                    PolicyCommon2010.CPPolicyEventReceiverListDeleting(ref properties);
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

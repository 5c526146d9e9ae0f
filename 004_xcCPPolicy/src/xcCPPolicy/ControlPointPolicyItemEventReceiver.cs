/*
 * Item-level receiver covering add, update, delete and attachment events, both the "-ing" events
 * raised before a change and the "-ed" events raised after it. Every handler reverts the thread to
 * the process identity and calls the matching PolicyCommon2010 routine with the properties by ref.
 * It then undoes the identity switch in finally, and on any exception clears Cancel and logs. The
 * class holds no state, so each event is handled independently.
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
    /// List Item Events
    /// </summary>
    public class ControlPointPolicyItemEventReceiver : SPItemEventReceiver
    {
        /// <summary>
        /// An item is being added.
        /// </summary>
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void ItemAdding(SPItemEventProperties properties)
        {
            try
            {
                // Reverting to the process account runs the routine under that account; Undo in
                // the finally restores the caller's identity even when the routine throws.
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Passed by ref, so the routine may swap the properties object; the catch then
                    // clears Cancel on whichever object is left.
                    PolicyCommon2010.CPPolicyEventReceiverItemAdding(ref properties);
                }
                finally
                {
                    if (impContext != null)
                        impContext.Undo();
                }
            }
            catch (Exception exc)
            {
                // A failure never blocks the add; the exception goes to the diagnostics log at
                // High severity.
                properties.Cancel = false;
                Logging.LogException("PolicyLog", exc);
            }
        }

        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void ItemAdded(SPItemEventProperties properties)
        {
            try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // After-event counterpart of ItemAdding, with identical error handling.
                    PolicyCommon2010.CPPolicyEventReceiverItemAdded(ref properties);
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
        public override void ItemUpdating(SPItemEventProperties properties)
        {
            try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Before-event for edits; on error the update goes ahead.
                    PolicyCommon2010.CPPolicyEventReceiverItemUpdating(ref properties);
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
        public override void ItemUpdated(SPItemEventProperties properties)
        {
            try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // After-event for edits, raised once the change is saved.
                    PolicyCommon2010.CPPolicyEventReceiverItemUpdated(ref properties);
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
        public override void ItemDeleting(SPItemEventProperties properties)
        {
            try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Before-event for deletion; an exception lets the delete proceed.
                    PolicyCommon2010.CPPolicyEventReceiverItemDeleting(ref properties);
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
        public override void ItemAttachmentAdding(SPItemEventProperties properties)
        {            
            try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Unlike the size and extension receivers, this one sends attachment adds to a
                    // dedicated attachment routine rather than to ItemAdding.
                    PolicyCommon2010.CPPolicyEventReceiverItemAttachmentAdding(ref properties);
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
        public override void ItemAttachmentAdded(SPItemEventProperties properties)
        {
            try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Runs after an attachment has been added.
                    PolicyCommon2010.CPPolicyEventReceiverItemAttachmentAdded(ref properties);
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
        public override void ItemAttachmentDeleting(SPItemEventProperties properties)
        {
            try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Runs before an attachment is removed; errors let the removal proceed.
                    PolicyCommon2010.CPPolicyEventReceiverItemAttachmentDeleting(ref properties);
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

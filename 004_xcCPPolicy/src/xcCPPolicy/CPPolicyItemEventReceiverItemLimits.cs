/*
 * Two item receivers that each pass the adding event to their own PolicyCommon2010 routine and
 * route attachment adds through the same handler. The call runs under the process identity, which
 * is restored afterwards. Any exception is logged and the event is left uncancelled.
 */
using System;
using System.Security.Permissions;
using System.Security.Principal;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Security;
using Microsoft.SharePoint.Utilities;
using TalvoNex.SharePoint.Diagnostics;

namespace xcCPPolicy
{
    /// <summary>
    /// List Item Events break out of item level policy
    /// </summary>
    public class ControlPointPolicyListItemSizeLimit : SPItemEventReceiver
    {
        /// <summary>
        /// The assert grants the object-model permission this handler needs under code access
        /// security.
        /// </summary>
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void ItemAdding(SPItemEventProperties properties)
        {
            try
            {
                // Impersonating IntPtr.Zero reverts the thread to the process account for the
                // call; the finally undoes it even if the routine throws.
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Passed by ref, so the routine can replace the properties object seen here,
                    // and the catch then works on that object.
                    PolicyCommon2010.CPPolicyEventReceiverItemAddingItemLimit(ref properties);
                }
                finally
                {
                    if (impContext != null)
                        impContext.Undo();
                }
            }
            catch (Exception exc)
            {
                // A failure lets the add go ahead rather than blocking it, and the exception is
                // logged.
                properties.Cancel = false;
                Logging.LogException("PolicyLog", exc);
            }
        }
        /// <summary>
        /// Need to override default handling for attachments since it doesn't properly reference ItemAdding
        /// </summary>
        /// <param name="properties"></param>
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void ItemAttachmentAdding(SPItemEventProperties properties)
        {
            // Attachment adds are checked exactly as item adds, with the same identity switch and
            // error handling.
            ItemAdding(properties);
        }
    }
    /// <summary>
    /// List Item Events break out of item level policy
    /// </summary>
    public class ControlPointPolicyListItemExtensionLimit : SPItemEventReceiver
    {
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void ItemAdding(SPItemEventProperties properties)
        {
            try
            {
                WindowsImpersonationContext impContext = WindowsIdentity.Impersonate(IntPtr.Zero);
                try
                {
                    // Same pattern as the first receiver, calling the file-extension routine
                    // instead.
                    PolicyCommon2010.CPPolicyEventReceiverItemAddingItemFileExtension(ref properties);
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
        /// Need to override default handling for attachments since it doesn't properly reference ItemAdding
        /// </summary>
        /// <param name="properties"></param>
        [SharePointPermission(SecurityAction.Assert, ObjectModel = true)]
        public override void ItemAttachmentAdding(SPItemEventProperties properties)
        {
            ItemAdding(properties);           
        }
    }
}

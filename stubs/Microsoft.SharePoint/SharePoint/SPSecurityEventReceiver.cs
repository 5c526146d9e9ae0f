// Stand-in for Microsoft.SharePoint.SPSecurityEventReceiver: the base of security event receivers.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// Has only the before events here; SharePoint's class also offers after events such as
    /// GroupAdded and InheritanceBroken.
    /// </summary>
    public class SPSecurityEventReceiver : SPEventReceiverBase
    {
        public virtual void GroupAdding(SPSecurityEventProperties properties) { }
        public virtual void GroupUpdating(SPSecurityEventProperties properties) { }
        public virtual void GroupDeleting(SPSecurityEventProperties properties) { }
        public virtual void GroupUserAdding(SPSecurityEventProperties properties) { }
        public virtual void GroupUserDeleting(SPSecurityEventProperties properties) { }
        public virtual void RoleDefinitionAdding(SPSecurityEventProperties properties) { }
        public virtual void RoleDefinitionUpdating(SPSecurityEventProperties properties) { }
        public virtual void RoleDefinitionDeleting(SPSecurityEventProperties properties) { }
        public virtual void RoleAssignmentAdding(SPSecurityEventProperties properties) { }
        public virtual void RoleAssignmentDeleting(SPSecurityEventProperties properties) { }
        public virtual void InheritanceBreaking(SPSecurityEventProperties properties) { }
        public virtual void InheritanceResetting(SPSecurityEventProperties properties) { }
    }
}

// Stand-in for Microsoft.SharePoint.SPListEventReceiver: the base of list event receivers.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// Unlike SharePoint's class, it lacks the field event methods.
    /// </summary>
    public class SPListEventReceiver : SPEventReceiverBase
    {
        public virtual void ListAdding(SPListEventProperties properties) { }
        public virtual void ListAdded(SPListEventProperties properties) { }
        public virtual void ListDeleting(SPListEventProperties properties) { }
        public virtual void ListDeleted(SPListEventProperties properties) { }
    }
}

// Stand-in for Microsoft.SharePoint.SPItemEventReceiver: the base of list item event receivers.
namespace Microsoft.SharePoint
{
    public class SPItemEventReceiver : SPEventReceiverBase
    {
        /// <summary>
        /// Lacks the library's check-in, check-out and file-move handlers, such as ItemCheckedIn
        /// and ItemFileMoving, so overrides of those do not compile against this stub.
        /// </summary>
        public virtual void ItemAdding(SPItemEventProperties properties) { }
        public virtual void ItemAdded(SPItemEventProperties properties) { }
        public virtual void ItemUpdating(SPItemEventProperties properties) { }
        public virtual void ItemUpdated(SPItemEventProperties properties) { }
        public virtual void ItemDeleting(SPItemEventProperties properties) { }
        public virtual void ItemDeleted(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentAdding(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentAdded(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentDeleting(SPItemEventProperties properties) { }
        public virtual void ItemAttachmentDeleted(SPItemEventProperties properties) { }
    }
}

// Stand-in for Microsoft.SharePoint.SPWebEventReceiver: the base of web event receivers.
namespace Microsoft.SharePoint
{
    /// <summary>
    /// Unlike SharePoint's base class, this one has no WebMoving or WebMoved.
    /// </summary>
    public class SPWebEventReceiver : SPEventReceiverBase
    {
        public virtual void WebAdding(SPWebEventProperties properties) { }
        public virtual void WebProvisioned(SPWebEventProperties properties) { }
        public virtual void WebDeleting(SPWebEventProperties properties) { }
        public virtual void WebDeleted(SPWebEventProperties properties) { }
        public virtual void SiteDeleting(SPWebEventProperties properties) { }
        public virtual void SiteDeleted(SPWebEventProperties properties) { }
    }
}

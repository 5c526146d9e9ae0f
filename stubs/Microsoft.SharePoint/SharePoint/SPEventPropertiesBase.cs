// Stand-in for Microsoft.SharePoint.SPEventPropertiesBase: what every event receiver is given;
// setting Cancel (or Status) in a -ing event refuses the change, with ErrorMessage as the error.
using System;

namespace Microsoft.SharePoint
{
    public class SPEventPropertiesBase : IDisposable
    {
        internal SPEventPropertiesBase(SPEventReceiverType eventType, Guid siteId)
        {
            EventType = eventType;
            SiteId = siteId;
        }

        public SPEventReceiverType EventType { get; private set; }
        public Guid SiteId { get; private set; }
        public SPEventReceiverStatus Status { get; set; }
        public string ErrorMessage { get; set; }
        public string RedirectUrl { get; set; }
        public string ReceiverData { get; internal set; }

        public bool Cancel
        {
            get { return Status != SPEventReceiverStatus.Continue; }
            set { Status = value ? SPEventReceiverStatus.CancelWithError : SPEventReceiverStatus.Continue; }
        }

        public void Dispose()
        {
        }
    }
}

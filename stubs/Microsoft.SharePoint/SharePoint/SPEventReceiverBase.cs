// Stand-in for Microsoft.SharePoint.SPEventReceiverBase: the base of event receivers; with
// EventFiringEnabled false, changes made by the receiver's thread run no receivers.
using Microsoft.SharePoint.Internal;

namespace Microsoft.SharePoint
{
    public class SPEventReceiverBase
    {
        protected bool EventFiringEnabled
        {
            get { return EventHost.FiringEnabled; }
            set { EventHost.FiringEnabled = value; }
        }

        public void DisableEventFiring()
        {
            EventHost.FiringEnabled = false;
        }

        public void EnableEventFiring()
        {
            EventHost.FiringEnabled = true;
        }
    }
}

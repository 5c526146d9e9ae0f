// Stand-in for Microsoft.SharePoint.SPEventReceiverDefinition: a receiver class registered for an
// event on a list, web or site collection.
using System;

namespace Microsoft.SharePoint
{
    public class SPEventReceiverDefinition
    {
        private readonly SPEventReceiverDefinitionCollection owner;

        internal SPEventReceiverDefinition(SPEventReceiverDefinitionCollection owner)
        {
            this.owner = owner;
            Id = Guid.NewGuid();
            SequenceNumber = 10000;
        }

        public Guid Id { get; private set; }
        public string Name { get; set; }
        public SPEventReceiverType Type { get; set; }
        public string Assembly { get; set; }
        public string Class { get; set; }
        public int SequenceNumber { get; set; }
        public SPEventReceiverSynchronization Synchronization { get; set; }
        public string Data { get; set; }
        public Guid HostId { get { return owner.HostId; } }

        public void Update()
        {
            owner.Save(this);
        }

        public void Delete()
        {
            owner.Remove(this);
        }
    }
}

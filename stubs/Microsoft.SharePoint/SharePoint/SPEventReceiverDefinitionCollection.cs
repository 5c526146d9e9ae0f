// Stand-in for Microsoft.SharePoint.SPEventReceiverDefinitionCollection: the receivers registered on a
// list, web or site collection.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint
{
    public class SPEventReceiverDefinitionCollection : IEnumerable<SPEventReceiverDefinition>
    {
        private readonly object host;
        private readonly List<SPEventReceiverDefinition> definitions = new List<SPEventReceiverDefinition>();

        internal SPEventReceiverDefinitionCollection(object host)
        {
            this.host = host;
        }

        internal Guid HostId
        {
            get
            {
                if (host is SPList) return ((SPList)host).ID;
                if (host is SPWeb) return ((SPWeb)host).ID;
                if (host is SPSite) return ((SPSite)host).ID;
                return Guid.Empty;
            }
        }

        public int Count { get { return definitions.Count; } }
        public SPEventReceiverDefinition this[int index] { get { return definitions[index]; } }

        public SPEventReceiverDefinition this[Guid eventReceiverId]
        {
            get
            {
                SPEventReceiverDefinition d = definitions.Find(r => r.Id == eventReceiverId);
                if (d == null) throw new ArgumentException("Value does not fall within the expected range.");
                return d;
            }
        }

        public bool EventReceiverDefinitionExist(Guid eventReceiverId)
        {
            return definitions.Exists(r => r.Id == eventReceiverId);
        }

        public void Add(SPEventReceiverType receiverType, string assembly, string className)
        {
            SPEventReceiverDefinition d = Add();
            d.Type = receiverType;
            d.Assembly = assembly;
            d.Class = className;
            d.Update();
        }

        /// <summary>A new definition; it is registered by its Update.</summary>
        public SPEventReceiverDefinition Add()
        {
            return new SPEventReceiverDefinition(this);
        }

        internal void Save(SPEventReceiverDefinition definition)
        {
            if (!definitions.Contains(definition)) definitions.Add(definition);
        }

        internal void Remove(SPEventReceiverDefinition definition)
        {
            definitions.Remove(definition);
        }

        public IEnumerator<SPEventReceiverDefinition> GetEnumerator() { return definitions.ToArray().AsEnumerable().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

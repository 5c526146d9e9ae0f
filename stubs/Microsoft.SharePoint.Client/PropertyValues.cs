// Stands in for Microsoft.SharePoint.Client.PropertyValues of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class PropertyValues : ClientObject
    {
        private Dictionary<string, object> values;
        internal override void OnRefresh(object server)
        {
            values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            System.Collections.IDictionary farmValues = server as System.Collections.IDictionary;
            if (farmValues != null)
                foreach (System.Collections.DictionaryEntry entry in farmValues)
                    values[entry.Key.ToString()] = entry.Value;
        }
        public Dictionary<string, object> FieldValues { get { if (values == null) throw new PropertyOrFieldNotInitializedException("FieldValues"); return values; } }
        public object this[string propertyName]
        {
            get { object value; FieldValues.TryGetValue(propertyName, out value); return value; }
            // Queues the write at once; SharePoint sends it only when the owning object's Update
            // runs.
            set
            {
                if (values != null)
                    values[propertyName] = value;
                Queue(() => ((System.Collections.IDictionary)Server)[propertyName] = value);
            }
        }
    }
}

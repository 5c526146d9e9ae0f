// Stands in for Microsoft.SharePoint.Client.FieldStringValues of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class FieldStringValues : ClientObject
    {
        private Dictionary<string, string> values;
        public Dictionary<string, string> FieldValues
        {
            get
            {
                if (values == null)
                    throw new PropertyOrFieldNotInitializedException("FieldValues");
                return values;
            }
        }
        public string this[string fieldName] { get { string value; FieldValues.TryGetValue(fieldName, out value); return value; } }
        internal override void OnRefresh(object server)
        {
            // Text here is each value's ToString (empty for null), not the server's rendered
            // display text.
            values = FarmItems.FieldValues(server).ToDictionary(v => v.Key, v => v.Value == null ? string.Empty : v.Value.ToString());
        }
    }
}

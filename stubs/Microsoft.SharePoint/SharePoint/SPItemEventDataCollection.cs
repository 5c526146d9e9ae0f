// Stand-in for Microsoft.SharePoint.SPItemEventDataCollection: field values before or after an item
// change, by internal name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPItemEventDataCollection : IEnumerable
    {
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public int Count { get { return values.Count; } }

        public object this[string fieldName]
        {
            get
            {
                object value;
                return values.TryGetValue(fieldName, out value) ? value : null;
            }
            set { values[fieldName] = value; }
        }

        public IEnumerator GetEnumerator()
        {
            foreach (KeyValuePair<string, object> v in new List<KeyValuePair<string, object>>(values))
                yield return new DictionaryEntry(v.Key, v.Value);
        }
    }
}

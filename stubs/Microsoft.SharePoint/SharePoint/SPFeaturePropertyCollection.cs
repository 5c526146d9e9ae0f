// Stand-in for Microsoft.SharePoint.SPFeaturePropertyCollection: a feature's properties by name.
using System;
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint
{
    public class SPFeaturePropertyCollection : IEnumerable<SPFeatureProperty>
    {
        private readonly List<SPFeatureProperty> properties = new List<SPFeatureProperty>();

        public int Count { get { return properties.Count; } }

        public SPFeatureProperty this[string name]
        {
            get { return properties.Find(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public void Add(SPFeatureProperty property)
        {
            properties.RemoveAll(p => string.Equals(p.Name, property.Name, StringComparison.OrdinalIgnoreCase));
            properties.Add(property);
        }

        /// <summary>
        /// Does nothing, because added properties are kept at once; SharePoint writes the
        /// properties to its configuration store only on Update.
        /// </summary>
        public void Update()
        {
        }

        public IEnumerator<SPFeatureProperty> GetEnumerator() { return properties.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

// Stands in for Microsoft.SharePoint.Client.Taxonomy.TaxonomyFieldValueCollection of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomyFieldValueCollection : ClientObject, IEnumerable<TaxonomyFieldValue>
    {
        private readonly List<TaxonomyFieldValue> values = new List<TaxonomyFieldValue>();
        protected TaxonomyFieldValueCollection() { }
        public TaxonomyFieldValueCollection(ClientRuntimeContext context, string fieldValue, Field creatingField) : base(context)
        {
            PopulateFromLabelGuidPairs(fieldValue);
        }
        public int Count { get { return values.Count; } }
        public TaxonomyFieldValue this[int index] { get { return values[index]; } }
        public IEnumerator<TaxonomyFieldValue> GetEnumerator() { return values.GetEnumerator(); }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() { return GetEnumerator(); }
        internal override void OnRefresh(object server)
        {
            if (server != null)
                PopulateFromLabelGuidPairs(server.ToString());
        }
        public void PopulateFromLabelGuidPairs(string text)
        {
            values.Clear();
            if (string.IsNullOrEmpty(text))
                return;
            foreach (string pair in text.Split(new[] { ";#" }, StringSplitOptions.RemoveEmptyEntries))
            {
                TaxonomyFieldValue value = TaxonomyFieldValue.Parse(pair);
                if (value != null)
                    values.Add(value);
            }
        }
        public override string ToString() { return string.Join(";#", values.Select(v => v.ToString())); }
    }
}

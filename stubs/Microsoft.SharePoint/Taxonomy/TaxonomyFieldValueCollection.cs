// Stand-in for Microsoft.SharePoint.Taxonomy.TaxonomyFieldValueCollection: the values of a multi-value taxonomy column, written "label|guid;label|guid".
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    /// <summary>
    /// The constructor ignores the field it is given; parsing drops parts that are only numbers.
    /// </summary>
    public class TaxonomyFieldValueCollection : List<TaxonomyFieldValue>
    {
        public TaxonomyFieldValueCollection(SPField parentField)
        {
        }

        public TaxonomyFieldValueCollection(string fieldValue) : this((SPField)null)
        {
            PopulateFromLabelGuidPairs(fieldValue);
        }

        /// <summary>Reads "label|guid;label|guid" (the stored form "id;#label|guid;#id;#label|guid" too).</summary>
        public void PopulateFromLabelGuidPairs(string text)
        {
            Clear();
            if (string.IsNullOrEmpty(text)) return;
            foreach (string part in text.Split(new[] { ";#", ";" }, StringSplitOptions.RemoveEmptyEntries))
            {
                int dummy;
                if (int.TryParse(part, out dummy) && part.IndexOf('|') < 0) continue;
                TaxonomyFieldValue v = new TaxonomyFieldValue((SPField)null);
                v.PopulateFromLabelGuidPair(part);
                Add(v);
            }
        }

        public override string ToString()
        {
            return string.Join(";", this.Select(v => v.ToString()).ToArray());
        }
    }
}

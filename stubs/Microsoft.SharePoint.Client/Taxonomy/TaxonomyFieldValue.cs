// Stands in for Microsoft.SharePoint.Client.Taxonomy.TaxonomyFieldValue of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client.Taxonomy
{
    public class TaxonomyFieldValue
    {
        public string Label { get; set; }
        public string TermGuid { get; set; }
        public int WssId { get; set; }
        internal static TaxonomyFieldValue Parse(string value)
        {
            if (string.IsNullOrEmpty(value))
                return null;
            string[] parts = value.Split('|');
            string label = parts[0];
            int hash = label.IndexOf(";#", StringComparison.Ordinal);
            int wssId = -1;
            if (hash > 0 && int.TryParse(label.Substring(0, hash), out wssId))
                label = label.Substring(hash + 2);
            else
                wssId = -1;
            return new TaxonomyFieldValue { Label = label, TermGuid = parts.Length > 1 ? parts[1] : string.Empty, WssId = wssId };
        }
        public override string ToString() { return Label + "|" + TermGuid; }
    }
}

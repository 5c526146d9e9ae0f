// Stand-in for Microsoft.SharePoint.Taxonomy.TaxonomyFieldValue: one value of a taxonomy column: the term's label and id and the id of the
// term's row in the site's hidden taxonomy list (WssId), written "label|termguid".
using System;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomyFieldValue
    {
        public TaxonomyFieldValue(SPField parentField)
        {
            WssId = -1;
            Label = "";
            TermGuid = "";
        }

        public TaxonomyFieldValue(string fieldValue) : this((SPField)null)
        {
            PopulateFromLabelGuidPair(fieldValue);
        }

        public string Label { get; set; }
        public string TermGuid { get; set; }
        public int WssId { get; set; }

        /// <summary>The value as stored: "WssId;#label|termguid".</summary>
        public string ValidatedString { get { return WssId + ";#" + Label + "|" + TermGuid; } }

        /// <summary>Reads "label|termguid" (a leading "WssId;#" is read too).</summary>
        public void PopulateFromLabelGuidPair(string text)
        {
            text = text ?? "";
            int hash = text.IndexOf(";#", StringComparison.Ordinal);
            if (hash > -1)
            {
                int id;
                if (int.TryParse(text.Substring(0, hash), out id)) WssId = id;
                text = text.Substring(hash + 2);
            }
            int bar = text.LastIndexOf('|');
            Label = bar < 0 ? text : text.Substring(0, bar);
            TermGuid = bar < 0 ? "" : text.Substring(bar + 1);
        }

        public override string ToString()
        {
            return Label + "|" + TermGuid;
        }
    }
}

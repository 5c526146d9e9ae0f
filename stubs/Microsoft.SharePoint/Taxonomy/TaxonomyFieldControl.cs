// Stand-in for Microsoft.SharePoint.Taxonomy.TaxonomyFieldControl: the text form of taxonomy values.
using System.Linq;

namespace Microsoft.SharePoint.Taxonomy
{
    public class TaxonomyFieldControl
    {
        /// <summary>The values as "label|guid" pairs joined by ";".</summary>
        public static string GetMultipleValueText(TaxonomyFieldValueCollection values)
        {
            return string.Join(";", values.Select(v => v.Label + TaxonomyField.TaxonomyGuidLabelDelimiter + v.TermGuid).ToArray());
        }
    }
}

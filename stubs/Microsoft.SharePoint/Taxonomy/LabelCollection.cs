// Stand-in for Microsoft.SharePoint.Taxonomy.LabelCollection: labels of a term.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.SharePoint.Taxonomy
{
    public class LabelCollection : ReadOnlyCollection<Label>
    {
        internal LabelCollection(IList<Label> labels) : base(labels)
        {
        }
    }
}

// Stand-in for Microsoft.SharePoint.SPQuery: a CAML query on a list (Where, OrderBy, RowLimit); the
// stand-in evaluates it on the list's items.
namespace Microsoft.SharePoint
{
    public class SPQuery
    {
        public SPQuery()
        {
            Query = "";
            ViewFields = "";
            ViewAttributes = "";
        }

        public string Query { get; set; }
        public string ViewFields { get; set; }
        public bool ViewFieldsOnly { get; set; }
        public string ViewAttributes { get; set; }
        public uint RowLimit { get; set; }
        public SPFolder Folder { get; set; }
        public bool IncludeMandatoryColumns { get; set; }
        public bool DatesInUtc { get; set; }

        /// <summary>A query on the view's query, fields and row limit.</summary>
        public SPQuery(SPView view) : this()
        {
            Query = view.Query ?? "";
            ViewFields = string.Concat(System.Linq.Enumerable.Select(view.ViewFields, f => "<FieldRef Name=\"" + f + "\" />"));
            RowLimit = view.RowLimit;
        }

        /// <summary>Where a paged query goes on from (null: from the start).</summary>
        public SPListItemCollectionPosition ListItemCollectionPosition { get; set; }

        /// <summary>The query as a View element (fields, query, row limit).</summary>
        public string ViewXml
        {
            get
            {
                return "<View" + (string.IsNullOrEmpty(ViewAttributes) ? "" : " " + ViewAttributes) + "><ViewFields>" + ViewFields + "</ViewFields><Query>" + Query + "</Query>"
                    + (RowLimit > 0 ? "<RowLimit>" + RowLimit + "</RowLimit>" : "") + "</View>";
            }
            set
            {
                System.Xml.Linq.XElement view = System.Xml.Linq.XElement.Parse(value);
                System.Xml.Linq.XElement q = view.Element("Query");
                System.Xml.Linq.XElement f = view.Element("ViewFields");
                System.Xml.Linq.XElement r = view.Element("RowLimit");
                Query = q == null ? "" : string.Concat(q.Nodes());
                ViewFields = f == null ? "" : string.Concat(f.Nodes());
                RowLimit = r == null ? 0 : uint.Parse(r.Value);
            }
        }
    }
}

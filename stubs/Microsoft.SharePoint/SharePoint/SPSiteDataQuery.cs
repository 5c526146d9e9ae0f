// Stand-in for Microsoft.SharePoint.SPSiteDataQuery: a query over the lists of several webs: which
// webs (Webs: none for this web, Scope='Recursive' for it and its sub webs, Scope='SiteCollection'),
// which lists (Lists BaseType), the CAML Where (Query), the columns (ViewFields) and RowLimit.
namespace Microsoft.SharePoint
{
    public class SPSiteDataQuery
    {
        public string Webs { get; set; }
        public string Lists { get; set; }
        public string Query { get; set; }
        public string ViewFields { get; set; }
        public uint RowLimit { get; set; }
    }
}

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
    }
}

// Stand-in for Microsoft.SharePoint.SPView: a view of a list: its title, CAML query (grouping and
// order) and the columns it shows.
namespace Microsoft.SharePoint
{
    public class SPView
    {
        internal SPView(SPList list, string title)
        {
            ParentList = list;
            Title = title;
            Query = "";
            ViewFields = new SPViewFieldCollection(list);
        }

        public SPList ParentList { get; private set; }
        public string Title { get; set; }
        public string Query { get; set; }
        public SPViewFieldCollection ViewFields { get; private set; }

        public void Update()
        {
        }
    }
}

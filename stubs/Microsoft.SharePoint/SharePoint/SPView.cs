// Stand-in for Microsoft.SharePoint.SPView: a list view, here the columns it shows.
namespace Microsoft.SharePoint
{
    public class SPView
    {
        internal SPView(SPList list)
        {
            ParentList = list;
            ViewFields = new SPViewFieldCollection(list);
        }

        public SPList ParentList { get; private set; }
        public SPViewFieldCollection ViewFields { get; private set; }

        public void Update()
        {
        }
    }
}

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

        public System.Guid ID { get; private set; } = System.Guid.NewGuid();
        public bool DefaultView { get { return ParentList.DefaultView == this; } }
        public bool Hidden { get; set; }
        public bool Paged { get; set; } = true;
        public bool PersonalView { get; private set; }
        public uint RowLimit { get; set; } = 30;
        public string Joins { get; set; }
        public string ProjectedFields { get; set; }
        public string Type { get; set; } = "HTML";

        /// <summary>The view page, under the list's root folder (a library's in its Forms folder).</summary>
        public string ServerRelativeUrl
        {
            get { return ParentList.RootFolder.ServerRelativeUrl + (ParentList.BaseType == SPBaseType.DocumentLibrary ? "/Forms/" : "/") + Title.Replace(" ", "") + ".aspx"; }
        }

        /// <summary>The view as a View element (its id, name, fields, query, row limit).</summary>
        public string GetViewXml()
        {
            return "<View Name=\"" + ID.ToString("B").ToUpperInvariant() + "\" DisplayName=\"" + System.Security.SecurityElement.Escape(Title) + "\" Type=\"" + Type + "\"><ViewFields>"
                + string.Concat(System.Linq.Enumerable.Select(ViewFields, f => "<FieldRef Name=\"" + f + "\" />")) + "</ViewFields><Query>" + Query + "</Query><RowLimit Paged=\"" + (Paged ? "TRUE" : "FALSE") + "\">" + RowLimit + "</RowLimit></View>";
        }

        internal void SetPersonal(bool personal)
        {
            PersonalView = personal;
        }
    }
}

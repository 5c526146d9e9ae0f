// Stand-in for Microsoft.SharePoint.Administration.SPContentDatabase: a content database of a web
// application.
namespace Microsoft.SharePoint.Administration
{
    public class SPContentDatabase : SPDatabase
    {
        internal SPContentDatabase(string name, SPServer server, SPWebApplication webApplication) : base(name, server)
        {
            WebApplication = webApplication;
        }

        public SPWebApplication WebApplication { get; private set; }
        /// <summary>Read by the product through reflection (the property is newer than some versions).</summary>
        public bool IsReadOnly { get; set; }
    }
}

// Stand-in for Microsoft.SharePoint.Administration.SPContentDatabaseCollection: the content databases
// of a web application, on the farm's database server (its first server): WSS_Content_<web application>,
// which holds its site collections until one is created in or moved to another, and those the farm
// file names (<ContentDatabase Name/>).
using System.Collections;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPContentDatabaseCollection : IEnumerable<SPContentDatabase>
    {
        private readonly List<SPContentDatabase> databases = new List<SPContentDatabase>();

        internal SPContentDatabaseCollection(SPWebApplication webApplication)
        {
            databases.Add(new SPContentDatabase("WSS_Content_" + webApplication.Name, SPDatabase.FarmDatabaseServer(webApplication.Farm), webApplication));
        }

        internal void Add(string name, SPWebApplication webApplication)
        {
            databases.Add(new SPContentDatabase(name, SPDatabase.FarmDatabaseServer(webApplication.Farm), webApplication));
        }

        public int Count { get { return databases.Count; } }
        public SPContentDatabase this[int index] { get { return databases[index]; } }

        internal SPContentDatabase DatabaseFor(SPSite site)
        {
            return databases[0];
        }

        public IEnumerator<SPContentDatabase> GetEnumerator() { return databases.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

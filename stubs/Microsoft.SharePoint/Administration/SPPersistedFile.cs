// Stand-in for Microsoft.SharePoint.Administration.SPPersistedFile: a file the farm keeps (a solution package).
namespace Microsoft.SharePoint.Administration
{
    public class SPPersistedFile : SPPersistedObject
    {
        internal SPPersistedFile(string name, SPPersistedObject parent) : base(name, parent)
        {
        }
    }
}

// Stand-in for Microsoft.SharePoint.Administration.SPServiceApplicationProxy: a web application's
// connection to a service application.
namespace Microsoft.SharePoint.Administration
{
    public class SPServiceApplicationProxy : SPPersistedObject
    {
        public SPServiceApplicationProxy(string name) : base(name, null)
        {
        }

        public SPObjectStatus Status { get; set; }
    }
}

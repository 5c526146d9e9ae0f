// Stand-in for Microsoft.SharePoint.Administration.SPDuplicateObjectException: an object of that name
// already exists in the configuration.
namespace Microsoft.SharePoint.Administration
{
    public class SPDuplicateObjectException : SPException
    {
        public SPDuplicateObjectException(string message) : base(message)
        {
        }
    }
}

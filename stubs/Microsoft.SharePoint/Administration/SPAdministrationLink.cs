// Stand-in for Microsoft.SharePoint.Administration.SPAdministrationLink: a link to a Central
// Administration page of a service application.
namespace Microsoft.SharePoint.Administration
{
    public class SPAdministrationLink
    {
        public SPAdministrationLink(string url)
        {
            Url = url;
        }

        public string Url { get; private set; }
    }
}

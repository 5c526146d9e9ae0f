// Stand-in for Microsoft.SharePoint.Administration.SPAdministrationWebApplication: Central
// Administration's web application (the farm's web application marked IsAdministrationWebApplication;
// null when the farm file has none).
namespace Microsoft.SharePoint.Administration
{
    public static class SPAdministrationWebApplication
    {
        public static SPWebApplication Local
        {
            get
            {
                foreach (SPWebApplication app in SPWebService.ContentService.WebApplications)
                    if (app.IsAdministrationWebApplication) return app;
                return null;
            }
        }
    }
}

// Stand-in for Microsoft.SharePoint.Administration.SPAdministrationWebApplication: Central
// Administration's web application (the administration service's first web application; null when the
// farm file has none).
namespace Microsoft.SharePoint.Administration
{
    public static class SPAdministrationWebApplication
    {
        public static SPWebApplication Local
        {
            get
            {
                SPWebService admin = SPWebService.AdministrationService;
                if (admin != null)
                    foreach (SPWebApplication app in admin.WebApplications)
                        return app;
                return null;
            }
        }
    }
}

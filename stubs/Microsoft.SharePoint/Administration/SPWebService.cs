// Stand-in for Microsoft.SharePoint.Administration.SPWebService: the content service holding the
// web applications (and the farm-scoped features), and the administration service.
using System.Collections.Generic;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebService : SPService
    {
        private readonly SPWebApplicationCollection webApplications = new SPWebApplicationCollection();
        private readonly SPFeatureCollection features;

        internal SPWebService(string name, SPFarm farm) : base(name, farm)
        {
            features = new SPFeatureCollection(this, SPFeatureScope.Farm);
        }

        public static SPWebService ContentService { get { return SPFarm.Local.ContentService; } }
        public static SPWebService AdministrationService { get { return SPFarm.Local.AdministrationService; } }

        public SPWebApplicationCollection WebApplications { get { return webApplications; } }

        /// <summary>The farm-scoped features.</summary>
        public SPFeatureCollection Features { get { return features; } }
    }
}

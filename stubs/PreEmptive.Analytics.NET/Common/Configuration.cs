// Stands in for PreEmptive.Analytics.Common.Configuration: the application and endpoint an analytics client reports for.
using System;

namespace PreEmptive.Analytics.Common
{
    public class Configuration
    {
        public Configuration(Guid companyId, Guid applicationId)
        {
            CompanyID = companyId;
            ApplicationID = applicationId;
        }

        public Guid CompanyID { get; private set; }
        public Guid ApplicationID { get; private set; }
        public string CompanyName { get; set; }
        public string ApplicationName { get; set; }
        public string ApplicationType { get; set; }
        public string ApplicationVersion { get; set; }
        public string Endpoint { get; set; }
        public bool UseSSL { get; set; }
        public bool FullData { get; set; }
        public string InstanceID { get; set; }
    }
}

using System;
using System.Collections.Generic;

using Microsoft.SharePoint.Administration;

using Belvovan.SPObjects;
using galsaRio.Logic;

using SPSite = Microsoft.SharePoint.SPSite;

namespace Belvovan.SPAccessCore
{
    /// <summary>
    /// A dummy wap object for Hosted environment, representing the single
    /// web application assigned per tenant.
    /// </summary>
    public class CPWapHosted : IxcCPWap
    {
        /// <summary>
        /// Built once per process, reading the same farm settings as CPFarmHosted.
        /// </summary>
        private static readonly IxcCPWap instance = new CPWapHosted();
        const string name = "Online Site Collections";
        private Guid id;
        public static Belvovan.SPObjects.IxcCPWap Instance
        {
            get { return instance; }

        }
        string displayName = string.Empty;

        private CPWapHosted()
        {
            string guidString = CoreCommon.getAppSettings("HOSTEDFARMGUID");
            // Unlike the farm, only an empty string triggers the fallback; a null setting would
            // reach new Guid and throw.
            if (guidString == "")
            { guidString = "0105e2b8-637f-42a3-a7b4-2f8db7f58a6b"; }

            id = new Guid(guidString);

            displayName = CoreCommon.getAppSettings("HOSTEDFARMNAME");
            if (string.IsNullOrEmpty(displayName))
            {
                displayName = name;
            }

        }
        /// <summary>
        /// Not refreshed from configuration after construction, unlike CPFarmHosted.Id.
        /// </summary>
        public Guid Id
        {
            get { return id; }
        }

        public string Url
        {
            get { return ""; }
        }

        public string DisplayName
        {
            get
            {
                // Only the fallback name is re-read; a configured name is kept once loaded.
                if (displayName == name)//if we got the default constant name, trying to refresh it from the config file.
                {
                    string farmDispName = CoreCommon.getAppSettings("HOSTEDFARMNAME");
                    if (!string.IsNullOrEmpty(farmDispName))
                    {
                        displayName = farmDispName;
                    }
                }
                return displayName;
            }
        }
        /// <summary>
        /// Always reports zero sites and an empty Url for the hosted placeholder.
        /// </summary>
        public int SiteCount
        {
            get { return 0; }
        }

        public bool IsAdministrationWebApplication
        {
            // Tenants have no Central Administration presence
            get { return false; }
        }

        public bool IsWebAppConfigured
        {
            get { return true; }
        }

        /// <summary>
        /// The count flag has no effect here because no site count is available.
        /// </summary>
        public string GetDisplayName(bool addCount)
        {
            return DisplayName;
        }


        public bool UseClaimsAuthentication
        {
            get { throw new System.NotSupportedException(); }
        }

        public IxcCPPolicyCollection Policies
        {
            get { throw new System.NotSupportedException(); }
        }

        public IxcCPPolicyCollection ZonePolicies(SPUrlZone zone)
        {
            throw new System.NotSupportedException();
        }

        IxcCPPrincipalInfo IxcCPWap.ResolveWindowsPrincipal(string loginUser)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// WebApp Pool Account
        /// </summary>
        public string ApplicationPoolName
        {
            get { throw new System.NotSupportedException(); }
        }
        /// <summary>
        /// WebApp Pool Account login
        /// </summary>
        public string ApplicationPoolUserName
        {
            get { throw new System.NotSupportedException(); }
        }

        /// <summary>
        ///  Indicates whether the change log expiration is enabled for this web application.
        /// </summary>
        public bool ChangeLogExpirationEnabled
        {
            // Reported as disabled, so callers should not read ChangeLogRetentionPeriod, which
            // throws.
            get { return false; }
        }
        /// <summary>
        ///  Specifies the retention time for the change log
        /// </summary>
        public TimeSpan ChangeLogRetentionPeriod
        {
            get { throw new System.NotSupportedException(); }
        }
        /// <summary>
        /// Farm object that this Service is associated with
        /// </summary>
        public IxcCPFarm Farm
        {
            // Resolved on each call rather than cached here.
            get { return SPAccessC.GetCPFarm(); }
        }
        /// <summary>
        /// Sites within this web application
        /// </summary>
        public System.Collections.Generic.List<IxcCPSite> Sites
        {
            get { throw new System.NotSupportedException(); }
        }
    }
}

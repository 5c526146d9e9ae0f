// Stand-in for Microsoft.SharePoint.Administration.SPWebApplication: a web application of the farm
// with its site collections, zone URLs, IIS folders, timer jobs, web.config modifications and
// features.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.SharePoint.Administration
{
    public class SPWebApplication : SPPersistedObject
    {
        private readonly SPSiteCollection sites;
        private readonly SPAlternateUrlCollection alternateUrls = new SPAlternateUrlCollection();
        private readonly SPJobDefinitionCollection jobDefinitions;
        private readonly Collection<SPWebConfigModification> webConfigModifications = new Collection<SPWebConfigModification>();
        private readonly Dictionary<SPUrlZone, SPIisSettings> iisSettings = new Dictionary<SPUrlZone, SPIisSettings>();
        private readonly SPFeatureCollection features;
        private readonly SPPrefixCollection prefixes = new SPPrefixCollection();

        internal SPWebApplication(string name, SPWebService service) : base(name, service)
        {
            sites = new SPSiteCollection(this);
            jobDefinitions = new SPJobDefinitionCollection(this);
            features = new SPFeatureCollection(this, SPFeatureScope.WebApplication);
            ContentDatabaseId = Guid.NewGuid();
            prefixes.Add("");
            prefixes.Add("sites");
        }

        public SPSiteCollection Sites { get { return sites; } }
        public SPAlternateUrlCollection AlternateUrls { get { return alternateUrls; } }
        public SPJobDefinitionCollection JobDefinitions { get { return jobDefinitions; } }
        public Collection<SPWebConfigModification> WebConfigModifications { get { return webConfigModifications; } }
        public Dictionary<SPUrlZone, SPIisSettings> IisSettings { get { return iisSettings; } }
        public SPFeatureCollection Features { get { return features; } }
        /// <summary>The managed paths: "" (root) and "sites", as on every new web application.</summary>
        public SPPrefixCollection Prefixes { get { return prefixes; } }
        /// <summary>True for the Central Administration web application.</summary>
        public bool IsAdministrationWebApplication { get { return Parent is SPWebService && ((SPWebService)Parent) == SPWebService.AdministrationService; } }
        public SPApplicationPool ApplicationPool { get; internal set; }
        /// <summary>The outbound mail settings; the instance is null while no outbound mail server is set.</summary>
        public string OutboundMailSenderAddress { get; set; }
        public SPOutboundMailServiceInstance OutboundMailServiceInstance { get; set; }
        public SPWebService WebService { get { return (SPWebService)Parent; } }

        internal Guid ContentDatabaseId { get; private set; }

        /// <summary>The farm's configuration database (non-public in SharePoint; the product reads it by reflection).</summary>
        internal SPConfigurationDatabase ConfigurationDatabase
        {
            get
            {
                foreach (SPServiceInstance instance in Farm.Services.GetValue<SPDatabaseService>().Instances)
                    foreach (SPDatabase database in ((SPDatabaseServiceInstance)instance).Databases)
                        if (database is SPConfigurationDatabase) return (SPConfigurationDatabase)database;
                return null;
            }
        }

        /// <summary>The IIS settings of the zone, else of the default zone.</summary>
        public SPIisSettings GetIisSettingsWithFallback(SPUrlZone zone)
        {
            SPIisSettings settings;
            return iisSettings.TryGetValue(zone, out settings) ? settings : iisSettings[SPUrlZone.Default];
        }

        private readonly SPPolicyCollection policies = new SPPolicyCollection();
        private readonly Dictionary<SPUrlZone, SPPolicyCollection> zonePolicies = new Dictionary<SPUrlZone, SPPolicyCollection>();
        private readonly SPServiceApplicationProxyGroup proxyGroup = new SPServiceApplicationProxyGroup("");

        /// <summary>The user policies that apply in every zone.</summary>
        public SPPolicyCollection Policies { get { return policies; } }

        /// <summary>The user policies of one zone.</summary>
        public SPPolicyCollection ZonePolicies(SPUrlZone zone)
        {
            if (!zonePolicies.ContainsKey(zone)) zonePolicies[zone] = new SPPolicyCollection();
            return zonePolicies[zone];
        }

        public bool UseClaimsAuthentication { get; set; }
        public SPServiceApplicationProxyGroup ServiceApplicationProxyGroup { get { return proxyGroup; } }

        /// <summary>The URL of the zone, ending with "/".</summary>
        public Uri GetResponseUri(SPUrlZone zone)
        {
            SPAlternateUrl url = alternateUrls.GetResponseUrl(zone);
            if (url == null) url = alternateUrls.GetResponseUrl(SPUrlZone.Default);
            return url == null ? null : url.Uri;
        }

        public Uri GetResponseUri(SPUrlZone zone, string path)
        {
            Uri root = GetResponseUri(zone);
            return root == null ? null : new Uri(root, (path ?? "").TrimStart('/'));
        }

        /// <summary>The web application one of whose URLs starts requestUri, or null.</summary>
        public static SPWebApplication Lookup(Uri requestUri)
        {
            foreach (SPWebApplication app in SPWebService.ContentService.WebApplications)
                foreach (SPAlternateUrl url in app.AlternateUrls)
                    if (string.Equals(url.Uri.Scheme, requestUri.Scheme, StringComparison.OrdinalIgnoreCase)
                        && string.Equals(url.Uri.Host, requestUri.Host, StringComparison.OrdinalIgnoreCase)
                        && url.Uri.Port == requestUri.Port)
                        return app;
            return null;
        }

        private SPContentDatabaseCollection contentDatabases;

        public SPContentDatabaseCollection ContentDatabases
        {
            get
            {
                if (contentDatabases == null) contentDatabases = new SPContentDatabaseCollection(this);
                return contentDatabases;
            }
        }

        public bool AllowDesigner { get; set; } = true;
        public bool AllowMasterPageEditing { get; set; } = true;
        public bool AllowRevertFromTemplate { get; set; }
        public bool ShowURLStructure { get; set; } = true;
        public bool ChangeLogExpirationEnabled { get; set; } = true;
        public System.TimeSpan ChangeLogRetentionPeriod { get; set; } = System.TimeSpan.FromDays(60);
        public SPCompatibilityRange CompatibilityRange { get { return new SPCompatibilityRange(15, 15); } }

        /// <summary>Whether the web application's sites may offer RSS feeds.</summary>
        public bool SyndicationEnabled { get; set; } = true;

        /// <summary>Whether deleted items go to the recycle bin.</summary>
        public bool RecycleBinEnabled { get; set; } = true;
        private readonly SPFormDigestSettings formDigestSettings = new SPFormDigestSettings();

        /// <summary>Whether pages of the web application check the form digest of posted requests.</summary>
        public SPFormDigestSettings FormDigestSettings { get { return formDigestSettings; } }

        private readonly SPPolicyRoleCollection policyRoles = new SPPolicyRoleCollection();

        /// <summary>The permission policy levels of the web application (Full Control, Full Read, Deny
        /// Write, Deny All on a new one).</summary>
        public SPPolicyRoleCollection PolicyRoles { get { return policyRoles; } }

        /// <summary>Saves the changes; ensure also saves when the object is not yet in the configuration.</summary>
        public void Update(bool ensure)
        {
            Update();
        }
    }
}

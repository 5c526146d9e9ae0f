// Stand-in for Microsoft.SharePoint.Administration.SPWebService: the content service holding the
// web applications (and the farm-scoped features), and the administration service.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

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

        /// <summary>"Central Administration" for the farm's administration service, else "Web Service".</summary>
        public string TypeName { get { return this == AdministrationService ? "Central Administration" : "Web Service"; } }

        /// <summary>The farm-scoped features.</summary>
        public SPFeatureCollection Features { get { return features; } }

        /// <summary>Writes the web.config modifications of every web application into the web.config of
        /// each of its IIS zones, in sequence order: EnsureChildNode adds Value under the Path node unless
        /// Name (an XPath from there) finds it; EnsureAttribute sets attribute Name of the Path node;
        /// EnsureSection adds element Name under Path. A Path that finds no node fails, as in SharePoint.</summary>
        public void ApplyWebConfigModifications()
        {
            foreach (SPWebApplication app in webApplications)
            {
                if (app.WebConfigModifications.Count == 0) continue;
                foreach (SPIisSettings zone in app.IisSettings.Values)
                {
                    string file = Path.Combine(zone.Path.FullName, "web.config");
                    XDocument config = XDocument.Load(file);
                    foreach (SPWebConfigModification mod in app.WebConfigModifications.OrderBy(m => m.Sequence))
                    {
                        XElement node = config.XPathSelectElement(mod.Path);
                        if (node == null)
                            throw new SPException("Failed to apply a web.config modification to file \"" + file + "\". The specified node \"" + mod.Path + "\" was not found in the web.config file.");
                        switch (mod.Type)
                        {
                            case SPWebConfigModification.SPWebConfigModificationType.EnsureChildNode:
                                if (node.XPathSelectElement(mod.Name) == null) node.Add(XElement.Parse(mod.Value));
                                break;
                            case SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute:
                                node.SetAttributeValue(mod.Name, mod.Value);
                                break;
                            case SPWebConfigModification.SPWebConfigModificationType.EnsureSection:
                                if (node.Element(mod.Name) == null) node.Add(new XElement(mod.Name));
                                break;
                        }
                    }
                    config.Save(file);
                }
            }
        }

        private readonly SPQuotaTemplateCollection quotaTemplates = new SPQuotaTemplateCollection();
        public SPQuotaTemplateCollection QuotaTemplates { get { return quotaTemplates; } }

        private SPUsageSettings usageSettings;
        public SPUsageSettings UsageSettings { get { return usageSettings ?? (usageSettings = new SPUsageSettings()); } }
    
        /// <summary>Whether the farm creates Active Directory accounts for new users (account creation mode).</summary>
        public bool CreateActiveDirectoryAccounts { get; set; }

        private SPDatabaseServiceInstance defaultDatabaseInstance;

        /// <summary>The database server new content databases go to: the farm's database server.</summary>
        public SPDatabaseServiceInstance DefaultDatabaseInstance
        {
            get { return defaultDatabaseInstance ?? (defaultDatabaseInstance = new SPDatabaseServiceInstance(SPDatabase.FarmDatabaseServer(Farm))); }
        }
    }
}

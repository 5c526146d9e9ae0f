// Stand-in for Microsoft.SharePoint.Administration.SPWebService: the content service holding the
// web applications (and the farm-scoped features), and the administration service.
// ApplyWebConfigModifications writes each web application's WebConfigModifications, in Sequence
// order, into the web.config of each of its IIS folders (created as <configuration/> where missing).
using System.IO;
using System.Linq;
using System.Xml;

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

        public void ApplyWebConfigModifications()
        {
            foreach (SPWebApplication app in webApplications)
                foreach (SPIisSettings iis in app.IisSettings.Values)
                {
                    string file = Path.Combine(iis.Path.FullName, "web.config");
                    XmlDocument config = new XmlDocument();
                    if (File.Exists(file)) config.Load(file);
                    else config.LoadXml("<configuration />");
                    foreach (SPWebConfigModification mod in app.WebConfigModifications.OrderBy(m => m.Sequence))
                        Apply(config, mod);
                    Directory.CreateDirectory(iis.Path.FullName);
                    config.Save(file);
                }
        }

        private static void Apply(XmlDocument config, SPWebConfigModification mod)
        {
            XmlNode parent = config.SelectSingleNode(mod.Path);
            if (parent == null)
                throw new SPException("Failed to apply a web.config modification to " + mod.Path + ": the node does not exist.");
            switch (mod.Type)
            {
                case SPWebConfigModification.SPWebConfigModificationType.EnsureAttribute:
                    XmlAttribute attribute = config.CreateAttribute(mod.Name);
                    attribute.Value = mod.Value;
                    parent.Attributes.SetNamedItem(attribute);
                    break;
                default:
                    if (parent.SelectSingleNode(mod.Name) == null)
                    {
                        XmlDocumentFragment fragment = config.CreateDocumentFragment();
                        fragment.InnerXml = mod.Type == SPWebConfigModification.SPWebConfigModificationType.EnsureSection && string.IsNullOrEmpty(mod.Value)
                            ? "<" + mod.Name + " />" : mod.Value;
                        parent.AppendChild(fragment);
                    }
                    break;
            }
        }
    }
}

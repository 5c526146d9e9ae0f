// Stand-in for Microsoft.SharePoint.SPFeatureDefinition: a feature installed in the farm, read from its
// Feature.xml: <Feature Id Title Scope ReceiverAssembly ReceiverClass> with optional
// <ElementManifests><ElementManifest Location/></ElementManifests> and <Properties><Property Key Value/>.
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace Microsoft.SharePoint
{
    public class SPFeatureDefinition
    {
        private readonly SPFeaturePropertyCollection properties = new SPFeaturePropertyCollection();
        private readonly List<string> elementManifests = new List<string>();

        internal SPFeatureDefinition(string manifestPath)
        {
            XElement root = XDocument.Load(manifestPath).Root;
            Id = new Guid((string)root.Attribute("Id"));
            DisplayName = (string)root.Attribute("Title") ?? "";
            Description = (string)root.Attribute("Description") ?? "";
            Scope = (SPFeatureScope)Enum.Parse(typeof(SPFeatureScope), (string)root.Attribute("Scope"), true);
            ReceiverAssembly = (string)root.Attribute("ReceiverAssembly");
            ReceiverClass = (string)root.Attribute("ReceiverClass");
            Hidden = string.Equals((string)root.Attribute("Hidden"), "TRUE", StringComparison.OrdinalIgnoreCase);
            RootDirectory = Path.GetDirectoryName(Path.GetFullPath(manifestPath));
            Name = Path.GetFileName(RootDirectory);
            foreach (XElement e in root.Descendants())
            {
                if (e.Name.LocalName == "Property")
                    properties.Add(new SPFeatureProperty((string)e.Attribute("Key"), (string)e.Attribute("Value")));
                else if (e.Name.LocalName == "ElementManifest")
                    elementManifests.Add(Path.Combine(RootDirectory, (string)e.Attribute("Location")));
            }
        }

        public Guid Id { get; private set; }
        public string Name { get; private set; }
        public string DisplayName { get; private set; }
        public string Description { get; private set; }
        public SPFeatureScope Scope { get; private set; }
        public string ReceiverAssembly { get; private set; }
        public string ReceiverClass { get; private set; }
        public bool Hidden { get; private set; }
        public string RootDirectory { get; private set; }
        public SPFeaturePropertyCollection Properties { get { return properties; } }

        internal IList<string> ElementManifests { get { return elementManifests; } }

        /// <summary>Title and description of the feature (Feature.xml holds one language).</summary>
        public string GetTitle(System.Globalization.CultureInfo culture)
        {
            // The culture is ignored and the raw Title attribute is returned, so a $Resources:
            // token stays unresolved, unlike SharePoint, which looks it up.
            return DisplayName;
        }

        public string GetDescription(System.Globalization.CultureInfo culture)
        {
            return Description;
        }

        /// <summary>The AutoActivateInCentralAdmin attribute of the feature's Feature.xml.</summary>
        public bool AutoActivateInCentralAdmin
        {
            get
            {
                string manifest = Path.Combine(RootDirectory, "Feature.xml");
                return File.Exists(manifest) && string.Equals((string)XDocument.Load(manifest).Root.Attribute("AutoActivateInCentralAdmin"), "TRUE", StringComparison.OrdinalIgnoreCase);
            }
        }

        /// <summary>An installed definition is online.</summary>
        public Microsoft.SharePoint.Administration.SPObjectStatus Status { get { return Microsoft.SharePoint.Administration.SPObjectStatus.Online; } }
        /// <summary>The elements of the feature's element manifests (the children of each &lt;Elements&gt;).</summary>
        public List<SPElementDefinition> GetElementDefinitions(System.Globalization.CultureInfo culture)
        {
            List<SPElementDefinition> elements = new List<SPElementDefinition>();
            foreach (string manifest in elementManifests)
            {
                if (!File.Exists(manifest))
                    continue;
                System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
                doc.Load(manifest);
                foreach (System.Xml.XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (node.NodeType == System.Xml.XmlNodeType.Element)
                        elements.Add(new SPElementDefinition(this, node));
                }
            }
            return elements;
        }
    }
}

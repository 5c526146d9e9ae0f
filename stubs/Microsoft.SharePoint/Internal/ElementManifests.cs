// Part of the SharePoint stand-in (no counterpart in the object model): applies the element manifests
// of a feature being activated: <Workflow> elements install a workflow on the site collection.
using System.IO;
using System.Xml.Linq;
using Microsoft.SharePoint.Workflow;

namespace Microsoft.SharePoint.Internal
{
    internal static class ElementManifests
    {
        internal static void Apply(SPFeatureDefinition definition, object parent)
        {
            foreach (string manifest in definition.ElementManifests)
            {
                if (!File.Exists(manifest)) throw new SPException("The element manifest " + manifest + " of feature " + definition.Name + " does not exist.");
                foreach (XElement element in XDocument.Load(manifest).Root.Elements())
                    Apply(definition, element, parent);
            }
        }

        private static void Apply(SPFeatureDefinition definition, XElement element, object parent)
        {
            switch (element.Name.LocalName)
            {
                case "Workflow":
                    ((SPSite)parent).WorkflowTemplates.Add(new SPWorkflowTemplate(element));
                    break;
                default:
                    throw new SPException("Element " + element.Name.LocalName + " of feature " + definition.Name + " is not supported by this farm.");
            }
        }
    }
}

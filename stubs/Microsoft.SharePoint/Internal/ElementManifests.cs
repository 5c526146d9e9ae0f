// Part of the SharePoint stand-in (no counterpart in the object model): applies the element manifests
// of a feature being activated: <Workflow> elements install a workflow on the site collection,
// <ListTemplate> elements add a list definition to the web.
using System.IO;
using System.Linq;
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
                case "ListTemplate":
                    ListTemplate(definition, element, parent);
                    break;
                default:
                    throw new SPException("Element " + element.Name.LocalName + " of feature " + definition.Name + " is not supported by this farm.");
            }
        }

        /// <summary>A list definition: &lt;ListTemplate Name Type BaseType DisplayName Description/&gt;, its
        /// columns read from the feature's Name/schema.xml (Field Name DisplayName Type, CHOICE
        /// children); it becomes one of the web's ListTemplates.</summary>
        private static void ListTemplate(SPFeatureDefinition definition, XElement element, object parent)
        {
            SPWeb web = parent as SPWeb ?? (parent is SPSite ? ((SPSite)parent).RootWeb : null);
            if (web == null) throw new SPException("A list template needs a feature of Web or Site scope: " + definition.Name + ".");
            string name = (string)element.Attribute("Name");
            SPListTemplate template = new SPListTemplate(name, (string)element.Attribute("DisplayName") ?? name,
                (SPListTemplateType)int.Parse((string)element.Attribute("Type")), (SPBaseType)int.Parse((string)element.Attribute("BaseType") ?? "0"),
                (string)element.Attribute("Description"));
            string schema = Path.Combine(definition.RootDirectory, name, "schema.xml");
            if (File.Exists(schema))
                foreach (XElement f in XDocument.Load(schema).Descendants().Where(d => d.Name.LocalName == "Field" && d.Parent.Name.LocalName == "Fields"))
                    template.Fields.Add(new[] { (string)f.Attribute("Name"), (string)f.Attribute("DisplayName") ?? (string)f.Attribute("Name"),
                        (string)f.Attribute("Type") ?? "Text", string.Join(";", f.Descendants().Where(c => c.Name.LocalName == "CHOICE").Select(c => c.Value)) });
            web.FeatureListTemplates.RemoveAll(t => t.InternalName == name);
            web.FeatureListTemplates.Add(template);
        }
    }
}

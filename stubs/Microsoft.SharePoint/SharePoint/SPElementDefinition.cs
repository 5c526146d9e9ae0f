// Stand-in for Microsoft.SharePoint.SPElementDefinition: one element (Workflow, ListInstance, Module ...)
// of a feature's element manifest.
using System.Xml;

namespace Microsoft.SharePoint
{
    public class SPElementDefinition
    {
        internal SPElementDefinition(SPFeatureDefinition featureDefinition, XmlNode xmlDefinition)
        {
            FeatureDefinition = featureDefinition;
            XmlDefinition = xmlDefinition;
        }

        public SPFeatureDefinition FeatureDefinition { get; private set; }
        public XmlNode XmlDefinition { get; private set; }

        /// <summary>The element's name in the manifest, e.g. "Workflow".</summary>
        public string ElementType { get { return XmlDefinition.LocalName; } }
    }
}

// Stand-in for Microsoft.SharePoint.SPFeature: a feature activated on a farm, web application, site
// collection or web (its Parent).
using System;

namespace Microsoft.SharePoint
{
    public class SPFeature
    {
        private readonly SPFeaturePropertyCollection properties = new SPFeaturePropertyCollection();

        internal SPFeature(SPFeatureDefinition definition, object parent)
        {
            Definition = definition;
            Parent = parent;
            TimeActivated = DateTime.Now;
            foreach (SPFeatureProperty p in definition.Properties)
                properties.Add(new SPFeatureProperty(p.Name, p.Value));
        }

        public SPFeatureDefinition Definition { get; private set; }
        public Guid DefinitionId { get { return Definition.Id; } }
        public object Parent { get; private set; }
        public SPFeaturePropertyCollection Properties { get { return properties; } }
        public DateTime TimeActivated { get; private set; }
    }
}

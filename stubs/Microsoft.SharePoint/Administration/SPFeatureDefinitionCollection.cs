// Stand-in for Microsoft.SharePoint.Administration.SPFeatureDefinitionCollection: the features
// installed in the farm. The farm installs those under <hive>/TEMPLATE/FEATURES/*/Feature.xml when
// it is read; Add installs one more from its Feature.xml (path relative to that FEATURES folder, or
// absolute).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Microsoft.SharePoint.Administration;

namespace Microsoft.SharePoint.Administration
{
    public class SPFeatureDefinitionCollection : IEnumerable<SPFeatureDefinition>
    {
        private readonly List<SPFeatureDefinition> definitions = new List<SPFeatureDefinition>();
        private readonly SPFarm farm;

        internal SPFeatureDefinitionCollection(SPFarm farm)
        {
            this.farm = farm;
        }

        public int Count { get { return definitions.Count; } }
        public SPFeatureDefinition this[Guid id] { get { return definitions.Find(d => d.Id == id); } }

        public SPFeatureDefinition this[string name]
        {
            get { return definitions.Find(d => string.Equals(d.Name, name, StringComparison.OrdinalIgnoreCase)); }
        }

        public SPFeatureDefinition Add(string relativePathToFeatureManifest, Guid solutionId, bool force)
        {
            string path = Path.IsPathRooted(relativePathToFeatureManifest) ? relativePathToFeatureManifest
                : Path.Combine(farm.HivePath ?? "", "TEMPLATE", "FEATURES", relativePathToFeatureManifest);
            SPFeatureDefinition definition = new SPFeatureDefinition(path);
            SPFeatureDefinition existing = this[definition.Id];
            if (existing != null)
            {
                if (!force) throw new SPException("A feature with ID " + definition.Id + " has already been installed in this farm.");
                definitions.Remove(existing);
            }
            definitions.Add(definition);
            return definition;
        }

        public void Remove(Guid featureId)
        {
            definitions.RemoveAll(d => d.Id == featureId);
        }

        public IEnumerator<SPFeatureDefinition> GetEnumerator() { return definitions.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

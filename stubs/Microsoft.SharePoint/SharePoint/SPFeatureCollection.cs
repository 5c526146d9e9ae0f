// Stand-in for Microsoft.SharePoint.SPFeatureCollection: the features active on a farm, web
// application, site collection or web. Add activates an installed feature of the matching scope:
// element manifests are applied, then the receiver named in its Feature.xml (ReceiverAssembly,
// ReceiverClass) is loaded and its FeatureActivated runs. Remove runs FeatureDeactivating first.
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.SharePoint.Administration;
using Microsoft.SharePoint.Internal;

namespace Microsoft.SharePoint
{
    public class SPFeatureCollection : IEnumerable<SPFeature>
    {
        private readonly List<SPFeature> features = new List<SPFeature>();
        private readonly object parent;
        private readonly SPFeatureScope scope;

        internal SPFeatureCollection(object parent, SPFeatureScope scope)
        {
            this.parent = parent;
            this.scope = scope;
        }

        public int Count { get { return features.Count; } }
        public SPFeature this[Guid featureId] { get { return features.Find(f => f.DefinitionId == featureId); } }

        public SPFeature Add(Guid featureId)
        {
            return Add(featureId, false);
        }

        public SPFeature Add(Guid featureId, bool force)
        {
            SPFeatureDefinition definition = SPFarm.Local.FeatureDefinitions[featureId];
            if (definition == null)
                throw new SPException("Feature with Id '" + featureId + "' is not installed in this farm, and cannot be added to this scope.");
            if (definition.Scope != scope)
                throw new SPException("Feature '" + featureId + "' has scope " + definition.Scope + " and cannot be activated at scope " + scope + ".");
            SPFeature existing = this[featureId];
            if (existing != null)
            {
                if (!force) throw new SPException("Feature '" + definition.Name + "' (ID: " + featureId + ") is already activated at scope '" + ScopeUrl() + "'.");
                features.Remove(existing);
            }
            SPFeature feature = new SPFeature(definition, parent);
            features.Add(feature);
            ElementManifests.Apply(definition, parent);
            SPFeatureReceiver receiver = Receiver(definition);
            if (receiver != null)
                receiver.FeatureActivated(new SPFeatureReceiverProperties(feature));
            return feature;
        }

        public void Remove(Guid featureId)
        {
            Remove(featureId, false);
        }

        public void Remove(Guid featureId, bool force)
        {
            SPFeature feature = this[featureId];
            if (feature == null)
            {
                if (force) return;
                throw new SPException("Feature '" + featureId + "' is not activated at this scope.");
            }
            SPFeatureReceiver receiver = Receiver(feature.Definition);
            if (receiver != null)
                receiver.FeatureDeactivating(new SPFeatureReceiverProperties(feature));
            // Elements applied on activation stay in place here, while SharePoint withdraws
            // declarative elements such as custom actions when a feature is deactivated.
            features.Remove(feature);
        }

        private static SPFeatureReceiver Receiver(SPFeatureDefinition definition)
        {
            if (string.IsNullOrEmpty(definition.ReceiverAssembly) || string.IsNullOrEmpty(definition.ReceiverClass))
                return null;
            return (SPFeatureReceiver)ReceiverLoader.Create(definition.ReceiverAssembly, definition.ReceiverClass);
        }

        private string ScopeUrl()
        {
            if (parent is SPWeb) return ((SPWeb)parent).Url;
            if (parent is SPSite) return ((SPSite)parent).Url;
            if (parent is SPWebApplication) return ((SPWebApplication)parent).Name;
            return "Farm";
        }

        public IEnumerator<SPFeature> GetEnumerator() { return features.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

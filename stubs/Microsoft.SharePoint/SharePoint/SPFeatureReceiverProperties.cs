// Stand-in for Microsoft.SharePoint.SPFeatureReceiverProperties: what a feature receiver is given.
namespace Microsoft.SharePoint
{
    public class SPFeatureReceiverProperties
    {
        internal SPFeatureReceiverProperties(SPFeature feature)
        {
            Feature = feature;
        }

        public SPFeature Feature { get; private set; }
        public SPFeatureDefinition Definition { get { return Feature.Definition; } }
    }
}

// Stand-in for Microsoft.SharePoint.SPFeatureProperty: a name/value property of a feature.
namespace Microsoft.SharePoint
{
    public class SPFeatureProperty
    {
        public SPFeatureProperty(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }
        public string Value { get; set; }
    }
}

// Stand-in for Microsoft.SharePoint.Administration.SPWebConfigModification: a change a web
// application makes to its web.config files (a node under an XPath, an attribute or a section).
namespace Microsoft.SharePoint.Administration
{
    public class SPWebConfigModification
    {
        public enum SPWebConfigModificationType
        {
            EnsureChildNode,
            EnsureAttribute,
            EnsureSection
        }

        public SPWebConfigModification()
        {
        }

        public SPWebConfigModification(string name, string xpath)
        {
            Name = name;
            Path = xpath;
        }

        public string Name { get; set; }
        public string Path { get; set; }
        public string Owner { get; set; }
        public uint Sequence { get; set; }
        public SPWebConfigModificationType Type { get; set; }
        public string Value { get; set; }
    }
}

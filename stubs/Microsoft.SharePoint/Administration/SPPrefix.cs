// Stand-in for Microsoft.SharePoint.Administration.SPPrefix: a managed path of a web application
// ("" for the root, "sites" for the wildcard path every new web application gets).
namespace Microsoft.SharePoint.Administration
{
    public class SPPrefix
    {
        internal SPPrefix(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>The root path holds the one root site; the others hold sites under them.</summary>
        public SPPrefixType PrefixType
        {
            get { return Name.Length == 0 ? SPPrefixType.ExplicitInclusion : SPPrefixType.WildcardInclusion; }
        }
    }
}

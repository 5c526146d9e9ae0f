// Stand-in for Microsoft.SharePoint.SPLocale: a locale a web can be set to.
namespace Microsoft.SharePoint
{
    public class SPLocale
    {
        internal SPLocale(uint lcid, string displayName)
        {
            LCID = lcid;
            DisplayName = displayName;
        }

        public uint LCID { get; private set; }
        public string DisplayName { get; private set; }
    }
}

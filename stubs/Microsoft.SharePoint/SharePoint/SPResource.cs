// Stand-in for Microsoft.SharePoint.SPResource: SharePoint's own localized strings. The stand-in has no
// resource files, so a string is its name followed by the values it would be formatted with.
using System.Linq;

namespace Microsoft.SharePoint
{
    public static class SPResource
    {
        public static string GetString(string name, params object[] values)
        {
            if (values == null || values.Length == 0) return name;
            return name + ": " + string.Join(", ", values.Select(v => v == null ? "" : v.ToString()).ToArray());
        }
    }
}

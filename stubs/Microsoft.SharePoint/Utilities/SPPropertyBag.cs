// Stand-in for Microsoft.SharePoint.Utilities.SPPropertyBag: a web's string properties.
using System.Collections.Specialized;

namespace Microsoft.SharePoint.Utilities
{
    public class SPPropertyBag : StringDictionary
    {
        public void Update()
        {
        }
    }
}

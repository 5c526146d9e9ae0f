// Stand-in for Microsoft.SharePoint.Administration.SPPolicyCollection: the user policies of a web
// application or one of its zones.
namespace Microsoft.SharePoint.Administration
{
    public class SPPolicyCollection
    {
    }
}

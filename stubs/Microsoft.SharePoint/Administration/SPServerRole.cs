// Stand-in for Microsoft.SharePoint.Administration.SPServerRole: the role a server has in the farm.
namespace Microsoft.SharePoint.Administration
{
    public enum SPServerRole
    {
        Invalid
    }
}

// Stand-in for Microsoft.SharePoint.Administration.SPUrlZone: the zones a web application serves.
namespace Microsoft.SharePoint.Administration
{
    public enum SPUrlZone
    {
        Default,
        Intranet,
        Internet,
        Custom,
        Extranet
    }
}

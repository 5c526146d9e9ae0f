// Stand-in for Microsoft.SharePoint.Deployment.SPImportUserInfoDateTimeOption: how an import sets the author, editor and dates of items.
namespace Microsoft.SharePoint.Deployment
{
    public enum SPImportUserInfoDateTimeOption
    {
        ImportAll,
        ReplaceAll
    }
}

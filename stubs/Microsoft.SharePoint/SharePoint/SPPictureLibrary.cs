// Stand-in for Microsoft.SharePoint.SPPictureLibrary: a document library for images.
namespace Microsoft.SharePoint
{
    public class SPPictureLibrary : SPDocumentLibrary
    {
        internal SPPictureLibrary(SPWeb web, string title, string description, string url)
            : base(web, title, description, url, SPListTemplateType.PictureLibrary)
        {
        }
    }
}

// Stand-in for Microsoft.SharePoint.SPDocumentLibrary: a list of files.
namespace Microsoft.SharePoint
{
    public class SPDocumentLibrary : SPList
    {
        internal SPDocumentLibrary(SPWeb web, string title, string description, string url, SPListTemplateType template)
            : base(web, title, description, url, template)
        {
        }

        public string DocumentTemplateUrl { get; set; }
    }
}

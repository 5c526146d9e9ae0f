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

        /// <summary>The library's files that are checked out.</summary>
        public System.Collections.Generic.IList<SPCheckedOutFile> CheckedOutFiles
        {
            get
            {
                System.Collections.Generic.List<SPCheckedOutFile> files = new System.Collections.Generic.List<SPCheckedOutFile>();
                // Every checked-out file is listed here; in SharePoint this collection holds only
                // files that have never been checked in.
                foreach (SPListItem item in Items)
                    if (item.File != null && item.File.CheckOutStatus != SPFile.SPCheckOutStatus.None)
                        files.Add(new SPCheckedOutFile(item.File));
                return files;
            }
        }
    }
}

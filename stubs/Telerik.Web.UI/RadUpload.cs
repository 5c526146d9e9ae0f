// Stand-in for Telerik.Web.UI.RadUpload (Telerik UI for ASP.NET AJAX): a file upload: HTML file inputs whose posted files are listed in UploadedFiles.
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace Telerik.Web.UI
{
    public class RadUpload : WebControl
    {
        public RadUpload()
            : base(HtmlTextWriterTag.Div)
        {
            InitialFileInputsCount = 1;
        }

        public int InitialFileInputsCount { get; set; }
        public int MaxFileInputsCount { get; set; }
        public int MaxFileSize { get; set; }
        public string[] AllowedFileExtensions { get; set; }
        public string TargetFolder { get; set; }
        public bool OverwriteExistingFiles { get; set; }

        /// <summary>The files posted through this control's inputs.</summary>
        public IList<HttpPostedFile> UploadedFiles
        {
            get
            {
                List<HttpPostedFile> files = new List<HttpPostedFile>();
                if (Page == null || !Page.IsPostBack) return files;
                HttpFileCollection posted = Page.Request.Files;
                for (int i = 0; i < posted.Count; i++)
                {
                    // This stub never saves files to TargetFolder and never checks MaxFileSize or
                    // AllowedFileExtensions, unlike Telerik's RadUpload, which saves valid files
                    // to TargetFolder and moves rejected ones to InvalidFiles.
                    if (posted.AllKeys[i] == UniqueID && posted[i].ContentLength > 0) files.Add(posted[i]);
                }
                return files;
            }
        }

        protected override void RenderContents(HtmlTextWriter writer)
        {
            for (int i = 0; i < InitialFileInputsCount; i++)
            {
                writer.AddAttribute(HtmlTextWriterAttribute.Type, "file");
                writer.AddAttribute(HtmlTextWriterAttribute.Name, UniqueID);
                writer.RenderBeginTag(HtmlTextWriterTag.Input);
                writer.RenderEndTag();
            }
        }
    }
}

/*
 * Lets a host page read a file posted through the helper page UploaderPage.aspx, which runs in a
 * frame, by sharing cache keys with it. GeneratedKey makes a GUID and keeps it in the page's
 * Properties. The helper page gets that GUID as its xKey query value and stores the stream, the
 * file name and the bytes in xcCache under the key and under the key with "FileName" and
 * "FileBytes" added. The getters here read those entries back. ClearAll passes true for the
 * current entries, replaces the key and reloads the frame with the new one.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Belvovan.Lib;
using System.IO;
using Belvovan.CommonCore;

namespace xcAdmin
{
    public partial class Uploader : System.Web.UI.UserControl
    {

        #region Properties

        public string GeneratedKey
        {
            get
            {
                xcPage page = this.Page as xcPage;
                // The slot name joins a fixed prefix with UniqueID, so two uploaders on one page,
                // say ctl00$up1 and ctl00$up2, keep separate GUIDs. The host page must be an
                // xcPage; otherwise page is null here and this read throws.
                if (page.Properties["Uploader" + this.UniqueID] == null)
                {
                    page.Properties["Uploader" + this.UniqueID] = Guid.NewGuid().ToString();
                }

                return (string)page.Properties["Uploader" + this.UniqueID];

            }
        }

        public void ClearAll(Control ctrl)
        {
            if (IsPostBack)
            {
                xcCache.getStoredCacheObject(GeneratedKey, true);
                xcCache.getStoredCacheObject(GeneratedKey + "FileName", true);

                //Clear Properties

                (this.Page as xcPage).Properties["Uploader" + this.UniqueID] = null;
                // The slot was just set to null, so this GeneratedKey read creates and stores a
                // fresh GUID. This call and the frame URL below both use that new key.
                xcCache.getStoredCacheObject(GeneratedKey, true);
                string reloadScript = "var frame1= $get(\"upload-frame\");" +
                "if (frame1) frame1.src=\"Helper/UploaderPage.aspx?xKey=" + this.GeneratedKey + "\";";

                ScriptManager.RegisterClientScriptBlock(ctrl, ctrl.GetType(), "ResetFrame", reloadScript, true);
            }
        }


        public void ClearAll()
        {
            ClearAll(this);
        }

        public Stream UploadedStream
        {
            get
            {

                Stream stream = null;
                // Returns null when nothing is cached under the key, for example before any file
                // was loaded.
                Object val = xcCache.getStoredCacheObject(GeneratedKey, false);
                if (val != null)
                {
                    stream = (Stream)val;
                }
                return stream;
            }
        }

        public string FileName
        {
            get
            {
                string FileName = string.Empty;
                Object val = xcCache.getStoredCacheObject(GeneratedKey + "FileName", false);
                if (val != null)
                {
                    FileName = (string)val;
                }
                return FileName;
            }
        }

        public Object FileBytes
        {
            get
            {
                Object bytesArray = null;
                object val = xcCache.getStoredCacheObject(GeneratedKey + "FileBytes", false);
                if (val != null)
                {
                    bytesArray = val;
                }
                return bytesArray;
            }
        }

        #endregion

    }
}

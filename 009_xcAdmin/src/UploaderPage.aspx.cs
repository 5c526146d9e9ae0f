/*
 * Runs inside the upload frame and writes the posted file into xcCache under the key that the
 * Uploader control passed as xKey, so the control on the outer page can read it back. Loading
 * stores a stream, the file name and the raw bytes under three related keys, all with one
 * expiration. Clearing passes true for the same three keys and empties the name box.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using Belvovan.Lib;
using System.Collections.Generic;
using System.IO;
using Belvovan.CommonCore;

namespace xcAdmin
{
    public partial class UploaderPage : xcPage
    {
        #region Properties

        public string GeneratedKey
        {
            get
            {
                // The first read copies xKey from the query string into Properties; later reads
                // return that stored value.
                if (Properties["xKey"] == null)
                {
                    Properties["xKey"] = Request.QueryString["xKey"];
                }
                return (string)Properties["xKey"];
            }
        }

        #endregion

        #region Event Handlers

        protected void cmdLoad_Click(object sender, EventArgs e)
        {
            if (_fileUpload.FileContent != null)
            {
                byte[] bytesArray = null;
                // The bytes are copied out first; the cached stream is a memory copy of them,
                // so it stays readable after this request ends.
                using (MemoryStream ms = new MemoryStream())
                {
                    _fileUpload.FileContent.CopyTo(ms);
                    bytesArray = ms.ToArray();
                }

                // The stream wraps the same byte array that the FileBytes entry below holds, and
                // it starts at position zero.
                xcCache.StoreCacheObject(new MemoryStream(bytesArray),GeneratedKey, galsaRio.Logic.CoreCommon.GetUIChacheExpiration());

                xcCache.StoreCacheObject(_fileUpload.FileName, GeneratedKey + "FileName", galsaRio.Logic.CoreCommon.GetUIChacheExpiration());

                xcCache.StoreCacheObject(bytesArray, GeneratedKey + "FileBytes", galsaRio.Logic.CoreCommon.GetUIChacheExpiration());

                // Shows the loaded file's name in the frame's text box.
                this.txtDocumentName.Value = _fileUpload.FileName;
            }
        }
        protected void cmdClear_Click(object sender, EventArgs e)
        {
            xcCache.getStoredCacheObject(GeneratedKey, true);
            xcCache.getStoredCacheObject(GeneratedKey + "FileName", true);
            xcCache.getStoredCacheObject(GeneratedKey + "FileBytes", true);


            txtDocumentName.Value = string.Empty;
        }
        #endregion
    }
}

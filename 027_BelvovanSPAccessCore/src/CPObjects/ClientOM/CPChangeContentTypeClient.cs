/*
 * Wraps a client object model ChangeContentType and exposes its content type id, keeping the other
 * change properties in the base wrapper. RecoveredWebId is not overridden here, so it stays the
 * base value that callers set.
 */
using Microsoft.SharePoint.Client;
using Belvovan.SPObjects;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeContentTypeClient : CPChangeClient, SPObjects.IxcCPChangeContentType
    {
        private ChangeContentType changeContentType = null;
        public CPChangeContentTypeClient(Microsoft.SharePoint.Client.ChangeContentType ch)
            : base(ch)
        {
            this.changeContentType = ch;
        }

        #region IxcCPChangeContentType Members

        /// <summary>
        /// Explicit interface member, so ContentTypeId can only be reached through an
        /// IxcCPChangeContentType reference, and it comes back typed as object.
        /// </summary>
        object IxcCPChangeContentType.ContentTypeId
        {
            get { return this.changeContentType.ContentTypeId; }
        }

        public override string ToString()
        {
            return xcAdminResources.ChangeContentType;
        }

        #endregion
    }
}

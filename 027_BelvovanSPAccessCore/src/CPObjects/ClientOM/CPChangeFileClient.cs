/*
 * Wraps a client object model ChangeFile, exposing the file's UniqueId and taking RecoveredWebId
 * from the change's own WebId instead of a stored value.
 */
using System;
using Microsoft.SharePoint.Client;
using Belvovan.SPObjects;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeFileClient : CPChangeClient, SPObjects.IxcCPChangeFile
    {
        private ChangeFile changeFile = null;
        public CPChangeFileClient(Microsoft.SharePoint.Client.ChangeFile ch)
            : base(ch)
        {
            this.changeFile = ch;
        }

        #region IxcCPChangeFile Members

        /// <summary>
        /// The file's unique id as reported by the change; it is read from the wrapped object on
        /// each access.
        /// </summary>
        public System.Guid UniqueId
        {
            get { return this.changeFile.UniqueId; }
        }

        #endregion

        public override string ToString()
        {
            return xcAdminResources.ChangeFile;
        }

        public override string RecoveredWebId
        {
            get
            {
                return changeFile.WebId.ToString();
            }
        }
    }
}

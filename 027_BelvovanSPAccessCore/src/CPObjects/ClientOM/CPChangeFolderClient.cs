/*
 * Wraps a client object model ChangeFolder. It adds no identifiers of its own but reads
 * RecoveredWebId from the folder change's WebId.
 */
using Microsoft.SharePoint.Client;
using SPObjects = Belvovan.SPObjects;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeFolderClient : CPChangeClient, Belvovan.SPObjects.IxcCPChangeFolder
    {
        private Microsoft.SharePoint.Client.ChangeFolder changeFolder = null;

        public CPChangeFolderClient(Microsoft.SharePoint.Client.ChangeFolder ch)
            : base (ch)
        {
            this.changeFolder = ch;
        }

        public override string ToString()
        {
            return xcAdminResources.ChangeFolder;
        }

        /// <summary>
        /// The string form of the folder change's WebId, replacing the base stored value on reads.
        /// </summary>
        public override string RecoveredWebId
        {
            get
            {
                return changeFolder.WebId.ToString();
            }
        }
    }
}

/*
 * Wraps a client object model ChangeGroup and exposes its integer group id. RecoveredWebId is not
 * overridden, so it stays the base stored value.
 */
using Microsoft.SharePoint.Client;
using SPObjects = Belvovan.SPObjects;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeGroupClient : CPChangeClient, Belvovan.SPObjects.IxcCPChangeGroup
    {
        private Microsoft.SharePoint.Client.ChangeGroup changeGroup = null;

        public CPChangeGroupClient(Microsoft.SharePoint.Client.ChangeGroup ch) : base(ch)
        {
            this.changeGroup = ch;
        }

        #region IxcCPChangeGroup Members

        /// <summary>
        /// An int rather than a Guid, taken from GroupId on each read.
        /// </summary>
        public int Id
        {
            get { return this.changeGroup.GroupId; }
        }

        #endregion

        public override string ToString()
        {
            return xcAdminResources.ChangeGroup;
        }
    }
}

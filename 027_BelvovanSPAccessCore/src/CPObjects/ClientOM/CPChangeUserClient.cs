/*
 * Wraps a client object model ChangeUser and exposes the user's integer id. RecoveredWebId is not
 * overridden and stays the base stored value.
 */
using Microsoft.SharePoint.Client;
using SPObjects = Belvovan.SPObjects;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeUserClient : CPChangeClient, Belvovan.SPObjects.IxcCPChangeUser
    {
        private Microsoft.SharePoint.Client.ChangeUser changeUser = null;

        public CPChangeUserClient(Microsoft.SharePoint.Client.ChangeUser ch) : base (ch)
        {
            this.changeUser = ch;
        }

        /// <summary>
        /// The UserId from the wrapped change, read on every access.
        /// </summary>
        public int Id
        {
            get { return this.changeUser.UserId; }
        }

        public override string ToString()
        {
            return xcAdminResources.ChangeUser;
        }
    }
}

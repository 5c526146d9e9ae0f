/*
 * Wraps a client object model ChangeList. It exposes the list id as Id and reads RecoveredWebId
 * from the change's WebId rather than from the base stored value.
 */
using System;

using Microsoft.SharePoint.Client;
using SPObjects = Belvovan.SPObjects;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeListClient : CPChangeClient, Belvovan.SPObjects.IxcCPChangeList
    {
        private Microsoft.SharePoint.Client.ChangeList changeList = null;
        public CPChangeListClient(Microsoft.SharePoint.Client.ChangeList ch)
            : base(ch)
        {
            this.changeList = ch;
        }

        #region IxcCPChangeList Members

        /// <summary>
        /// The list's Guid, read from ListId on the wrapped change at each access.
        /// </summary>
        public System.Guid Id
        {
            get { return this.changeList.ListId; }
        }

        #endregion

        public override string ToString()
        {
            return xcAdminResources.ChangeList;
        }

        public override string RecoveredWebId
        {
            get
            {
                return changeList.WebId.ToString();
            }
        }
    }
}

/*
 * Wraps a client object model ChangeItem. Together, ListId and Id locate the changed item.
 * RecoveredWebId reads the change's own WebId.
 */
using System;
using Microsoft.SharePoint.Client;
using SPObjects = Belvovan.SPObjects;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeItemClient : CPChangeClient, SPObjects.IxcCPChangeItem
    {
        private ChangeItem changeItem = null;
        public CPChangeItemClient(Microsoft.SharePoint.Client.ChangeItem ch)
            : base(ch)
        {
            this.changeItem = ch;
        }

        #region IxcCPChangeItem Members

        public System.Guid ListId
        {
            get { return this.changeItem.ListId; }
        }

        /// <summary>
        /// Item id, which identifies an item only together with ListId, since it is the list-scoped
        /// ItemId.
        /// </summary>
        public int Id
        {
            get { return this.changeItem.ItemId; }
        }

        #endregion

        public override string ToString()
        {
            return xcAdminResources.ChangeItem;
        }

        /// <summary>
        /// String form of the item change's WebId, read on every access instead of the base stored
        /// value.
        /// </summary>
        public override string RecoveredWebId
        {
            get 
            {
                return changeItem.WebId.ToString();
            }
        }
    }
}

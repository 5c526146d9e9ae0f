/*
 * Wraps a client object model ChangeView. A view is identified by its list id plus view id, and
 * RecoveredWebId comes from the change's own WebId instead of a stored value.
 */
using System;
using Microsoft.SharePoint.Client;
using SPObjects = Belvovan.SPObjects;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeViewClient : CPChangeClient, Belvovan.SPObjects.IxcCPChangeView
    {
        private Microsoft.SharePoint.Client.ChangeView changeView = null;

        public CPChangeViewClient(Microsoft.SharePoint.Client.ChangeView ch) : base(ch)
        {
            this.changeView = ch;
        }

        #region IxcCPChangeView Members

        /// <summary>
        /// Id of the list that owns the view; Id alone names the view within that list.
        /// </summary>
        public Guid ListId
        {
            get
            {
                return this.changeView.ListId;
            }
        }

        public Guid Id
        {
            get
            {
                return this.changeView.ViewId;
            }
        }

        #endregion

        public override string ToString()
        {
            return xcAdminResources.ChangeView;
        }

        /// <summary>
        /// String form of the view change's WebId, replacing the base stored value when read.
        /// </summary>
        public override string RecoveredWebId
        {
            get
            {
                return changeView.WebId.ToString();
            }
        }
    }


}

/*
 * Wraps a client object model ChangeSite and exposes its SiteId. RecoveredWebId is not overridden,
 * so it stays the base stored value.
 */
using System;
using Microsoft.SharePoint.Client;
using SPObjects = Belvovan.SPObjects;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeSiteClient : CPChangeClient, SPObjects.IxcCPChangeSite
    {
        private ChangeSite changeSite = null;

        public CPChangeSiteClient(Microsoft.SharePoint.Client.ChangeSite ch)
            : base(ch)
        {
            this.changeSite = ch;
        }

        #region IxcCPChangeSite Members

        /// <summary>
        /// Hides the base SiteId. Both read from the same wrapped change object.
        /// </summary>
        public Guid SiteId
        {
            get { return this.changeSite.SiteId; }
        }

        #endregion

        public override string ToString()
        {
            return xcAdminResources.ChangeSite;
        }
    }
}

/*
 * Wraps a client object model ChangeAlert as an alert change. The same object also goes to the
 * base class, so the shared properties SiteId and Time read from it, while Id and RecoveredWebId
 * come from the alert's own fields.
 */
using System;
using Microsoft.SharePoint.Client;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeAlertClient : CPChangeClient, SPObjects.IxcCPChangeAlert
    {
        private Microsoft.SharePoint.Client.ChangeAlert changeAlert = null;
        public CPChangeAlertClient(Microsoft.SharePoint.Client.ChangeAlert ch)
            : base(ch)
        {
            this.changeAlert = ch;
        }
        #region IxcCPChangeAlert Members

        public Guid Id
        {
            get { return this.changeAlert.AlertId; }
        }

        #endregion

        public override string ToString()
        {
            return xcAdminResources.ChangeAlert;
        }

        /// <summary>
        /// Overrides the stored base value with the alert's WebId in string form, so setting it has
        /// no effect on what this getter returns.
        /// </summary>
        public override string RecoveredWebId
        {
            get
            {
                return changeAlert.WebId.ToString();
            }
        }
    }
}

/*
 * Wraps a client object model ChangeWeb. The change's WebId is exposed both as a Guid through
 * WebId and as a string through RecoveredWebId.
 */
using System;
using Microsoft.SharePoint.Client;
using SPObjects = Belvovan.SPObjects;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeWebClient : CPChangeClient, Belvovan.SPObjects.IxcCPChangeWeb
    {
        private Microsoft.SharePoint.Client.ChangeWeb changeWeb = null;
        public CPChangeWebClient(Microsoft.SharePoint.Client.ChangeWeb ch)
            : base(ch)
        {
            this.changeWeb = ch;
        }

        #region IxcCPChangeWeb Members

        public Guid WebId
        {
            get { return this.changeWeb.WebId; }
        }

        #endregion
        public override string ToString()
        {
            return xcAdminResources.ChangeWeb;
        }

        /// <summary>
        /// Gives the same WebId as the WebId property, formatted as a string without braces.
        /// </summary>
        public override string RecoveredWebId
        {
            get
            {
                return changeWeb.WebId.ToString();
            }
        }
    }
}

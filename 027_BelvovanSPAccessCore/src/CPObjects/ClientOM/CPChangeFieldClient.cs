/*
 * Wraps a client object model ChangeField, exposing the changed field's id as Id and taking
 * RecoveredWebId from the change's own WebId.
 */
using System;
using Microsoft.SharePoint.Client;
using Belvovan.SPObjects;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeFieldClient : CPChangeClient, SPObjects.IxcCPChangeField
    {
        private ChangeField changeField = null;
        public CPChangeFieldClient(Microsoft.SharePoint.Client.ChangeField ch)
            : base(ch)
        {
            this.changeField = ch;
        }

        #region IxcCPChangeField Members

        public Guid Id
        {
            get { return this.changeField.FieldId; }
        }

        #endregion

        public override string ToString()
        {
            return xcAdminResources.ChangeField;
        }

        /// <summary>
        /// Read-only override: the string form of the field change's WebId, in the default Guid
        /// format without braces.
        /// </summary>
        public override string RecoveredWebId
        {
            get
            {
                return changeField.WebId.ToString();
            }
        }
    }
}

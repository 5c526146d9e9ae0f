/*
 * Base wrapper that exposes a client object model Change through the change interface, with
 * ChangeType, SiteId and Time read live from the wrapped object. Every typed change wrapper passes
 * its object up through the one-argument constructor and adds its own identifiers. The Recovered*
 * properties are separate stored values that callers fill in.
 */
using System;
using Microsoft.SharePoint.Client;
using Belvovan.SPObjects;
using Belvovan.CommonCore;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    public class CPChangeClient : CPBaseObject<Microsoft.SharePoint.Client.Change>, SPObjects.IxcCPChange
    {
        private Microsoft.SharePoint.Client.Change change = null;

        /// <summary>
        /// Leaves the wrapped change null, so ChangeType, SiteId and Time cannot be read and
        /// GetSharePointObject returns null.
        /// </summary>
        public CPChangeClient()
        {
        }

        public CPChangeClient(Microsoft.SharePoint.Client.Change ch)
        {
            this.change = ch;
        }

        public object ChangeType
        {
            get
            {
                return this.change.ChangeType;
            }
        }

        public Guid SiteId
        {
            get
            {
                return change.SiteId;
            }
        }

        public DateTime Time
        {
            get
            {
                return change.Time;
            }
        }

        public override Change GetSharePointObject()
        {
            return this.change;
        }

        public override string ToString()
        {
            return xcAdminResources.Change;
        }

        #region IxcCPChange Members

        /// <summary>
        /// The Recovered* values are not taken from the wrapped change; they stay null until a
        /// caller assigns them.
        /// </summary>
        public string RecoveredId
        {
            get;
            set;
        }

        /// <summary>
        /// Virtual so that wrappers whose change carries a WebId can override the getter to read it
        /// from that change instead of the stored value.
        /// </summary>
        public virtual string RecoveredWebId
        {
            get;
            set;
        }

        public string RecoveredModifiedBy
        {
            get;
            set;
        }

        public string RecoveredUrl
        {
            get;
            set;
        }
        #endregion
    }
}

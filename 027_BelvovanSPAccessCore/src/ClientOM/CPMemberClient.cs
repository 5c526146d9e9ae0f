using Microsoft.SharePoint.Client;

using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.ClientOM
{
    /// <summary>
    /// Access Core Member Client
    /// </summary>
    public class CPMemberClient : IxcCPMember
    {
        private Microsoft.SharePoint.Client.Group group;

        /// <summary>
        /// Initializes a new instance of the CPMemberClient class.
        /// </summary>
        public CPMemberClient(Group group)
        {
            this.group = group;
        }
        
        /// <summary>
        /// Id
        /// </summary>
        public int ID
        {
            get
            {
                // Reads Id straight from the wrapped group with no load call, so the group must
                // already have Id loaded on its context or the client library throws.
                return this.group.Id;
            }
        }
    }
}

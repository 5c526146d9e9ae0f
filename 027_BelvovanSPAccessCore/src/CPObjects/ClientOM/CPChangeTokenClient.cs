/*
 * Internal wrapper around a client object model ChangeToken. The change query uses it to pass
 * tokens out and to unwrap them again when they are assigned back.
 */
using SPObjects = Belvovan.SPObjects;
using Microsoft.SharePoint.Client;

namespace Belvovan.SPAccessCore.CPObjects.ClientOM
{
    internal class CPChangeTokenClient : CPBaseObject<Microsoft.SharePoint.Client.ChangeToken>, SPObjects.IxcCPChangeToken
    {
        private ChangeToken changeToken;

        public CPChangeTokenClient(ChangeToken Token)
        {
            this.changeToken = Token;
        }

        #region IxcCPChangeToken Members

        public override Microsoft.SharePoint.Client.ChangeToken GetSharePointObject()
        {
            return changeToken;
        }

        /// <summary>
        /// Reads and writes the wrapped token itself, so a change here is seen by any query that
        /// already holds the same token.
        /// </summary>
        public string StringValue
        {
            get { return changeToken.StringValue; }
            set { changeToken.StringValue = value; }
        }

        #endregion
    }
}

/*
 * Wraps an SPPrincipalInfo and exposes its login name and principal type, the latter cast from the
 * SPPrincipalType enum to its int value.
 */
using Microsoft.SharePoint.Utilities;
using Belvovan.SPObjects;
using Belvovan.SPAccessCore;

namespace Belvovan.SPAccessCore.CPObjects.Classic
{
    public class CPPrincipalInfo : IxcCPPrincipalInfo
    {
        SPPrincipalInfo PrincipalInfo{get;set;}

        public CPPrincipalInfo(SPPrincipalInfo pi)
        {
            PrincipalInfo = pi;
        }
          #region IxcCPPrincipalInfo Members

        public string LoginName
        {
            get { return PrincipalInfo.LoginName; }
        }


        public int PrincipalType
        {
            get { return (int)PrincipalInfo.PrincipalType; }
        }

        #endregion
    }
}

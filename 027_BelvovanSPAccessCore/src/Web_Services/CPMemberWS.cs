/*
 * Stands for a member in the web-service layer; it is built without arguments and holds no state.
 */
using System;
using Belvovan.SPObjects;

namespace Belvovan.SPAccessCore.Web_Services
{
    public class CPMemberWS : IxcCPMember
    {
        public CPMemberWS()
        {
        }

        #region Unimplemented

        public int ID
        {
            get { throw new NotImplementedException(); }
        }

        #endregion
    }
}

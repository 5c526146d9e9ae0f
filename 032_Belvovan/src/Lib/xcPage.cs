/*
 * Base page that checks authentication before page initialization runs. It sends error logging and
 * exception text to shared helpers and shows the user name from SPAccessA.
 */
using Belvovan.Core.Logic.CommonProcessing;
using quaveRex.Logic.CommonProcessing;
using Belvovan.SPAccessAdmin;
using Belvovan.Core.OuterModel.Operations;
using Belvovan.Core.OuterModel;
using galsaRio.Logic;
using Belvovan.CommonCore;

namespace Belvovan.Lib
{
    public class xcPage : xcPageProto
    {
        protected override void OnPreInit(System.EventArgs e)
        {
            // Runs before base.OnPreInit so that the authentication check comes before any of the
            // base class's pre-init work.
            VersionCompatible.CPEnsureAuth(Context);
            base.OnPreInit(e);
        }

        public xcPage()
        {
        }

        public override void LogError(System.Exception e, string SessionId, string source)
        {
            CommonC.LogError(e, SessionId, source);
        }

        public override string ErrorMessage(System.Exception ex)
        {
            return CoreCommon.GetExceptionString(ex);
        }

        //override this function to get the user name to be displayed on the page
        public override string GetUserName()
        {
            // Returns the name shown on the page, as given by SPAccessA.
            return SPAccessA.GetUserName();
        }
    }
}

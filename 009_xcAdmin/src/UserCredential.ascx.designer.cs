namespace xcAdmin
{
    public partial class UserCredential
    {
        protected global::Belvovan.Lib.xcCheckBox chkTitle;

        protected global::System.Web.UI.WebControls.ImageButton btnShowInfo;

        protected global::Belvovan.Lib.xcLabel lblDomain;

        protected global::Belvovan.Lib.xcTextBox txtDomain;

        protected global::Belvovan.Lib.xcLabel lblLogin;

        protected global::Belvovan.Lib.xcTextBox txtLogin;

        protected global::Belvovan.Lib.xcLabel lblPassword;

        protected global::Belvovan.Lib.xcTextBox txtPassword;

        protected global::Belvovan.Lib.xcLabel lblConfirmPassword;

        protected global::Belvovan.Lib.xcTextBox txtPassword2;
    }
}

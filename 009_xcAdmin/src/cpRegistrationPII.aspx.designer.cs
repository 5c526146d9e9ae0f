namespace xcAdmin
{
    public partial class cpRegistrationPII
    {
        protected global::System.Web.UI.UpdatePanel updStatus;
        protected global::Belvovan.Lib.xcLabel lblDescription;
        protected global::Belvovan.Lib.xcLabel lblDescription2;
        protected global::Belvovan.Lib.xcLabel lblDescription3;
        protected global::Belvovan.Lib.xcLabel lblDescription4;
        protected global::Belvovan.Lib.xcLabel lblCurrentUser;
        protected global::Belvovan.Lib.xcLabel lblUsername;
        protected global::Belvovan.Lib.xcTextBox txtUsername;
        protected global::Belvovan.Lib.xcLabel lblPassword;
        protected global::Belvovan.Lib.xcTextBox txtPassword;
        protected global::Belvovan.Lib.xcButton btnRegister;
        protected global::Belvovan.Lib.xcButton btnSubmitOrCancel;
        protected global::Belvovan.Lib.xcButton btnSubmit;
    }
}

namespace xcAdmin
{
    public partial class UserSelection
    {
        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel updStatus;

        protected global::Belvovan.Lib.xcLabel lblProp;

        protected global::Belvovan.Lib.xcDropDownList ddlProfileProperty;

        protected global::Belvovan.Lib.xcLabel lblPropVal;

        protected global::Belvovan.Lib.xcDropDownList ddlProfilePropValue;

        protected global::Belvovan.Lib.xcButton btnOK;

        protected global::Belvovan.Lib.xcButton btnReset;

        protected global::Belvovan.Lib.xcLabel lblInfo;
    }
}

namespace xcAdmin
{
    public partial class PIIRulesConfirmation
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager RadScriptManager1;
        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected global::Belvovan.Lib.xcLabel PageLmabel;
        protected global::Belvovan.Lib.xcLabel UserActionLabel;
        protected global::Belvovan.Lib.xcLabel WarningLabel;
        protected global::Belvovan.Lib.xcLabel XcLabel1;
        protected global::System.Web.UI.HtmlControls.HtmlTableRow DataConfirm;
        protected global::Belvovan.Lib.xcGrid ApprovalGrid;
        protected global::Belvovan.Lib.xcLabel DeleteLabel;
        protected global::Belvovan.Lib.xcButton ConfirmButton;
        protected global::Belvovan.Lib.xcButton CancelButton;
        protected global::System.Web.UI.HtmlControls.HtmlImage LoadImage;
    }
}

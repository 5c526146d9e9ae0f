namespace xcAdmin
{
    public partial class xcActDirGroupUsers
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::Belvovan.Lib.xcLabel lblGroup;

        protected global::Belvovan.Lib.xcLabel lblGroupName;

        protected global::Belvovan.Lib.xcLabel lblWarning;

        protected global::Belvovan.Lib.xcGrid grdGroupMembers;
    }
}

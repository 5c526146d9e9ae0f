namespace xcAdmin
{
    public partial class TestForm1
    {
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadScriptManager ScriptManager;
        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected global::Belvovan.Lib.xcButton XcButton1;
        protected global::System.Web.UI.WebControls.DropDownList DropDownList1;
    }
}

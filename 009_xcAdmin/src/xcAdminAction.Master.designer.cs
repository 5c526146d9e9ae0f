namespace xcAdmin
{
    public partial class xcAdminAction
    {
        protected global::System.Web.UI.ScriptManager ScriptManager;

        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;

        protected global::Belvovan.Lib.xcLabel labelTitle;

        protected global::Belvovan.Lib.xcHyperLink lnkHelp;

        protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolder1;
    }
}

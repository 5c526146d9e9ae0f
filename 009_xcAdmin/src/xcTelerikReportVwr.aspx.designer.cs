namespace xcAdmin
{
    public partial class xcTelerikReportVwr
    {
        protected global::System.Web.UI.ScriptManager ScriptManager1;

        protected global::System.Web.UI.UpdatePanel updButtons;

        protected global::System.Web.UI.UpdatePanel updJS;

        protected global::System.Web.UI.HtmlControls.HtmlForm form1;

        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;

        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::Belvovan.Lib.xcButton btnExpand;

        protected global::Telerik.Web.UI.RadDataPager rdpPager;

        protected global::Belvovan.Lib.xcButton btnSelectAll;

        protected global::Belvovan.Lib.xcButton btnCSV;

        protected global::Belvovan.Lib.xcButton btnOpenGrid;

        protected global::Belvovan.Lib.xcTelerikReportViewer rv1;

        protected global::Belvovan.Lib.xcLabel lblEmpty3;

        protected global::Belvovan.Lib.xcLabel lblEmpty;
    }
}

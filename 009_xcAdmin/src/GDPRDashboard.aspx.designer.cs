namespace xcAdmin
{
    public partial class GDPRDashboard
    {
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::Telerik.Web.UI.RadContentTemplateTile Tile1;

        protected global::Belvovan.Lib.xcLabel lblTileCaption1;

        protected global::Telerik.Web.UI.RadContentTemplateTile Tile2;

        protected global::Belvovan.Lib.xcLabel lblTileCaption2;

        protected global::Telerik.Web.UI.RadContentTemplateTile Tile3;

        protected global::Belvovan.Lib.xcLabel lblTileCaption3;

        protected global::Telerik.Web.UI.RadContentTemplateTile Tile4;

        protected global::Belvovan.Lib.xcLabel lblTileCaption4;

        protected global::Telerik.Web.UI.RadHtmlChart SensitiveObjectScan;

        protected global::Telerik.Web.UI.RadHtmlChart SensitiveDonutChart;

        protected global::System.Web.UI.WebControls.Label lblDonutHole;

        protected global::Belvovan.Lib.xcLabel lblManageGovPolicyTitle;

        protected global::Belvovan.Lib.xcHyperLink lnkHelp;

        protected global::System.Web.UI.UpdatePanel updWizardPolicy;

        protected global::Belvovan.Lib.xcGrid grdGovPolicy;

        public new global::xcAdmin.xcAdminAction Master
        {
            get
            {
                return ((global::xcAdmin.xcAdminAction)(base.Master));
            }
        }
    }
}

namespace xcAdmin
{
    public partial class xcSPAlertMgr
    {
        protected global::System.Web.UI.UpdatePanel updSPMgr;

        protected global::xcAdmin.SPAlertMaint ctlAlertSearch;

        protected global::Belvovan.Lib.xcMultiView mvAlrtSrch;

        protected global::Belvovan.Lib.xcView View1;

        protected global::Belvovan.Lib.xcPlusButton XcPlusAlrtSrch;

        protected global::Belvovan.Lib.xcMultiView mvAlrtUpdt;

        protected global::Belvovan.Lib.xcView View2;

        protected global::Belvovan.Lib.xcPlusButton XcPlusAlrtUpdt;

        protected global::Belvovan.Lib.xcButton btnSelectAll;

        protected global::System.Web.UI.UpdatePanel pnlGrid;

        protected global::Belvovan.Lib.xcGrid grdSPAlerts;

        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;

        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::Belvovan.Lib.xcPanel pnlMgr;

        protected global::Belvovan.Lib.xcLabel Label5;

        protected global::Belvovan.Lib.xcButton btnApplySearch;

        protected global::Belvovan.Lib.xcLabel XcLabel2;

        protected global::xcAdmin.SPAlertMaint ctlAlertChgs;

        protected global::Belvovan.Lib.xcButton btnUpdateSelected;

        protected global::Belvovan.Lib.xcButton btnDeleteSelected;
    }
}

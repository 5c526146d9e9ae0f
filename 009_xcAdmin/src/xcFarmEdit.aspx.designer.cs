namespace xcAdmin {
    public partial class xcFarmEdit {
        protected global::System.Web.UI.UpdatePanel updFarmPnl;

        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::Belvovan.Lib.xcGrid xcGridFarm;
    }
}

namespace xcAdmin
{
    public partial class xcControlPointDatabaseRecovery
    {
        protected global::System.Web.UI.UpdatePanel udpRecovery;

        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;

        protected global::Belvovan.Lib.xcLabel lblCurrent;

        protected global::Belvovan.Lib.xcLabel lblOld;

        protected global::Belvovan.Lib.xcDropDownList ddCurrentFarm;

        protected global::Belvovan.Lib.xcDropDownList ddOldFarm;

        protected global::Belvovan.Lib.xcGrid xcRecoveryGrid;
    }
}

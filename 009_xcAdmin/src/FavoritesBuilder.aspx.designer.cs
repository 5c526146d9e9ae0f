namespace xcAdmin
{
    public partial class FavoritesBuilder
    {
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::System.Web.UI.UpdateProgress UpdateProgress1;
        protected global::System.Web.UI.UpdatePanel UpdatePanel2;
        protected global::Belvovan.Lib.xcPanel pnlMenu;
        protected global::Belvovan.Lib.xcGrid grdMenus;
        protected global::Belvovan.Lib.xcLabel lblCopyFrom;
        protected global::Belvovan.Lib.xcDropDownList drpMenus;
        protected global::System.Web.UI.UpdatePanel updSaveButtons;
        protected global::Belvovan.Lib.xcButton btnSave;
        protected global::Belvovan.Lib.xcButton btnSaveMenu;
        protected global::Belvovan.Lib.xcButton btnUpdate;
        protected global::Belvovan.Lib.xcButton btnRealAdd;
        protected global::Belvovan.Lib.xcPanel pnlBuilder;
        protected global::xcAdmin.TreeBuilder TreeBuilder1;
    }
}

namespace xcAdmin
{
    public partial class ListItemsPicker
    {
        protected global::System.Web.UI.UpdatePanel updUpper;
        protected global::System.Web.UI.UpdatePanel updTree;
        protected global::System.Web.UI.UpdatePanel updGrid;
        protected global::System.Web.UI.UpdatePanel updButtons;
        protected global::System.Web.UI.UpdatePanel updTotal;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected global::Belvovan.Lib.xcCheckBox chckShowAllSelected;
        protected global::Belvovan.Lib.xcCheckBox chckList;
        protected global::Belvovan.Lib.xcLabel lblViews;
        protected global::Belvovan.Lib.xcDropDownList ddViews;
        protected global::Belvovan.Lib.xcCheckBox cbShowUniqueOnly;
        protected global::Telerik.Web.UI.RadSplitter RadSplitter1;
        protected global::Telerik.Web.UI.RadPane RadPane1;
        protected global::Belvovan.Lib.xcTreeView xcTree;
        protected global::Telerik.Web.UI.RadSplitBar RadSplitbar1;
        protected global::Telerik.Web.UI.RadPane Radpane2;
        protected global::Belvovan.Lib.xcGrid RadGrid1;
        protected global::Belvovan.Lib.xcLabel lblTotal;
        protected global::Belvovan.Lib.xcLabel lblTotalCount;
        protected global::Belvovan.Lib.xcButton btnUpdTotal;
        protected global::Belvovan.Lib.xcCheckBox chkBxSelectAll;
        protected global::Belvovan.Lib.xcButton btnApply;
        protected global::Belvovan.Lib.xcButton btnCancel;
        protected global::Belvovan.Lib.xcButton btnReset;
    }
}

namespace xcAdmin
{
    public partial class ResetConfigSettings
    {
        protected global::Telerik.Web.UI.RadCodeBlock RadCodeBlock1;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::System.Web.UI.UpdatePanel UpdatePanel2;
        protected global::Telerik.Web.UI.RadSplitter rsNavContainer;
        protected global::Telerik.Web.UI.RadPane rpCategories;
        protected global::Belvovan.Lib.xcLabel lblCategories;
        protected global::Telerik.Web.UI.RadMenu rmCategories;
        protected global::Telerik.Web.UI.RadPane rpConfigSettings;
        protected global::Belvovan.Lib.xcPanel pnlMenu;
        protected global::Belvovan.Lib.xcCheckBox cbIncludeAdvancedSettings;
        protected global::Belvovan.Lib.xcCheckBox cbIncludeHiddenSettings;
        protected global::Belvovan.Lib.xcCheckBox cbShowHiddenOnly;
        protected global::Belvovan.Lib.xcCheckBox cbIncludeSettingColumn;
        protected global::Belvovan.Lib.xcCheckBox cbIncludeDefaultColumn;
        protected global::System.Web.UI.UpdatePanel updgrd;
        protected global::Belvovan.Lib.xcGrid grdSettings;
    }
}

namespace xcAdmin
{
    public partial class xcAdminTabs
    {
        protected global::System.Web.UI.HtmlControls.HtmlHead Head1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::System.Web.UI.ScriptManager ScriptManager;
        protected global::System.Web.UI.WebControls.PlaceHolder FormDigestHolder;
        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected global::System.Web.UI.UpdatePanel updHeader;
        protected global::Telerik.Web.UI.RadSplitter rsNavContainer;
        protected global::Telerik.Web.UI.RadPane rpNavOne;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolderMenus;
        protected global::Telerik.Web.UI.RadSplitBar rsbNavTwo;
        protected global::Telerik.Web.UI.RadPane rpScreenPane;
        protected global::Telerik.Web.UI.RadSplitter rsScreenLayout;
        protected global::Telerik.Web.UI.RadPane rpTopPane;
        protected global::System.Web.UI.UpdatePanel updStatus;
        protected global::Belvovan.Lib.xcLabel lblStatus;
        protected global::System.Web.UI.UpdatePanel updTimer;
        protected global::System.Web.UI.Timer TimerMaster1;
        protected global::System.Web.UI.UpdatePanel updActionHeader;
        protected global::Belvovan.Lib.xcLabel labelTitle;
        protected global::Belvovan.Lib.xcHyperLink lnkHelpMaintSelections;
        protected global::Belvovan.Lib.xcLabel lblLoggedInUser;
        protected global::Telerik.Web.UI.RadPane RadPane1;
        protected global::System.Web.UI.WebControls.ContentPlaceHolder ContentPlaceHolderWorkArea;
    }
}

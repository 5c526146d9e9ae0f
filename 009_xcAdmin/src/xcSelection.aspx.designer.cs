namespace xcAdmin
{
    public partial class xcSelection
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel11;
        protected global::System.Web.UI.UpdatePanel updMenu;
        protected global::System.Web.UI.ScriptManager ScriptManager1;
        protected global::System.Web.UI.HtmlControls.HtmlForm form1;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected global::Telerik.Web.UI.RadMenu SelectionMenu;
        protected Selection1 Selection1;
        protected global::Belvovan.Lib.xcHyperLink lnkClose;
    }
}

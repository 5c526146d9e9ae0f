namespace xcAdmin
{
    public partial class ScheduleTasks
    {
        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::System.Web.UI.UpdatePanel updSched;
        protected global::Belvovan.Lib.xcButton btnRefresh;
        protected global::Belvovan.Lib.xcGrid RadGrid1;
    }
}

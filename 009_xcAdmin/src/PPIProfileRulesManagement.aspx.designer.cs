namespace xcAdmin
{
    public partial class PPIProfileRulesManagement
    {
        protected global::System.Web.UI.UpdatePanel updbtns;
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager;
        protected global::Telerik.Web.UI.RadWindowManager RadWindowManager1;
        protected global::Telerik.Web.UI.RadWindow window1;
        protected global::xcAdmin.UserControls.PIIProfileRulesMgmt profileRules;
    }
}

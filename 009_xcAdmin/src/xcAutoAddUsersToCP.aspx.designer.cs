namespace xcAdmin
{
    public partial class xcAutoAddUsersToCP
    {
        protected global::System.Web.UI.UpdatePanel UpdatePanel1;

        protected global::Belvovan.Lib.xcPanel pnlAll;

        protected global::Belvovan.Lib.xcLabel lblAddUsersBasedOn;

        protected global::Belvovan.Lib.xcCheckBox chkIncludeSCAdmins;

        protected global::Belvovan.Lib.xcCheckBox chkIncludeOwners;

        protected global::System.Web.UI.UpdatePanel updDirectPerm;

        protected global::Belvovan.Lib.xcCheckBox chkIncludePermissions;

        protected global::Belvovan.Lib.xcDropDownList ddlPermissions;

        protected global::Belvovan.Lib.xcCheckBox chkUseParentPermissions;

        protected global::Belvovan.Lib.xcLabel lblCPSecurityGroups;

        protected global::Belvovan.Lib.xcDropDownList ddlCPSecurityGroups;
    }
}

namespace xcAdmin
{
    public partial class xcSiteMgr
    {
        protected global::System.Web.UI.WebControls.HiddenField UserName;
        protected global::System.Web.UI.WebControls.HiddenField PanelId;
        protected global::System.Web.UI.UpdatePanel UpdatePanel2;
        protected global::Belvovan.Lib.xcLabel lblAdmins;
        protected global::Belvovan.Lib.xcLabel lblUser;
        protected global::Belvovan.Lib.xcPanel pnlPicker;
        protected PeopleEditorControl ctrlPeopleEditor;
        protected global::System.Web.UI.UpdatePanel updChoices;
        protected global::Belvovan.Lib.xcLabel lblQuotaHeader;
        protected global::Belvovan.Lib.xcCheckBox chckQuota;
        protected global::Belvovan.Lib.xcDropDownList drpQuotaTemplates;
        protected global::Belvovan.Lib.xcCheckBox chckLimit;
        protected global::Belvovan.Lib.xcNumericTextBox numLimit;
        protected global::Belvovan.Lib.xcLabel lblMB1;
        protected global::Belvovan.Lib.xcLabel lblValidationQuota;
        protected global::Belvovan.Lib.xcCheckBox chckWarning;
        protected global::Belvovan.Lib.xcNumericTextBox numWarning;
        protected global::Belvovan.Lib.xcLabel lblMB2;
        protected global::System.Web.UI.UpdatePanel updPortal;
        protected global::Belvovan.Lib.xcLabel lblPortalHeader;
        protected global::Belvovan.Lib.xcRadioButton rbPortalNoProc;
        protected global::Belvovan.Lib.xcRadioButton rbNoPortal;
        protected global::Belvovan.Lib.xcRadioButton rbPortal;
        protected global::Belvovan.Lib.xcLabel lblPortalAddress;
        protected global::Belvovan.Lib.xcTextBox txtPortalAddress;
        protected global::Belvovan.Lib.xcLabel lblPortalName;
        protected global::Belvovan.Lib.xcTextBox txtPortalName;
        protected global::Belvovan.Lib.xcLabel lblAuditHeader;
        protected global::xcAdmin.SetAudit SetAudit;
        protected global::Belvovan.Lib.xcPanel pnlSearch;
        protected global::Belvovan.Lib.xcLabel XcLabel1;
        protected global::Belvovan.Lib.xcCheckBox cbModifySearch;
        protected global::Belvovan.Lib.xcLabel XcLabel2;
        protected global::Belvovan.Lib.xcRadioButton rbUseCustom;
        protected global::Belvovan.Lib.xcTextBox txtSearchCUrl;
        protected global::Belvovan.Lib.xcLabel XcLabel21;
        protected global::Belvovan.Lib.xcRadioButton rbDoNotUseCustom;
        protected global::System.Web.UI.WebControls.PlaceHolder phSearch2010Visible;
        protected global::Belvovan.Lib.xcLabel XcLabel3;
        protected global::Belvovan.Lib.xcDropDownList ddlSearchScopes;
        protected global::Belvovan.Lib.xcLabel XcLabel4;
        protected global::Belvovan.Lib.xcTextBox txtSearchResultPage;
        protected global::System.Web.UI.UpdatePanel updSPDesignerSettings;
        protected global::Belvovan.Lib.xcTitleBox titleBoxSharePointDesignerSettings;
        protected global::System.Web.UI.UpdatePanel updSPAuditTrimming;
        protected global::Belvovan.Lib.xcTitleBox titleBoxSPAuditLogTrimming;
        protected global::System.Web.UI.Timer Timer1;
    }
}

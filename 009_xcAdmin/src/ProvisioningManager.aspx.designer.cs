namespace xcAdmin
{
    public partial class xcProvisioningMaint
    {
        protected global::Telerik.Web.UI.RadAjaxManager RadAjaxManager1;
        protected global::System.Web.UI.UpdatePanel updTemplateMgr;
        protected global::System.Web.UI.UpdateProgress UpdateProgress1;
        protected global::Belvovan.Lib.xcMultiView mvProvisionTemplates;
        protected global::Belvovan.Lib.xcView vwTemplateGrid;
        protected global::Belvovan.Lib.xcPanel pnlTemplates;
        protected global::Belvovan.Lib.xcLabel lblProfileManagerDescrption;
        protected global::System.Web.UI.UpdatePanel updgrd;
        protected global::Belvovan.Lib.xcGrid grdProvTemp;
        protected global::Belvovan.Lib.xcView vwTemplateEdit;
        protected global::System.Web.UI.UpdatePanel updEdit;
        protected global::Belvovan.Lib.xcLabel lblTemplateAction;
        protected global::Belvovan.Lib.xcButton btnOK;
        protected global::Belvovan.Lib.xcButton btnCancel;
        protected global::Belvovan.Lib.xcLabel lblTemplateName;
        protected global::Belvovan.Lib.xcTextBox txtTempName;
        protected global::Belvovan.Lib.xcLabel lblEndUserName;
        protected global::Belvovan.Lib.xcTextBox txtEndUserName;
        protected global::Belvovan.Lib.xcLabel lblDescr;
        protected global::Belvovan.Lib.xcTextBox txtDescription;
        protected global::Belvovan.Lib.xcLabel lblEditTemplateType;
        protected global::Belvovan.Lib.xcDropDownList drpTemplateType;
        protected global::Belvovan.Lib.xcLabel lblBaseTemplate;
        protected global::System.Web.UI.WebControls.RadioButtonList radListNavigation;
        protected global::System.Web.UI.UpdatePanel updLists;
        protected global::Belvovan.Lib.xcListBox lstSPTemplates;
        protected global::Belvovan.Lib.xcLabel lblcusttempinfo;
        protected global::Telerik.Web.UI.RadButton btnAddCustTemplate;
        protected global::Belvovan.Lib.xcPanel pnlAdditionalSettings;
        protected global::Belvovan.Lib.xcLabel lblHeader;
        protected global::Belvovan.Lib.xcLabel lblMasterPage;
        protected global::Belvovan.Lib.xcDropDownList drpMasterPage;
        protected global::Belvovan.Lib.xcCheckBox chkSetSCProp;
        protected global::Belvovan.Lib.xcButton btnSetSCProp;
        protected global::Belvovan.Lib.xcCheckBox chkSetSiteProp;
        protected global::Belvovan.Lib.xcButton btnSetSiteProp;
        protected global::Belvovan.Lib.xcCheckBox chkSetListProp;
        protected global::Belvovan.Lib.xcButton btnSetListProp;
        protected global::Belvovan.Lib.xcLabel lblselect;
        protected global::Telerik.Web.UI.RadButton lnkGoToList;
        protected global::Telerik.Web.UI.RadAjaxPanel RadAjaxPanel2;
        protected global::Belvovan.Lib.xcListBox lstAvailablePolicies;
        protected global::Belvovan.Lib.xcListBox lstAssignedPolicies;
    }
}
